// Stand-in for Windows' user32 (managed side of stubs/native/user32.c): works on this process's own Mono windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Stubs
{
    public static class User32StandIn
    {
        /// <summary>
        /// Set by the host-system stand-in: answers a message sent to one of its own handles,
        /// null for any other handle.
        /// </summary>
        public static Func<IntPtr, int, IntPtr, IntPtr, IntPtr?> HostSendMessage;

        private const int WM_GETTEXT = 0x0D;
        private const int WM_GETTEXTLENGTH = 0x0E;
        private const int WM_QUIT = 0x12, ClientMessage = 33;
        private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        private delegate IntPtr SendHandler(IntPtr hwnd_, IntPtr msg_, IntPtr wParam_, IntPtr lParam_);
        private delegate int WindowHandler(IntPtr hwnd_, IntPtr data_);
        private delegate int EnumHandler(IntPtr callback_, IntPtr lParam_);
        private delegate int EnumChildHandler(IntPtr parent_, IntPtr callback_, IntPtr lParam_);
        private delegate int TextHandler(IntPtr hwnd_, IntPtr buffer_, int maxCount_);
        private delegate uint NameHandler(IntPtr name_);
        private delegate uint ProcessHandler(IntPtr hwnd_, IntPtr processId_);
        private delegate int IconHandler(IntPtr icon_);

        [DllImport("user32.dll")] private static extern void SendMessageSetHandler(SendHandler handler_);
        [DllImport("user32.dll")] private static extern void GetWindowPlacementSetHandler(WindowHandler handler_);
        [DllImport("user32.dll")] private static extern void EnumWindowsSetHandler(EnumHandler handler_);
        [DllImport("user32.dll")] private static extern void EnumChildWindowsSetHandler(EnumChildHandler handler_);
        [DllImport("user32.dll")] private static extern void GetClassNameSetHandler(TextHandler handler_);
        [DllImport("user32.dll")] private static extern void GetWindowTextSetHandler(TextHandler handler_);
        [DllImport("user32.dll")] private static extern void RegisterWindowMessageSetHandler(NameHandler handler_);
        [DllImport("user32.dll")] private static extern void GetWindowRectSetHandler(WindowHandler handler_);
        [DllImport("user32.dll")] private static extern void GetWindowThreadProcessIdSetHandler(ProcessHandler handler_);
        [DllImport("user32.dll")] private static extern void DestroyIconSetHandler(IconHandler handler_);
        [DllImport("user32.dll")] private static extern int CallEnumProc(IntPtr callback_, IntPtr hwnd_, IntPtr lParam_);

        private static readonly Assembly _forms = typeof(Control).Assembly;
        private static readonly Type _hwndType = _forms.GetType("System.Windows.Forms.Hwnd");
        private static readonly Type _xplatUI = _forms.GetType("System.Windows.Forms.XplatUI");
        private static readonly Type _x11Type = _forms.GetType("System.Windows.Forms.XplatUIX11");
        private static readonly Type _msgType = _forms.GetType("System.Windows.Forms.Msg");
        private static readonly Type _dataType = _forms.GetType("System.Windows.Forms.AsyncMethodData");
        private static readonly Type _resultType = _forms.GetType("System.Windows.Forms.AsyncMethodResult");
        private static readonly MethodInfo _wndProc = typeof(NativeWindow).GetMethod("WndProc", ANY, null, new Type[] { typeof(IntPtr), _msgType, typeof(IntPtr), typeof(IntPtr) }, null);

        private static readonly List<Delegate> _handlers = new List<Delegate>();
        private static readonly Dictionary<string, uint> _messages = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        // Calls waiting for their window's thread; a thread that is itself waiting in SendToWindow runs its own.
        private static readonly List<PendingCall> _pending = new List<PendingCall>();

        /// <summary>
        /// Registers the managed handlers with libuser32.so.
        /// </summary>
        public static void Install()
        {
            lock (_handlers)
            {
                if (_handlers.Count > 0)
                {
                    return;
                }
                SendHandler send_ = OnSendMessage;
                WindowHandler placement_ = OnGetWindowPlacement, rect_ = OnGetWindowRect;
                // EnumWindows here lists only this process's own top-level windows, ordered by
                // handle value, whereas Windows enumerates the top-level windows of every process
                // on the desktop.
                EnumHandler enum_ = (callback_, lParam_) => Enumerate(Windows(IntPtr.Zero, false), callback_, lParam_);
                EnumChildHandler enumChild_ = (parent_, callback_, lParam_) => Enumerate(Windows(parent_, true), callback_, lParam_);
                // The class name given is the managed type's name, not a window class registered
                // with RegisterClass as Windows reports.
                TextHandler className_ = (hwnd_, buffer_, max_) => CopyText(ClassName(hwnd_), buffer_, max_);
                TextHandler text_ = (hwnd_, buffer_, max_) => CopyText(Text(hwnd_), buffer_, max_);
                NameHandler register_ = OnRegisterWindowMessage;
                ProcessHandler process_ = OnGetWindowThreadProcessId;
                IconHandler destroyIcon_ = icon_ => Shell32StandIn.DestroyIcon(icon_) ? 1 : 0;
                _handlers.AddRange(new Delegate[] { send_, placement_, rect_, enum_, enumChild_, className_, text_, register_, process_, destroyIcon_ });
                SendMessageSetHandler(send_);
                GetWindowPlacementSetHandler(placement_);
                GetWindowRectSetHandler(rect_);
                EnumWindowsSetHandler(enum_);
                EnumChildWindowsSetHandler(enumChild_);
                GetClassNameSetHandler(className_);
                GetWindowTextSetHandler(text_);
                RegisterWindowMessageSetHandler(register_);
                GetWindowThreadProcessIdSetHandler(process_);
                DestroyIconSetHandler(destroyIcon_);
            }
        }

        /// <summary>
        /// Runs a Mono window's procedure on the window's own thread and returns its result.
        /// </summary>
        public static IntPtr SendToWindow(IntPtr hwnd_, int msg_, IntPtr wParam_, IntPtr lParam_)
        {
            object hwnd = Hwnd(hwnd_);
            Thread owner_ = hwnd == null ? null : (Thread)Get(Get(hwnd, "Queue"), "Thread");
            if (owner_ == null || !owner_.IsAlive)
            {
                return IntPtr.Zero;
            }
            Func<object> call_ = () =>
            {
                object result_ = _wndProc.Invoke(null, new object[] { hwnd_, Enum.ToObject(_msgType, msg_), wParam_, lParam_ });
                MoveQuitTo(Get(hwnd, "Queue"));
                return result_;
            };
            if (owner_ == Thread.CurrentThread)
            {
                return (IntPtr)call_();
            }
            PendingCall pending_ = new PendingCall(owner_, call_, Activator.CreateInstance(_resultType, true));
            lock (_pending)
            {
                _pending.Add(pending_);
                Monitor.PulseAll(_pending);
            }
            object data_ = Activator.CreateInstance(_dataType, true);
            _dataType.GetField("Handle").SetValue(data_, hwnd_);
            _dataType.GetField("Method").SetValue(data_, (Action)pending_.Run);
            _xplatUI.GetMethod("SendAsyncMethod", ANY).Invoke(null, new object[] { data_ });
            WaitHandle done_ = (WaitHandle)Get(pending_.Result, "AsyncWaitHandle");
            while (!done_.WaitOne(0))
            {
                if (!owner_.IsAlive)
                {
                    // As on Windows, a thread that ends without answering gives 0.
                    return IntPtr.Zero;
                }
                // While waiting, run what other threads send to this thread's windows (as Windows does).
                PendingCall mine_;
                lock (_pending)
                {
                    mine_ = _pending.FirstOrDefault(p_ => p_.Owner == Thread.CurrentThread);
                    if (mine_ == null && !done_.WaitOne(0))
                    {
                        Monitor.Wait(_pending, 100);
                    }
                }
                if (mine_ != null)
                {
                    mine_.Run();
                }
            }
            return (IntPtr)_resultType.GetMethod("EndInvoke", ANY).Invoke(pending_.Result, null);
        }

        /// <summary>
        /// Windows posts the WM_QUIT of PostQuitMessage (Application.ExitThread) to the calling thread's queue;
        /// Mono's X11 driver posts it to the queue of the thread that opened the display (its FosterParent's).
        /// After a window procedure has run on its thread, that thread's quit is moved to its own queue.
        /// </summary>
        private static void MoveQuitTo(object queue_)
        {
            IntPtr foster_ = (IntPtr)_x11Type.GetField("FosterParent", ANY).GetValue(null);
            object fosterQueue_ = Get(_hwndType.GetMethod("ObjectFromHandle", ANY).Invoke(null, new object[] { foster_ }), "Queue");
            if (fosterQueue_ == queue_)
            {
                return;
            }
            object posted_ = Field(fosterQueue_, "lqueue");
            List<object> quits_ = new List<object>();
            lock (posted_)
            {
                // Take every event out and put back all but the quits, in their order.
                for (int i_ = (int)Get(posted_, "Count"); i_ > 0; i_--)
                {
                    object event_ = posted_.GetType().GetMethod("Dequeue", ANY).Invoke(posted_, null);
                    object message_ = Field(event_, "ClientMessageEvent");
                    bool quit_ = (int)Field(event_, "type") == ClientMessage && (IntPtr)Field(message_, "ptr1") == foster_ && (IntPtr)Field(message_, "ptr2") == (IntPtr)WM_QUIT;
                    if (quit_)
                    {
                        quits_.Add(event_);
                    }
                    else
                    {
                        posted_.GetType().GetMethod("Enqueue", ANY).Invoke(posted_, new object[] { event_ });
                    }
                }
            }
            foreach (object quit_ in quits_)
            {
                queue_.GetType().GetMethod("EnqueueLocked", ANY).Invoke(queue_, new object[] { quit_ });
            }
        }

        private sealed class PendingCall
        {
            public readonly Thread Owner;
            public readonly object Result;
            private readonly Func<object> _call;
            private bool _taken;

            public PendingCall(Thread owner_, Func<object> call_, object result_)
            {
                Owner = owner_;
                _call = call_;
                Result = result_;
            }

            // Runs once, from the owner's message loop or from the owner waiting in SendToWindow.
            public void Run()
            {
                lock (_pending)
                {
                    if (_taken)
                    {
                        return;
                    }
                    _taken = true;
                    _pending.Remove(this);
                }
                try
                {
                    object value_ = _call();
                    _resultType.GetMethod("Complete", ANY).Invoke(Result, new object[] { value_ });
                }
                catch (Exception e_)
                {
                    _resultType.GetMethod("CompleteWithException", ANY).Invoke(Result, new object[] { e_ is TargetInvocationException ? e_.InnerException : e_ });
                }
                lock (_pending)
                {
                    Monitor.PulseAll(_pending);
                }
            }
        }

        private static IntPtr OnSendMessage(IntPtr hwnd_, IntPtr msg_, IntPtr wParam_, IntPtr lParam_)
        {
            // The int and IntPtr forms of SendMessage share this entry: handles and messages are 32-bit.
            IntPtr hwnd = (IntPtr)(int)hwnd_.ToInt64();
            int msg = (int)msg_.ToInt64();
            IntPtr? host_ = HostSendMessage == null ? null : HostSendMessage(hwnd, msg, (IntPtr)(int)wParam_.ToInt64(), (IntPtr)(int)lParam_.ToInt64());
            if (host_.HasValue)
            {
                return host_.Value;
            }
            if (Hwnd(hwnd) == null)
            {
                return IntPtr.Zero;
            }
            switch (msg)
            {
                case WM_GETTEXTLENGTH:
                    return (IntPtr)Encoding.UTF8.GetByteCount(Text(hwnd) ?? string.Empty);
                case WM_GETTEXT:
                    return (IntPtr)CopyText(Text(hwnd), lParam_, (int)wParam_.ToInt64());
                default:
                    return SendToWindow(hwnd, msg, wParam_, lParam_);
            }
        }

        private static int OnGetWindowPlacement(IntPtr hwnd_, IntPtr placement_)
        {
            object hwnd = Hwnd(hwnd_);
            if (hwnd == null)
            {
                return 0;
            }
            // A form's state as the program set it: with no window manager on the display, X
            // never minimises or maximises it.
            Form form_ = Control.FromHandle(hwnd_) as Form;
            FormWindowState state_ = form_ == null ? FormWindowState.Normal : (FormWindowState)typeof(Form).GetField("window_state", ANY).GetValue(form_);
            // showCmd follows length and flags: SW_HIDE, SW_SHOWNORMAL, SW_SHOWMINIMIZED, SW_SHOWMAXIMIZED.
            int show_ = !(bool)Get(hwnd, "Visible") ? 0 : state_ == FormWindowState.Minimized ? 2 : state_ == FormWindowState.Maximized ? 3 : 1;
            // Only showCmd is written, whereas Windows also fills the flags, the minimised and
            // maximised positions and the normal rectangle; here those fields keep what the caller
            // put there.
            Marshal.WriteInt32(placement_, 8, show_);
            return 1;
        }

        private static int OnGetWindowRect(IntPtr hwnd_, IntPtr rect_)
        {
            object hwnd = Hwnd(hwnd_);
            if (hwnd == null)
            {
                return 0;
            }
            object[] origin_ = { hwnd_, Get(hwnd, "X"), Get(hwnd, "Y") };
            object parent_ = Get(hwnd, "Parent");
            if (parent_ != null)
            {
                origin_[0] = Get(parent_, "Handle");
                _xplatUI.GetMethod("ClientToScreen", ANY).Invoke(null, origin_);
            }
            int left_ = (int)origin_[1], top_ = (int)origin_[2];
            Marshal.Copy(new int[] { left_, top_, left_ + (int)Get(hwnd, "Width"), top_ + (int)Get(hwnd, "Height") }, 0, rect_, 4);
            return 1;
        }

        private static uint OnRegisterWindowMessage(IntPtr name_)
        {
            string name = Marshal.PtrToStringAnsi(name_);
            lock (_messages)
            {
                uint id_;
                if (!_messages.TryGetValue(name, out id_))
                {
                    // Ids count up from 0xC000 in this process only, with no check against the
                    // 0xFFFF limit, whereas Windows shares registered messages across all
                    // processes, so any process gets the same id for the same name.
                    id_ = (uint)(0xC000 + _messages.Count);
                    _messages[name] = id_;
                }
                return id_;
            }
        }

        private static uint OnGetWindowThreadProcessId(IntPtr hwnd_, IntPtr processId_)
        {
            object hwnd = Hwnd(hwnd_);
            if (hwnd == null)
            {
                return 0;
            }
            if (processId_ != IntPtr.Zero)
            {
                Marshal.WriteInt32(processId_, Process.GetCurrentProcess().Id);
            }
            // This is the managed thread id, not the operating-system thread id that Windows
            // returns, so it need not match GetCurrentThreadId.
            return (uint)((Thread)Get(Get(hwnd, "Queue"), "Thread")).ManagedThreadId;
        }

        private static int Enumerate(List<IntPtr> windows_, IntPtr callback_, IntPtr lParam_)
        {
            foreach (IntPtr hwnd_ in windows_)
            {
                if (CallEnumProc(callback_, hwnd_, lParam_) == 0)
                {
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// The children of a window (all descendants when deep_), or the top-level windows for a
        /// zero parent, in the order they were made.
        /// </summary>
        private static List<IntPtr> Windows(IntPtr parent_, bool deep_)
        {
            Hashtable table_ = (Hashtable)_hwndType.GetField("windows", ANY).GetValue(null);
            object[] all_;
            lock (table_)
            {
                all_ = table_.Values.Cast<object>().Distinct().ToArray();
            }
            // Mono's invoke control stands for .NET's message-only parking window, which no
            // enumeration lists.
            object parking_ = _forms.GetType("System.Windows.Forms.WindowsFormsSynchronizationContext").GetField("invoke_control", ANY).GetValue(null);
            List<IntPtr> found_ = new List<IntPtr>();
            foreach (object hwnd in all_)
            {
                object parent = Get(hwnd, "Parent");
                IntPtr handle_ = (IntPtr)Get(hwnd, "Handle");
                if ((parent_ == IntPtr.Zero ? parent == null : parent != null && (IntPtr)Get(parent, "Handle") == parent_) && Hwnd(handle_) != null && Control.FromHandle(handle_) != parking_)
                {
                    found_.Add(handle_);
                    if (deep_)
                    {
                        found_.AddRange(Windows(handle_, true));
                    }
                }
            }
            return found_.OrderBy(h_ => h_.ToInt64()).ToList();
        }

        private static string Text(IntPtr hwnd_)
        {
            object[] args_ = { hwnd_, null };
            return Hwnd(hwnd_) != null && (bool)_xplatUI.GetMethod("GetText", ANY).Invoke(null, args_) ? (string)args_[1] : null;
        }

        // A stable name for the window's kind: its control's type, or its NativeWindow's.
        private static string ClassName(IntPtr hwnd_)
        {
            object window_ = (object)Control.FromHandle(hwnd_) ?? NativeWindow.FromHandle(hwnd_);
            return window_ == null ? null : window_.GetType().Name;
        }

        private static int CopyText(string text_, IntPtr buffer_, int maxCount_)
        {
            if (text_ == null || maxCount_ <= 0)
            {
                return 0;
            }
            // Text is copied and counted as UTF-8 bytes, whereas Windows uses the ANSI code page
            // for the A functions and UTF-16 for the W functions.
            byte[] bytes_ = Encoding.UTF8.GetBytes(text_);
            int count_ = Math.Min(bytes_.Length, maxCount_ - 1);
            Marshal.Copy(bytes_, 0, buffer_, count_);
            Marshal.WriteByte(buffer_, count_, 0);
            return count_;
        }

        // A window being destroyed stays in Mono's table until X confirms; it is gone already. So is a window
        // whose thread has ended: Windows destroys a thread's windows when it ends.
        private static object Hwnd(IntPtr hwnd_)
        {
            object hwnd = hwnd_ == IntPtr.Zero ? null : _hwndType.GetMethod("ObjectFromHandle", ANY).Invoke(null, new object[] { hwnd_ });
            object queue_ = hwnd == null ? null : Get(hwnd, "Queue");
            return hwnd == null || (bool)_hwndType.GetField("zombie", ANY).GetValue(hwnd) || (queue_ != null && !((Thread)Get(queue_, "Thread")).IsAlive) ? null : hwnd;
        }

        private static object Get(object target_, string property_)
        {
            return target_.GetType().GetProperty(property_, ANY).GetValue(target_);
        }

        private static object Field(object target_, string field_)
        {
            return target_.GetType().GetField(field_, ANY).GetValue(target_);
        }
    }
}
