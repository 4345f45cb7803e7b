// Stand-in for the host system (its CSI, info-driver hosts and router-driver hosts): one in-memory network, see ../shared/protocol.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Stubs
{
    /// <summary>
    /// The running host: answers the client library's messages on the caller's thread and sends its own
    /// to the clients' windows through the user32 stand-in. Start one per test; Dispose stops it.
    /// </summary>
    public sealed partial class HostStandIn : IDisposable
    {
        /// <summary>
        /// GetCSIHandleFromDLL() is CsiHandle; GetIDHandleFromDLL(d) is IdHandleBase + d and GetGRDHandleFromDLL(d)
        /// GrdHandleBase + d (d 1..999). Each connection gets its own handle (ConnectionHandleBase and up), given to
        /// the client in 2032/2729/2739. All lie below 0x10000, far under any X11 window id.
        /// </summary>
        public const int CsiHandle = 0x100, IdHandleBase = 0x1000, GrdHandleBase = 0x2000, ConnectionHandleBase = 0x4000;
        private const int HandleEnd = 0x10000;

        private enum Kind { Csi, Id, Grd }

        private sealed class Connection
        {
            public int Handle, Device, Mode;
            public Kind Kind;
            public IntPtr Window;
            public bool Registered, PacketErrors;
            // Null until the client registers for a device: till then it gets every revertive.
            public Dictionary<int, HashSet<int>> Devices;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int TxHandler(int hwnd_, int msg_, int wParam_, IntPtr lParam_, int type_, int length_);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int RxHandler(int hwnd_, int wParam_, int lParam_);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CsiHandler();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DeviceHandler(uint device_);

        [DllImport("BRAVEREL32.dll")]
        private static extern void BRAVEREL32SetHandlers(TxHandler tx_, RxHandler rx_, CsiHandler csi_, DeviceHandler id_, DeviceHandler grd_);

        private static readonly object _startLock = new object();
        private static volatile HostStandIn _current;
        private static int _nextHandle = ConnectionHandleBase;
        // Kept alive for as long as the native stand-in holds them.
        private static TxHandler _tx;
        private static RxHandler _rx;
        private static CsiHandler _csi;
        private static DeviceHandler _id, _grd;

        private readonly object _lock = new object();
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly Dictionary<(int, int), string> _slots = new Dictionary<(int, int), string>();
        private readonly Dictionary<(int, int), int> _routes = new Dictionary<(int, int), int>();
        private readonly Dictionary<(int, int), bool> _gpis = new Dictionary<(int, int), bool>();
        private readonly Dictionary<(int, int, int), string> _database = new Dictionary<(int, int, int), string>();
        private readonly HashSet<(char, int, int)> _locks = new HashSet<(char, int, int)>();
        private readonly List<(int Msg, int WParam, string Text)> _commands = new List<(int, int, string)>();
        private readonly Dictionary<int, (int Msg, int WParam, int LParam, string Text)> _tickets = new Dictionary<int, (int, int, int, string)>();
        private int _nextTicket = 1;

        /// <summary>Workstation number given to CSI clients in 2032.</summary>
        public int Workstation = 1;
        /// <summary>Interface mode a new info/router driver connection starts in (2 = TxRx).</summary>
        public int InitialMode = 2;
        /// <summary>Answers to the GETMAX queries (49243, 49234, 49235, 49233, 49236).</summary>
        public int MaxDatabases = 16, MaxSources = 4096, MaxSourceNames = 4096, MaxDests = 4096, MaxDestNames = 4096;
        /// <summary>False: 2193 (RegisterForDriverID) answers 3, "CSI not in driver mode".</summary>
        public bool DriverMode = true;
        /// <summary>True: messages without an answer go to clients wrapped in 2074 (BBC_COPYDATA), delivered by BRAVEREL32RxMessage.</summary>
        public bool UseCopyData;
        /// <summary>Cache mode set by 2036 and answered to 2040; CacheFlushes counts 2038.</summary>
        public int CacheMode { get; set; }
        public int CacheFlushes { get; private set; }

        /// <summary>
        /// Makes a new, empty host the running one (replacing any other), installing the user32 stand-in and
        /// the native DLL's handlers the first time.
        /// </summary>
        public static HostStandIn Start()
        {
            lock (_startLock)
            {
                if (_tx == null)
                {
                    User32StandIn.Install();
                    _tx = (h_, m_, w_, l_, t_, n_) => Call(host_ => host_.OnTx(h_, m_, w_, l_, n_));
                    _rx = (h_, w_, l_) => Call(host_ => host_.OnRx(h_, w_, l_));
                    _csi = () => _current == null ? 0 : CsiHandle;
                    _id = d_ => _current == null || d_ < 1 || d_ > 999 ? 0 : IdHandleBase + (int)d_;
                    _grd = d_ => _current == null || d_ < 1 || d_ > 999 ? 0 : GrdHandleBase + (int)d_;
                    BRAVEREL32SetHandlers(_tx, _rx, _csi, _id, _grd);
                    User32StandIn.HostSendMessage = (h_, m_, w_, l_) =>
                    {
                        long handle = h_.ToInt64();
                        if (handle < CsiHandle || handle >= HandleEnd)
                        {
                            return null;
                        }
                        return (IntPtr)Call(host_ => host_.OnMessage((int)handle, m_, unchecked((int)w_.ToInt64()), unchecked((int)l_.ToInt64())));
                    };
                }
                return _current = new HostStandIn();
            }
        }

        /// <summary>
        /// The host stops: handle look-ups answer 0 ("no host") and its handles answer 0.
        /// </summary>
        public void Dispose()
        {
            lock (_startLock)
            {
                if (_current == this)
                {
                    _current = null;
                }
            }
        }

        private static int Call(Func<HostStandIn, int> call_)
        {
            HostStandIn host = _current;
            if (host == null)
            {
                return 0;
            }
            try
            {
                return call_(host);
            }
            catch (Exception e)
            {
                // Nothing may unwind through the native callers.
                Console.Error.WriteLine("HostStandIn: " + e);
                return 0;
            }
        }

        // ---- Messages sent (SM) to the host's handles ----

        private int OnMessage(int handle_, int msg_, int wParam_, int lParam_)
        {
            switch (msg_)
            {
                case 49153: return handle_ == CsiHandle ? Connect(Kind.Csi, (IntPtr)wParam_, 0) : 0;
                case 49154: return handle_ == IdHandleBase + lParam_ ? Connect(Kind.Id, (IntPtr)wParam_, lParam_) : 0;
                case 49155: return handle_ == GrdHandleBase + lParam_ ? Connect(Kind.Grd, (IntPtr)wParam_, lParam_) : 0;
                case 49243: return handle_ == CsiHandle ? MaxDatabases : 0;
                case 49234: return handle_ == CsiHandle ? MaxSources : 0;
                case 49235: return handle_ == CsiHandle ? MaxSourceNames : 0;
                case 49233: return handle_ == CsiHandle ? MaxDests : 0;
                case 49236: return handle_ == CsiHandle ? MaxDestNames : 0;
            }
            Connection c = Find(handle_);
            if (c == null)
            {
                return 0;
            }
            return c.Kind == Kind.Csi ? CsiMessage(c, msg_, wParam_, lParam_) : DriverMessage(c, msg_, wParam_, lParam_);
        }

        private int Connect(Kind kind_, IntPtr window_, int device_)
        {
            Connection c;
            lock (_lock)
            {
                // A retried connect from the same window gets the connection it already has.
                c = _connections.FirstOrDefault(x_ => x_.Kind == kind_ && x_.Window == window_ && x_.Device == device_);
                if (c == null)
                {
                    c = new Connection { Handle = System.Threading.Interlocked.Increment(ref _nextHandle), Kind = kind_, Device = device_, Window = window_, Mode = kind_ == Kind.Csi ? 0 : InitialMode };
                    _connections.Add(c);
                }
            }
            Deliver(c, kind_ == Kind.Csi ? 2032 : kind_ == Kind.Id ? 2729 : 2739, c.Handle, kind_ == Kind.Csi ? Workstation : 0, null);
            return 1;
        }

        private int DriverMessage(Connection c_, int msg_, int wParam_, int lParam_)
        {
            switch (msg_)
            {
                case 2732:
                    return c_.Mode;
                case 2733:
                    c_.Mode = wParam_;
                    return c_.Mode;
                case 2725:
                case 2735:
                    Drop(x_ => x_ == c_);
                    return 1;
                case 2175:
                    // The driver says the CSI is closing: the device's driver host closes its connections.
                    Close(x_ => x_.Kind != Kind.Csi && x_.Device == c_.Device);
                    return 1;
                case 2737:
                    return c_.Kind == Kind.Grd ? GetRoute(c_.Device, wParam_) : 0;
                case 2736:
                    if (c_.Kind == Kind.Grd)
                    {
                        PublishRoute(c_.Device, wParam_, lParam_);
                    }
                    return 1;
            }
            return 0;
        }

        // ---- BRAVEREL32TxMessage / BRAVEREL32RxMessage ----

        private int OnTx(int handle_, int msg_, int wParam_, IntPtr buffer_, int length_)
        {
            Connection c = Find(handle_);
            if (c == null)
            {
                return 0;
            }
            if (c.Kind == Kind.Csi)
            {
                return CsiTx(c, msg_, wParam_, buffer_, length_);
            }
            if (c.Kind != Kind.Id)
            {
                return 0;
            }
            switch (msg_)
            {
                case 2726:
                    PublishSlot(c.Device, wParam_, Marshal.PtrToStringAnsi(buffer_));
                    return 1;
                case 2731:
                    SetSlot(c.Device, wParam_, Marshal.PtrToStringAnsi(buffer_));
                    return 1;
                case 2727:
                    WriteText(buffer_, length_, GetSlot(c.Device, wParam_) ?? string.Empty);
                    return 1;
            }
            return 0;
        }

        private int OnRx(int hwnd_, int wParam_, int lParam_)
        {
            (int Msg, int WParam, int LParam, string Text) ticket;
            lock (_lock)
            {
                if (!_tickets.TryGetValue(lParam_, out ticket) || ticket.Msg != wParam_)
                {
                    return 0;
                }
                _tickets.Remove(lParam_);
            }
            return Send((IntPtr)hwnd_, ticket.Msg, ticket.WParam, ticket.LParam, ticket.Text);
        }

        private static void WriteText(IntPtr buffer_, int length_, string text_)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text_);
            int n = Math.Min(bytes.Length, length_ - 1);
            Marshal.Copy(bytes, 0, buffer_, n);
            Marshal.WriteByte(buffer_, n, 0);
        }

        // ---- Sending to client windows ----

        private Connection Find(int handle_)
        {
            lock (_lock)
            {
                return _connections.FirstOrDefault(x_ => x_.Handle == handle_);
            }
        }

        private Connection[] Connections(Func<Connection, bool> which_)
        {
            lock (_lock)
            {
                return _connections.Where(which_).ToArray();
            }
        }

        private Connection[] Drivers(Kind kind_, int device_)
        {
            return Connections(x_ => x_.Kind == kind_ && x_.Device == device_);
        }

        private void Drop(Func<Connection, bool> which_)
        {
            lock (_lock)
            {
                _connections.RemoveAll(x_ => which_(x_));
            }
        }

        private void Close(Func<Connection, bool> which_)
        {
            Connection[] closing = Connections(which_);
            Drop(which_);
            foreach (Connection c in closing)
            {
                Deliver(c, 2175, 0, c.Device, null);
            }
        }

        /// <summary>
        /// Sends a notification to the client's window (wrapped in 2074 when UseCopyData). Clients answer every
        /// notification with 1; a window that is gone answers 0 and is dropped with all its connections.
        /// </summary>
        private bool Deliver(Connection c_, int msg_, int wParam_, int lParam_, string text_)
        {
            int ticket = 0;
            if (UseCopyData)
            {
                lock (_lock)
                {
                    ticket = _nextTicket++;
                    _tickets[ticket] = (msg_, wParam_, lParam_, text_);
                }
            }
            int result = UseCopyData ? Send(c_.Window, 2074, msg_, ticket, null) : Send(c_.Window, msg_, wParam_, lParam_, text_);
            lock (_lock)
            {
                _tickets.Remove(ticket);
            }
            if (result == 0)
            {
                Drop(x_ => x_.Window == c_.Window);
            }
            return result != 0;
        }

        /// <summary>
        /// A text goes as a pointer to ANSI memory valid until the window has handled it. A window that is
        /// gone (the send throws) is dropped with all its connections.
        /// </summary>
        private int Send(IntPtr window_, int msg_, int wParam_, int lParam_, string text_)
        {
            IntPtr text = text_ == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(text_);
            try
            {
                return unchecked((int)User32StandIn.SendToWindow(window_, msg_, (IntPtr)wParam_, text_ == null ? (IntPtr)lParam_ : text).ToInt64());
            }
            catch (Exception)
            {
                Drop(x_ => x_.Window == window_);
                return 0;
            }
            finally
            {
                if (text != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(text);
                }
            }
        }

        // ---- The network: driver side ----

        private void PublishSlot(int device_, int slot_, string text_)
        {
            SetSlot(device_, slot_, text_);
            Revertive(2244, device_, slot_, "IR " + device_ + " " + slot_ + " 0 '" + text_ + "'");
            foreach (Connection c in Drivers(Kind.Id, device_))
            {
                Deliver(c, 2722, device_, 0, slot_ + "," + text_);
            }
        }

        private void PublishRoute(int device_, int dest_, int source_)
        {
            SetRoute(device_, dest_, source_);
            Revertive(2224, device_, dest_, RouteRevertive(device_, dest_));
            foreach (Connection c in Drivers(Kind.Grd, device_))
            {
                Deliver(c, 2742, device_, (source_ << 16) | (dest_ & 0xFFFF), null);
            }
        }

        private string RouteRevertive(int device_, int dest_)
        {
            int source = GetRoute(device_, dest_);
            return "RR " + device_ + " " + dest_ + " " + source + " '" + (GetDatabase(device_, 0, source) ?? string.Empty) + "'";
        }

        // ---- Playing the network ----

        /// <summary>The network asks the device's info drivers to set a slot (2728). Returns how many drivers got it (live windows).</summary>
        public int RequestSlot(int device_, int slot_, string text_)
        {
            Connection[] drivers = Drivers(Kind.Id, device_);
            return drivers.Count(c_ => Deliver(c_, 2728, slot_, 0, text_));
        }

        /// <summary>The network asks the device's router drivers for a route (2738). Returns how many drivers got it (live windows).</summary>
        public int RequestRoute(int device_, int dest_, int source_)
        {
            Connection[] drivers = Drivers(Kind.Grd, device_);
            return drivers.Count(c_ => Deliver(c_, 2738, dest_, source_, null));
        }

        /// <summary>A user string to the device's drivers: 2730 to info drivers, 2740 to router drivers. Returns how many got it.</summary>
        public int SendUserString(int device_, string text_)
        {
            Connection[] drivers = Connections(x_ => x_.Kind != Kind.Csi && x_.Device == device_);
            return drivers.Count(c_ => Deliver(c_, c_.Kind == Kind.Id ? 2730 : 2740, 0, 0, text_));
        }

        /// <summary>The host closes: 2175 to every client (CSI and drivers), whose connections are then gone.</summary>
        public void SendClosing()
        {
            Close(x_ => true);
        }

        /// <summary>
        /// Asks the client of a connection (its WindowHandle) a mode question, 2181, 2179, 2180 or 2190 (wParam 0,
        /// lParam device), and returns the client's answer. Never wrapped in 2074.
        /// </summary>
        public int Ask(int hostHandle_, int msg_)
        {
            Connection c = Find(hostHandle_);
            if (c == null)
            {
                throw new ArgumentException("No connection with handle " + hostHandle_, "hostHandle_");
            }
            return Send(c.Window, msg_, 0, c.Device, null);
        }

        // ---- Reading back (and seeding) the network's state ----

        public bool IsConnected(int hostHandle_)
        {
            return Find(hostHandle_) != null;
        }

        /// <summary>The interface mode of an info/router driver connection (0 for a CSI client), -1 when there is no such connection.</summary>
        public int GetMode(int hostHandle_)
        {
            Connection c = Find(hostHandle_);
            return c == null ? -1 : c.Mode;
        }

        /// <summary>Null for a slot never set.</summary>
        public string GetSlot(int device_, int slot_)
        {
            lock (_lock)
            {
                return _slots.TryGetValue((device_, slot_), out string text) ? text : null;
            }
        }

        /// <summary>Stores a slot without telling anyone.</summary>
        public void SetSlot(int device_, int slot_, string text_)
        {
            lock (_lock)
            {
                _slots[(device_, slot_)] = text_;
            }
        }

        /// <summary>The source routed to a destination, 0 when none.</summary>
        public int GetRoute(int device_, int dest_)
        {
            lock (_lock)
            {
                return _routes.TryGetValue((device_, dest_), out int source) ? source : 0;
            }
        }

        /// <summary>Stores a route without telling anyone.</summary>
        public void SetRoute(int device_, int dest_, int source_)
        {
            lock (_lock)
            {
                _routes[(device_, dest_)] = source_;
            }
        }

        public bool GetGpi(int device_, int gpi_)
        {
            lock (_lock)
            {
                return _gpis.TryGetValue((device_, gpi_), out bool on) && on;
            }
        }

        /// <summary>A database entry (database 0 = source names, 1 = destination names), null when none.</summary>
        public string GetDatabase(int device_, int database_, int index_)
        {
            lock (_lock)
            {
                return _database.TryGetValue((device_, database_, index_), out string name) ? name : null;
            }
        }

        /// <summary>Stores a database entry without telling anyone.</summary>
        public void SetDatabase(int device_, int database_, int index_, string name_)
        {
            lock (_lock)
            {
                _database[(device_, database_, index_)] = name_;
            }
        }

        /// <summary>Whether IL/RL/GL (type 'I', 'R' or 'G') locked an index.</summary>
        public bool IsLocked(char type_, int device_, int index_)
        {
            lock (_lock)
            {
                return _locks.Contains((type_, device_, index_));
            }
        }

        /// <summary>Every text command CSI clients sent (2124, 2134, 2144, 2159, 2160), oldest first.</summary>
        public (int Msg, int WParam, string Text)[] Commands
        {
            get
            {
                lock (_lock)
                {
                    return _commands.ToArray();
                }
            }
        }
    }
}
