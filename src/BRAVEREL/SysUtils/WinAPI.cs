/*
 * Declares Windows structures, enums and user32 entry points for finding and reading windows:
 * rectangles, show states, text messages, placement, class names, titles, owning process ids and
 * enumeration. Most members are direct P/Invoke declarations. EnumWindows is wrapped so that a
 * managed ArrayList can be handed to the native enumeration through a GCHandle, and that handle is
 * freed once the enumeration returns. Sleep only converts its unsigned milliseconds for
 * Thread.Sleep.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Braverel.SysUtils
{
    /// <summary>
    /// Sequential layout keeps Left, Top, Right and Bottom in the order of the native RECT that
    /// GetWindowRect fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// The values from 0 to 11 match the Win32 show codes, and Null (-1) lies outside them.
    /// </summary>
    public enum ShowWindowCommands
    {
        Null = -1,
        Hide = 0,
        Normal = 1,
        ShowMinimized = 2,
        Maximize = 3,
        ShowNoActivate = 4,
        Show = 5,
        Minimize = 6,
        ShowMinNoActive = 7,
        ShowNA = 8,
        Restore = 9,
        ShowDefault = 10,
        ForceMinimize = 11
    }

    public enum WinMsgs
    {
        WM_GETTEXT = 0x0D,
        WM_GETTEXTLENGTH = 0x0E
    }

    /// <summary>
    /// The calls into Windows' user32 that the library makes.
    /// </summary>
    public static class WinAPI
    {
        /// <summary>
        /// This is the managed callback for the EnumWindows wrapper; as in Win32 EnumWindows,
        /// returning false stops the enumeration.
        /// </summary>
        public delegate bool EnumedWindow(IntPtr handleWindow_, ArrayList handles_);

        public delegate bool EnumWindowProc(IntPtr hwnd_, IntPtr lParam_);

        // An ArrayList cannot cross native code: the native callback gets a handle to it instead.
        private delegate bool EnumedWindowHandle(IntPtr handleWindow_, IntPtr handles_);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd_, int msg_, int wParam_, int lParam_);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd_, uint msg_, IntPtr wParam_, IntPtr lParam_);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd_, uint msg_, IntPtr wParam_, StringBuilder lParam_);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr hWnd_, ref WINDOWPLACEMENT windowPlacement_);

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumedWindowHandle callback_, IntPtr handles_);

        public static bool EnumWindows(EnumedWindow callback_, ArrayList handles_)
        {
            // The handle keeps the list reachable and yields an IntPtr that native code passes
            // back unchanged to each callback.
            GCHandle handle_ = GCHandle.Alloc(handles_);
            try
            {
                // The lambda turns the IntPtr back into the list; the enumeration runs
                // synchronously, so the handle is still allocated during every callback.
                return EnumWindows((hwnd_, list_) => callback_(hwnd_, (ArrayList)GCHandle.FromIntPtr(list_).Target), GCHandle.ToIntPtr(handle_));
            }
            finally
            {
                // The handle is freed in finally, even when the enumeration throws, so the list is
                // not kept alive by it.
                handle_.Free();
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent_, EnumWindowProc callback_, IntPtr lParam_);

        [DllImport("user32.dll")]
        public static extern int GetClassName(IntPtr hWnd_, StringBuilder className_, int maxCount_);

        [DllImport("user32.dll")]
        public static extern int GetWindowText(IntPtr hWnd_, StringBuilder text_, int maxCount_);

        [DllImport("user32.dll")]
        public static extern uint RegisterWindowMessage(string message_);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd_, out RECT rect_);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd_, out uint processId_);

        public static void Sleep(uint milliseconds_)
        {
            // In an unchecked context, values above int.MaxValue wrap to negative: uint.MaxValue
            // becomes -1, which Thread.Sleep takes as Timeout.Infinite, and any other wrapped
            // value makes it throw.
            Thread.Sleep((int)milliseconds_);
        }
    }
}
