using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Braverel.Graphics;
using Braverel.SysUtils;
using Stubs;
using Xunit;

namespace Braverel.Tests
{
    public class IconTests : IDisposable
    {
        // Built by tests/IconData with app.ico: 16 pixels blue, 32 pixels red.
        private static readonly string Program = Path.Combine(Path.GetDirectoryName(typeof(IconTests).Assembly.Location), "IconData.dll");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public IconTests()
        {
            User32StandIn.Install();
            Shell32StandIn.Install();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void IconsFromAProgramFile()
        {
            // Large gives the 32 pixel red image and small gives the 16 pixel blue one, so size
            // and colour together show which image was chosen.
            Icon large = IconExtractorEx.ExtractIconFromExe(Program, true);
            Icon small = IconExtractorEx.ExtractIconFromExe(Program, false, 0);
            Assert.Equal(new Size(32, 32), large.Size);
            Assert.Equal(Color.Red.ToArgb(), large.ToBitmap().GetPixel(5, 5).ToArgb());
            Assert.Equal(new Size(16, 16), small.Size);
            Assert.Equal(Color.Blue.ToArgb(), small.ToBitmap().GetPixel(5, 5).ToArgb());
            // The file holds one icon, so index 1 gives null and the list form has one entry; an
            // assembly without an icon gives null.
            Assert.Null(IconExtractorEx.ExtractIconFromExe(Program, true, 1));
            Assert.Single(IconExtractorEx.ExtractIconsFroExe(Program, true));
            Assert.Null(IconExtractorEx.ExtractIconsFroExe(typeof(Picture).Assembly.Location, true));
        }

        [Fact]
        public void ShellLinks()
        {
            string lnk = Path.Combine(_folder, "Tool.lnk");
            using (BinaryWriter w = new BinaryWriter(File.Create(lnk)))
            {
                // header: ID list, link info, name, arguments, Unicode strings
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(0x01 | 0x02 | 0x04 | 0x20 | 0x80);
                w.Write(new byte[52]);
                w.Write((short)2);
                w.Write((short)0);
                // link info: a volume id, then the local base path and an empty suffix
                byte[] path = Encoding.UTF8.GetBytes(Program + "\0\0");
                foreach (int i in new[] { 0x2D + path.Length, 0x1C, 1, 0x1C, 0x2D, 0, 0x2C + path.Length, 17, 3, 0, 0x10 })
                    w.Write(i);
                w.Write((byte)0);
                w.Write(path);
                // Each string is written as a 16-bit character count followed by UTF-16 text: the
                // description first, then the arguments.
                foreach (string s in new[] { "Icon data", "-x 1" })
                {
                    w.Write((short)s.Length);
                    w.Write(Encoding.Unicode.GetBytes(s));
                }
            }
            // The .ico beside the link (PNG bytes, which the picture reads as well).
            new Bitmap(20, 10).Save(Path.Combine(_folder, "Tool.ico"), ImageFormat.Png);

            LinkFile link = new LinkFile(lnk);
            Assert.Equal(Program, link.Target);
            Assert.Equal("-x 1", link.Arguments);
            // The display name is the link's file name without its extension, while ToString gives
            // the target's file name.
            Assert.Equal("Tool", link.DisplayName);
            Assert.Equal("Icon data", link.Description);
            // By default the image comes from the target program's 32 pixel icon;
            // PrimaryExternalIconFile takes the 20 by 10 file beside the link.
            Assert.Equal(new Size(32, 32), link.Image.Size);
            Assert.Equal("IconData.dll", link.ToString());
            Assert.Equal(new Size(20, 10), new LinkFile(lnk, IconLoadBehaviour.PrimaryExternalIconFile).Image.Size);
            Assert.Equal("IconData.dll", new LinkFile(Program, "Tool").ToString());
        }

        [Fact]
        public void WebSiteIcons()
        {
            // Binding to port 0 lets the system choose a free port, whose number is then reused
            // for the HTTP listener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string site = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            MemoryStream png = new MemoryStream();
            new Bitmap(12, 12).Save(png, ImageFormat.Png);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(site + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        // Only /favicon.ico is served; every other path gets 404, which the page
                        // test relies on.
                        if (context.Request.Url.AbsolutePath == "/favicon.ico")
                        {
                            context.Response.ContentLength64 = png.Length;
                            context.Response.OutputStream.Write(png.ToArray(), 0, (int)png.Length);
                        }
                        else
                            context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            string temp = Path.Combine(Path.GetTempPath(), "5fc58084-29e4-48fe-b38c-c90ed2c8247e.tmp");
            try
            {
                WebIconExtractor extractor = new WebIconExtractor(site);
                using (Bitmap icon = extractor.GetIcon())
                {
                    Assert.Equal(new Size(12, 12), icon.Size);
                    // The extractor is expected to leave this fixed file in the temp folder; the
                    // finally block removes it.
                    Assert.True(File.Exists(temp));
                }
                // Keeps the extractor reachable until the checks above have run.
                GC.KeepAlive(extractor);

                string file = Path.Combine(_folder, "icon.png");
                WebIconExtractor page = new WebIconExtractor(site + "/page/index.html");
                // Only the site root serves an icon, so the page URL fails until root-level
                // fallback is turned on.
                Assert.False(page.GetIcon(file));
                page.TryRootlevelOnFailure = true;
                Assert.True(page.GetIcon(file));
                using (Bitmap saved = new Bitmap(file))
                {
                    Assert.Equal(new Size(12, 12), saved.Size);
                }
            }
            finally
            {
                listener.Stop();
                File.Delete(temp);
            }
        }
    }
}
