using System;
using System.Runtime.InteropServices;

namespace BRAVEREL
{
    /// <summary>
    /// The message calls of the host system's native DLL.
    /// </summary>
    public static class BRAVERELApi
    {
        [DllImport("BRAVEREL32.dll")]
        public static extern int BRAVEREL32TxMessage(int hwnd_, int msg_, int wParam_, IntPtr lParam_, int type_, int length_);

        [DllImport("BRAVEREL32.dll")]
        public static extern int BRAVEREL32RxMessage(int hwnd_, int wParam_, int lParam_);
    }
}
