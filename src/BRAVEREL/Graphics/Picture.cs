/*
 * Holds one image as an encoded byte array and moves it between GDI+ (Bitmap, Image, Icon), WPF
 * ImageSource, streams and files. Each constructor and setter turns its input into bytes, mostly
 * through the TypeDescriptor converter for the image's type, and each To... getter decodes those
 * bytes afresh, so every read returns a new object. Only the byte array is serialized, as the
 * "image" XML element; a null array means no picture and makes every getter except ToIcon return
 * null directly. Screenshot and WindowShot build a Picture by copying screen pixels into a Bitmap.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using Braverel.XML;
using System.Windows.Media.Imaging;

namespace Braverel.Graphics
{
    #region Picture Class XML Serializable Inherits PersistedXML

    [XmlRoot("picture")]
    public class Picture : PersistedXML
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create the object before filling
        /// Image.
        /// </summary>
        public Picture()
        {
        }

        public Picture(byte[] image_)
        {
            // Keeps the caller's array itself, so later writes to that array change this picture.
            _image = image_;
        }

        public Picture(Bitmap bitmap_)
        {
            TypeConverter tc = TypeDescriptor.GetConverter(bitmap_.GetType());

            _image = (byte[])tc.ConvertTo(bitmap_, typeof(byte[]));
        }

        public Picture(Icon icon_)
        {
            TypeConverter tc = TypeDescriptor.GetConverter(icon_.ToBitmap().GetType());

            _image = (byte[])tc.ConvertTo(icon_.ToBitmap(), typeof(byte[]));
        }

        public Picture(Image image_)
        {
            TypeConverter tc = TypeDescriptor.GetConverter(image_.GetType());

            try
            {
                _image = (byte[])tc.ConvertTo(image_, typeof(byte[]));
            }
            catch
            {
                // A conversion failure leaves the picture empty rather than throwing; the Bitmap
                // and Icon constructors let such errors propagate.
                _image = null;
            }
        }

        public Picture(System.Windows.Media.ImageSource imageSource_)
        {
            BitmapImage bmp = new BitmapImage();

            // specify properties
            bmp.BeginInit();

            // The source must be a BitmapImage with a seekable StreamSource; any other ImageSource
            // fails this cast, and a null StreamSource fails on the next line.
            bmp = (BitmapImage)imageSource_;

            _image = new byte[bmp.StreamSource.Length];

            // Reads from the start, wherever earlier decoding left the stream position.
            bmp.StreamSource.Seek(0, System.IO.SeekOrigin.Begin);

            for (int control = 0; control < bmp.StreamSource.Length; ++control)
            {
                int nextByte = bmp.StreamSource.ReadByte();

                switch (nextByte)
                {
                    case -1:
                        {
                            // Reached when the stream ends before its reported Length, e.g. Length
                            // 10 but only 6 bytes readable: control is 6, so the first 6 bytes are
                            // kept in a trimmed array.
                            byte[] trimmed = new byte[control];

                            for (int copy = 0; copy < control; ++copy)
                                trimmed[copy] = _image[copy];
                            _image = trimmed;
                            return;
                        }
                    default:
                        {
                            if (nextByte > 255)
                                _image = null;
                            else
                                _image[control] = (byte)nextByte;
                            break;
                        }
                }
            }
        }

        public Picture(string filename_)
        {
            OpenImage(filename_);
        }

        #region Image Handling functions

        #region OpenImage - Opens an image into the xml element (returns true if filename was valid)

        public bool OpenImage(string filename_)
        {
            if (File.Exists(filename_))
            {
                try
                {
                    Bitmap b = new Bitmap(@filename_);
                    TypeConverter tc = TypeDescriptor.GetConverter(b.GetType());

                    _image = (byte[])tc.ConvertTo(b, typeof(byte[]));

                    // Disposing the Bitmap releases the file, which GDI+ keeps locked while a
                    // Bitmap loaded from it is alive.
                    b.Dispose();

                    // True only when the converter produced bytes; a load or conversion exception
                    // is swallowed and also gives false.
                    return null != _image;
                }
                catch
                {
                }
            }
            else
                return false;

            return false;
        }
        #endregion

        #region SaveImage - Saves the image as the specified type (returns true if SaveType calling parameter was successful)

        public bool SaveImage(string filename_, PictureType type_)
        {
            if (_image == null)
                return false;

            // Bmp is the fallback for any PictureType not matched below.
            System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Bmp;
            switch (type_)
            {
                case PictureType.ByteArray: 
                        // ByteArray skips image encoding and goes straight to Save with the file
                        // name.
                        return Save(filename_);
                case PictureType.Emf: 
                        format = System.Drawing.Imaging.ImageFormat.Emf; break;
                case PictureType.Exif: 
                        format = System.Drawing.Imaging.ImageFormat.Exif; break;
                case PictureType.Gif: 
                        format = System.Drawing.Imaging.ImageFormat.Gif; break;
                case PictureType.Icon: 
                        format = System.Drawing.Imaging.ImageFormat.Icon; break;
                case PictureType.Jpeg: 
                        format = System.Drawing.Imaging.ImageFormat.Jpeg; break;
                case PictureType.MemoryBmp: 
                        format = System.Drawing.Imaging.ImageFormat.MemoryBmp; break;
                case PictureType.Png: 
                        format = System.Drawing.Imaging.ImageFormat.Png; break;
                case PictureType.Tiff: 
                        format = System.Drawing.Imaging.ImageFormat.Tiff; break;
                case PictureType.Wmf: 
                        format = System.Drawing.Imaging.ImageFormat.Wmf; break;
            }

            // Decodes the stored bytes into a new Bitmap, which is then re-encoded in the chosen
            // format.
            Bitmap bitmap = ToBitmap;

            if (bitmap != null)
            {
                try
                {
                    bitmap.Save(@filename_, format);

                    // Success is judged by the file existing afterwards; any exception from Save
                    // gives false.
                    return System.IO.File.Exists(filename_);
                }
                catch
                {
                    return false;
                }
            }
            else
                return false;
        }

        #endregion

        #region Screenshot - Gets the screenshot as a Picture

        static public Picture Screenshot
        {
            get
            {
                try
                {
                    // Only the primary screen is captured, at its full bounds; any exception
                    // during capture returns null.
                    Rectangle sz = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

                    Bitmap bmp = new Bitmap(sz.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);

                    g.CopyFromScreen(System.Windows.Forms.Screen.PrimaryScreen.Bounds.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y, 0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size, System.Drawing.CopyPixelOperation.SourceCopy);

                    return new Picture(bmp);
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }
        #endregion

        #region WindowShot - Gets the screenshot of the given window handle as a Picture

        static public Picture WindowShot(IntPtr handle_)
        {
            SysUtils.RECT rc;

            try
            {
                // A failed GetWindowRect gives null without capturing anything.
                if (!SysUtils.WinAPI.GetWindowRect(handle_, out rc))
                    return null;

                // For a rectangle from Left 100 to Right 740 the width is 640; a zero width or
                // height makes the Bitmap constructor throw, which the catch turns into null.
                int width = rc.Right - rc.Left;
                int height = rc.Bottom - rc.Top;

                Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);

                // Copies whatever is on screen over the window's rectangle, so overlapping windows
                // appear in the shot as they are shown on screen.
                g.CopyFromScreen(rc.Left, rc.Top, 0, 0, new System.Drawing.Size(width, height), System.Drawing.CopyPixelOperation.SourceCopy);

                return new Picture(bmp);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        #endregion

        #endregion

        #region Attributes

        /// <summary>
        /// The image data as an image source
        /// </summary>
        [XmlIgnore()]
        public System.Windows.Media.ImageSource ToImageSource
        {
            get 
            {
                if (null == _image)
                    return null;

                BitmapImage bmp = new BitmapImage();

                // specify properties
                bmp.BeginInit();

                // The stream stays attached as StreamSource; EndInit decodes the image from it.
                MemoryStream ms = new MemoryStream(_image);

                ms.Seek(0, System.IO.SeekOrigin.Begin);

                bmp.StreamSource = ms;

                try
                {
                    // Bytes WPF cannot decode raise NotSupportedException, which gives null; other
                    // exceptions propagate.
                    bmp.EndInit();

                    return bmp;
                }
                catch (System.NotSupportedException)
                {
                    return null;
                }
            }
        }

        [XmlIgnore()]
        public Image ToImage
        {
            get
            {
                if (null == _image)
                    return null;

                // The MemoryStream is left open because GDI+ needs the stream for as long as the
                // Image lives.
                return System.Drawing.Image.FromStream(new MemoryStream(_image));
            }
        }

        [XmlIgnore()]
        public Bitmap ToBitmap
        {
            get 
            {
                if (null == _image)
                    return null;

                return new Bitmap(new MemoryStream(_image));
            }
            set
            {
                // A null value throws here; the stored bytes are the converter's output, not the
                // caller's object.
                TypeConverter tc = TypeDescriptor.GetConverter(value.GetType());
                _image = (byte[])tc.ConvertTo(value, typeof(byte[]));
            }
        }

        [XmlIgnore()]
        public Icon ToIcon
        {
            get
            {
                System.Windows.Media.ImageSource src = this.ToImageSource;

                if (src != null)
                {
                    System.Windows.Controls.Image img = new System.Windows.Controls.Image();

                    img.Source = src;

                    // The icon is always 32 by 32 pixels at 96 DPI whatever the stored size,
                    // because the WPF Image is laid out and rendered into a 32x32 target.
                    img.Arrange(new System.Windows.Rect(0, 0, 32, 32));

                    img.UpdateLayout();

                    System.Windows.Media.Imaging.RenderTargetBitmap bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(32, 32, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);

                    bmp.Render(img);

                    // Encoding to BMP bytes lets GDI+ load the rendered pixels as a Bitmap, from
                    // which GetHicon makes a native icon handle.
                    System.Windows.Media.Imaging.BmpBitmapEncoder encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();

                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));

                    System.IO.MemoryStream ms = new System.IO.MemoryStream();

                    encoder.Save(ms);

                    Bitmap bb = new Bitmap(ms);

                    IntPtr hIcon = bb.GetHicon();

                    Icon i = System.Drawing.Icon.FromHandle(hIcon);

                    // The Bitmap can be disposed because GetHicon created a separate icon handle.
                    bb.Dispose();

                    return i;
                }
                else
                    return null;
            }
            set
            {
                // Stores the icon as converted bitmap bytes, so reading ToIcon back gives a
                // re-rendered 32x32 icon rather than the original.
                Bitmap bmp = value.ToBitmap();
                TypeConverter tc = TypeDescriptor.GetConverter(bmp.GetType());
                _image = (byte[])tc.ConvertTo(bmp, typeof(byte[]));
                bmp.Dispose();
            }
        }

        [XmlIgnore()]
        public System.IO.Stream ToStream
        {
            get 
            {
                if (null == _image)
                    return null;

                return new MemoryStream(_image);
            }
            set
            {
                // The stream is decoded and re-encoded, so the stored bytes come from the
                // converter, not straight from the stream.
                Bitmap bmp = new Bitmap(value);

                TypeConverter tc = TypeDescriptor.GetConverter(bmp.GetType()); 
                _image = (byte[])tc.ConvertTo(bmp, typeof(byte[]));
            }
        }

        [XmlElement("image")]
        public byte[] Image
        {
            // The only member XmlSerializer writes, as base64 text inside the "image" element.
            get { return _image; }
            set { _image = value; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Encoded image bytes; null means no picture.
        /// </summary>
        private byte[] _image;

        #endregion
    }
    #endregion
}
