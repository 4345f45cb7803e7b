/*
 * Exercises Picture's conversions between bitmaps, images, icons and streams, its saving and
 * opening of files, and its screen and window captures. xUnit builds a new instance for each fact,
 * so User32StandIn.Install runs before every test. The file test works in a fresh folder named by
 * a GUID and deletes it with all its files in finally, even when an assert fails.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Braverel.Graphics;
using Stubs;
using Xunit;

namespace Braverel.Tests
{
    public class PictureTests
    {
        public PictureTests()
        {
            User32StandIn.Install();
        }

        [Fact]
        public void ConvertsOpensAndSavesPictures()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                Bitmap bitmap = new Bitmap(8, 6);
                bitmap.SetPixel(3, 2, Color.Red);
                Picture picture = new Picture(bitmap);
                // Pixel (3, 2) was painted red, so reading it back shows the pixel data survives
                // the conversion, not only the size.
                Assert.Equal(Color.Red.ToArgb(), picture.ToBitmap.GetPixel(3, 2).ToArgb());
                Assert.Equal(new Size(8, 6), new Picture(picture.Image).ToImage.Size);
                Assert.Equal(new Size(8, 6), new Picture((Image)bitmap).ToImage.Size);
                Assert.Equal(new Size(8, 6), Image.FromStream(picture.ToStream).Size);

                Icon icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
                Assert.Equal(new Size(16, 16), new Picture(icon).ToBitmap.Size);
                // Assigning an icon replaces the held picture, so the bitmap size moves from 8x6
                // to the icon's 16x16.
                picture.ToIcon = icon;
                Assert.Equal(new Size(16, 16), picture.ToBitmap.Size);

                string file = Path.Combine(folder, "red.png");
                Assert.True(new Picture(bitmap).SaveImage(file, PictureType.Png));
                Picture opened = new Picture();
                Assert.True(opened.OpenImage(file));
                Assert.Equal(Color.Red.ToArgb(), opened.ToBitmap.GetPixel(3, 2).ToArgb());
                // A file that does not exist makes OpenImage return false rather than throw.
                Assert.False(opened.OpenImage(Path.Combine(folder, "none.png")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ShotsOfTheScreenAndOfAWindow()
        {
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, Picture.Screenshot.ToBitmap.Size);
            IntPtr gone;
            using (Form form = new Form { BackColor = Color.Lime, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(40, 50, 120, 90) })
            {
                // The form is shown, refreshed and its events pumped before capture so the lime
                // background is painted; pixel (60, 45) lies inside the 120x90 window.
                form.Show();
                form.Refresh();
                Application.DoEvents();
                Bitmap shot = Picture.WindowShot(form.Handle).ToBitmap;
                Assert.Equal(form.Size, shot.Size);
                Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(60, 45).ToArgb());
                // The handle is kept so it can be used after the using block has disposed the form
                // and destroyed its window.
                gone = form.Handle;
            }
            // Fault: a window that is gone gave an exception or a shot of a garbage rectangle.
            Assert.Null(Picture.WindowShot(gone));
        }
    }
}
