// Stand-in for Windows' user32 (managed side of stubs/native/user32.c): works on this process's own Mono windows.
using System;

namespace Stubs
{
    public static class User32StandIn
    {
        /// <summary>
        /// Set by the host-system stand-in: answers a message sent to one of its own handles,
        /// null for any other handle.
        /// </summary>
        public static Func<IntPtr, int, IntPtr, IntPtr, IntPtr?> HostSendMessage;

        /// <summary>
        /// Registers the managed handlers with libuser32.so.
        /// </summary>
        public static void Install()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs a Mono window's procedure on the window's own thread and returns its result.
        /// </summary>
        public static IntPtr SendToWindow(IntPtr hwnd_, int msg_, IntPtr wParam_, IntPtr lParam_)
        {
            throw new NotImplementedException();
        }
    }
}
