using System;
using System.Diagnostics;

namespace Braverel.SysUtils
{
    /// <summary>
    /// A window handle and the process that owns it.
    /// </summary>
    public class HwndInfo
    {
        /// <summary>
        /// The process's main window: the first visible top-level window it owns.
        /// </summary>
        public HwndInfo(Process process_)
        {
            Process = process_;
            Hwnd = process_.MainWindowHandle;
            if (IntPtr.Zero == Hwnd)
            {
                foreach (IntPtr hwnd_ in WinFuncs.GetWindows())
                {
                    uint processId_;
                    WinAPI.GetWindowThreadProcessId(hwnd_, out processId_);
                    if (processId_ == process_.Id && WinFuncs.GetWindowShowCommand(hwnd_) != ShowWindowCommands.Hide)
                    {
                        Hwnd = hwnd_;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The process is looked up only when getProcess_ is set; the class name is the one the
        /// window was searched by and is not kept.
        /// </summary>
        public HwndInfo(IntPtr hwnd_, string className_, bool getProcess_)
        {
            Hwnd = hwnd_;
            if (getProcess_)
            {
                uint processId_;
                if (WinAPI.GetWindowThreadProcessId(hwnd_, out processId_) != 0)
                {
                    Process = Process.GetProcessById((int)processId_);
                }
            }
        }

        public IntPtr Hwnd { get; private set; }

        public Process Process { get; private set; }
    }
}
