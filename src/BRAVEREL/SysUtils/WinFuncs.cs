/*
 * Enumerates top-level and child windows through Win32 callbacks and wraps handles or processes in
 * HwndInfo objects. GetWindows collects every top-level handle with EnumWindows, and its filtered
 * overload narrows them by semicolon-separated class names and an optional caption, both compared
 * ignoring case. GetChildWindows passes its result list to EnumChildWindows through a GCHandle and
 * uses a static flag that is reset at the start of each search. The GetInfo overloads turn each
 * handle or process into an HwndInfo, defaulting to an empty class name and process lookup turned
 * on.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

namespace Braverel.SysUtils
{
    public static class WinFuncs
    {
        /// <summary>
        /// Shared by every caller; while true, EnumWindow returns false, which ends
        /// EnumChildWindows, and GetChildWindows then empties the list.
        /// </summary>
        private static bool _cancelChildWindowSearch;  // not multi-threaded!
        #region Get list of Owner Windows

        /// <summary>
        /// EnumWindows callback: each nonzero handle is appended and true keeps enumeration going,
        /// while a zero handle returns false, which stops it.
        /// </summary>
        private static bool GetWindowHandle(IntPtr hwnd_, ArrayList windowHandles_)
        {
            if (hwnd_ != IntPtr.Zero)
            {
                windowHandles_.Add(hwnd_);
                return true;
            }
            return false;
        }

        #endregion

        #region Get list of Child Windows

        /// <summary>
        /// EnumChildWindows callback: pointer_ is the GCHandle made in GetChildWindows, so its
        /// Target is the caller's list; any other target throws.
        /// </summary>
        private static bool EnumWindow(IntPtr hwnd_, IntPtr pointer_)
        {
            if (!_cancelChildWindowSearch)
            {
                GCHandle gch_ = GCHandle.FromIntPtr(pointer_);
                List<IntPtr> list_ = gch_.Target as List<IntPtr>;
                if (list_ == null)
                {
                    throw new InvalidCastException("GCHandle Target could not be cast as List<IntPtr>");
                }
                list_.Add(hwnd_);
                return true;
            }
            // Returning false tells EnumChildWindows to stop visiting further children.
            return false; 
        }

        #endregion

        #region Get Window Show Command

        /// <summary>
        /// Returns ShowWindowCommands.Null for a zero handle or when GetWindowPlacement fails.
        /// </summary>
        public static ShowWindowCommands GetWindowShowCommand(IntPtr hwnd_)
        {
            if (IntPtr.Zero != hwnd_)
            {
                WINDOWPLACEMENT winPlacement = new WINDOWPLACEMENT();
                // GetWindowPlacement requires Length to be set to the structure size before the
                // call.
                winPlacement.Length = Marshal.SizeOf(winPlacement);
                if (WinAPI.GetWindowPlacement(hwnd_, ref winPlacement))
                {
                    return winPlacement.ShowCmd;
                }
            }
            return ShowWindowCommands.Null;
        }

        #endregion

        #region Format Int Pointer as Hex String

        /// <summary>
        /// Uppercase hex with no prefix or padding, so handle 0x1A2B gives "1A2B".
        /// </summary>
        public static string IntPtrToHex(IntPtr hwnd_)
        {
            return hwnd_.ToInt32().ToString("X");
        }

        #endregion

        #region Public

        public static List<IntPtr> GetWindows()
        {
            ArrayList windowHandles_ = new ArrayList();
            WinAPI.EnumedWindow windowProc_ = new WinAPI.EnumedWindow(GetWindowHandle);
            WinAPI.EnumWindows(windowProc_, windowHandles_);

            List<IntPtr> output_ = new List<IntPtr>();
            for (int i_ = 0; i_ < windowHandles_.Count; i_++)
            {
                // Each ArrayList entry is a boxed IntPtr and is unboxed in enumeration order.
                output_.Add((IntPtr)windowHandles_[i_]);
            }
            return output_;
        }

        public static List<IntPtr> GetWindows(string className_)
        {
            return WinFuncs.GetWindows(className_, null);
        }

        /// <summary>
        /// Class parsing: "A; B;;C" yields A, B and C; a name without ';' is kept untrimmed; null
        /// yields one empty entry that matches any class.
        /// </summary>
        public static List<IntPtr> GetWindows(string className_, string caption_)
        {
            List<string> classes_ = new List<string>();
            
            if (className_ != null)
            {
                if (className_.Contains(";"))
                {
                    string[] classList_ = className_.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string c in classList_)
                    {
                        classes_.Add(c.Trim());
                    }
                }
                else
                {
                    classes_.Add(className_);
                }
            }
            else
            {
                classes_.Add(string.Empty);
            }

            // Filtering runs after the full enumeration, so each window is queried separately.
            List<IntPtr> windows_ = WinFuncs.GetWindows();

            List<IntPtr> output_ = new List<IntPtr>();
            foreach (IntPtr wnd in windows_)
            {
                // windowClass is null when no class name was given; the class list then holds only an
                // empty string, so the c.Length == 0 test short-circuits before windowClass is ever
                // dereferenced.
                StringBuilder windowClass = (className_ == null ? null : new StringBuilder(256));
                StringBuilder windowText = null;

                if (caption_ != null && caption_.Trim().Length > 0)
                {
                    // One is added to the reported length for the terminating null, and the buffer
                    // capacity goes in wParam of WM_GETTEXT.
                    int textLength_ = WinAPI.SendMessage(wnd, (uint)WinMsgs.WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero).ToInt32();
                    windowText = new StringBuilder(textLength_ + 1);
                    WinAPI.SendMessage(wnd, (uint)WinMsgs.WM_GETTEXT, (IntPtr)windowText.Capacity, windowText);
                }

                // The break after a match adds a window once even when it matches several listed
                // classes.
                foreach (string c in classes_)
                {
                    // An empty entry matches without calling GetClassName; otherwise the class is
                    // read into the 256-character buffer and compared ignoring case.
                    if ((c.Length == 0) || (WinAPI.GetClassName(wnd, windowClass, windowClass.Capacity) != 0) && (string.Compare(windowClass.ToString(), c, true, CultureInfo.InvariantCulture) == 0))
                    {
                        // When no caption filter is given, windowText stays null and every class
                        // match is accepted. Otherwise the caption must equal caption_ ignoring
                        // case; a window whose text reads back empty is rejected.
                        if (((null == windowText) || ((WinAPI.GetWindowText(wnd, windowText, windowText.Capacity) != 0)) && (string.Compare(windowText.ToString(), caption_, true, CultureInfo.InvariantCulture) == 0)))
                        {
                            output_.Add(wnd);
                            break;
                        }
                    }
                }
            }

            return output_;
        }

        public static HwndInfo GetWindow(Process process_)
        {
            return new HwndInfo(process_);
        }

        /// <summary>
        /// The list reaches the callback only through the GCHandle, and the finally block frees
        /// that handle even when the callback throws.
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent_)
        {
            _cancelChildWindowSearch = false;

            List<IntPtr> listHandle = new List<IntPtr>();
            GCHandle gch = GCHandle.Alloc(listHandle);
            try
            {
                WinAPI.EnumWindowProc childProc = new WinAPI.EnumWindowProc(EnumWindow);
                // A false result with the flag set means the search was cut short, so the partial
                // list is cleared and an empty list returned.
                if (!WinAPI.EnumChildWindows(parent_, childProc, GCHandle.ToIntPtr(gch)))
                {
                    if (_cancelChildWindowSearch)
                    {
                        listHandle.Clear();
                    }
                }
            }
            finally
            {
                if (gch.IsAllocated)
                {
                    gch.Free();
                }
            }
            return listHandle;
        }
        #endregion

        #region Get process info by process

        /// <summary>
        /// One HwndInfo per process, in array order.
        /// </summary>
        public static List<HwndInfo> GetInfo(Process[] processes_)
        {
            List<HwndInfo> listInfo_ = new List<HwndInfo>();
            foreach (Process p in processes_)
            {
                listInfo_.Add(WinFuncs.GetWindow(p));
            }
            return listInfo_;
        }
        #endregion

        #region Get process info by hwnd

        /// <summary>
        /// Uses an empty class name and lets HwndInfo look up the process.
        /// </summary>
        public static List<HwndInfo> GetInfo(List<IntPtr> hwnds_)
        {
            return WinFuncs.GetInfo(hwnds_, String.Empty);
        }

        /// <summary>
        /// Uses an empty class name.
        /// </summary>
        public static List<HwndInfo> GetInfo(List<IntPtr> hwnds_, bool getProcess_)
        {
            return WinFuncs.GetInfo(hwnds_, String.Empty, getProcess_);
        }

        /// <summary>
        /// Process lookup is turned on.
        /// </summary>
        public static List<HwndInfo> GetInfo(List<IntPtr> hwnds_, string className_)
        {
            return WinFuncs.GetInfo(hwnds_, className_, true);
        }

        /// <summary>
        /// Each handle becomes an HwndInfo built with the same className_ and getProcess_, kept in
        /// input order.
        /// </summary>
        public static List<HwndInfo> GetInfo(List<IntPtr> hwnds_, string className_, bool getProcess_)
        {
            List<HwndInfo> listInfo_ = new List<HwndInfo>();
            foreach (IntPtr w in hwnds_)
            {
                listInfo_.Add(new HwndInfo(w, className_, getProcess_));
            }
            return listInfo_;
        }

        #endregion
    }
}
