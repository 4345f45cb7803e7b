// Stand-in for Windows' shell32 (managed side of stubs/native/Shell32.c): makes the icon handles ExtractIconEx gives.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Stubs
{
    public static class Shell32StandIn
    {
        private delegate IntPtr IconHandler(IntPtr ico_, int length_, int size_);

        [DllImport("Shell32")] private static extern void ExtractIconExSetHandler(IconHandler handler_);
        [DllImport("gdiplus.dll")] private static extern int GdipDisposeImage(IntPtr image_);

        private static IconHandler _handler;
        // Handles made and not yet freed by DestroyIcon (user32 stand-in).
        private static readonly HashSet<IntPtr> _icons = new HashSet<IntPtr>();

        /// <summary>
        /// Registers the icon maker with libShell32.so.
        /// </summary>
        public static void Install()
        {
            lock (_icons)
            {
                if (_handler == null)
                {
                    _handler = MakeIcon;
                    ExtractIconExSetHandler(_handler);
                }
            }
        }

        // The .ico's image nearest the size, as a Bitmap.GetHicon() handle (which Icon.FromHandle takes).
        private static IntPtr MakeIcon(IntPtr ico_, int length_, int size_)
        {
            byte[] ico = new byte[length_];
            Marshal.Copy(ico_, ico, 0, length_);
            try
            {
                using (Icon icon_ = new Icon(new MemoryStream(ico), size_, size_))
                using (Bitmap bitmap_ = icon_.ToBitmap())
                {
                    IntPtr handle_ = bitmap_.GetHicon();
                    lock (_icons)
                    {
                        _icons.Add(handle_);
                    }
                    return handle_;
                }
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Frees a handle MakeIcon made; false for any other.
        /// </summary>
        internal static bool DestroyIcon(IntPtr icon_)
        {
            lock (_icons)
            {
                if (!_icons.Remove(icon_))
                {
                    return false;
                }
            }
            return GdipDisposeImage(icon_) == 0;
        }
    }
}
