/*
 * Manages one connection to a host driver that is reached through window messages. A subclass
 * supplies a local receive window (_localHandle) and its thread. Connect sends a connect message
 * to the driver window for the configured driver type and can resend it every 2 seconds on a
 * timer, and Connected stores the host's window handle once the host replies. Every state change
 * goes through OnConnectStatusChange, which on the first Connected asks the host for its database,
 * source and destination limits before raising HostConnectStatusChanged. While connected, callers
 * can read or set the TxRx interface mode, send a closing notice or disconnect. Counts of sent and
 * received messages and errors live in a BRAVERELDeviceStats object that ClearStatistics replaces.
 */
namespace GarlaTix.BRAVEREL {
    using System;
    using BRAVERELWindowHandles = global::BRAVEREL.BRAVERELWindowHandles;

    /// <summary>
    /// Connected and ProcessUserString are protected and are not called in this class, so the
    /// receive side in a subclass is what drives the change to Connected and the user-string
    /// events.
    /// </summary>
    public abstract class BRAVERELDevice : IDisposable {
        private bool _disposed;
        /// <summary>
        /// Counts connect messages sent since the last Connect from Disconnected. It is reset to 0
        /// there and raised just before each send, so the first attempt reports 1.
        /// </summary>
        private int _connectAttempt;
        /// <summary>
        /// Null when no retry loop is running; StopTimer treats a non-null value as a live retry
        /// loop.
        /// </summary>
        protected System.Threading.Timer _connectTimer;
        private bool _okToGoTxRx;
        private bool _okToGoRxOnly=true;
        /// <summary>
        /// The host driver's window handle, which is 0 until Connected receives a nonzero one.
        /// IFMode, disconnect and closing messages are all sent to it.
        /// </summary>
        private int _windowHandle;
        /// <summary>
        /// These two flags make the limit queries run once per object, on the first Connected only,
        /// so a later reconnect keeps the values already fetched.
        /// </summary>
        private bool _maxDatabaseEstablished;
        private bool _maxSourceDestinationInfoEstablished;
        /// <summary>
        /// Matches text such as "RM 3 1 42 'abc' 0 7". Groups 2 to 7 are the driver number (1-3
        /// digits), database number (1 digit), index (1-4 digits), quoted value, flag (0 or 1) and
        /// workstation (1-3 digits). The value group is greedy, so it may itself contain quotes.
        /// </summary>
        System.Text.RegularExpressions.Regex _matchUsrStrRM = new System.Text.RegularExpressions.Regex(@"^(RM) ([0-9]{1,3}) ([0-9]) ([0-9]{1,4}) '(.*)' ([01]) ([0-9]{1,3})$");

        /// <summary>
        /// These defaults stay in force until the host reports a positive value for each one.
        /// </summary>
        protected int _maxSources=4096;
        protected int _maxSoureNames=4096;
        protected int _maxDestinations=4096;
        protected int _maxDestinationNames=4096;
        /// <summary>
        /// A host reply of 0 switches this to MAXDATABASES_V2, and a positive reply replaces it.
        /// </summary>
        protected uint _maxDatabases=NativeMethods.MAXDATABASES_V45;

        protected BRAVERELDeviceStats _stats;
        protected System.Threading.Thread _windowThread;
        protected int _localHandle;
        /// <summary>
        /// Created unsignalled. This class only closes it, in Dispose.
        /// </summary>
        protected System.Threading.AutoResetEvent _semaphore = new System.Threading.AutoResetEvent(false);

        public event EventHandler<BraverelIfModeEventArgs> HostIfModeChanged;
        public event EventHandler<BraverelClosingEventArgs> HostClosing;
        public event EventHandler<BraverelConnectedEventArgs> HostConnected;
        public event EventHandler<BraverelUserStrEventArgs> UserStringReceived;
        public event EventHandler<BraverelDatabaseChangeEventArgs> DatabaseChanged;
        public event EventHandler<BraverelConnectStatusChangedEventArgs> HostConnectStatusChanged;
        public event EventHandler<BraverelConnectAttemptEventArgs> ConnectAttempt;


        /// <summary>
        /// Connect acts only from Disconnected, so this starting state lets the first Connect go
        /// ahead.
        /// </summary>
        public BRAVERELDevice() {
            this.HostConnectState = HostDriverConnectState.Disconnected;
            this.IfMode = HostDriverIFMode.None;
            this.ClearStatistics();
        }

        /// <summary>
        /// Each On* helper raises its event only when it has subscribers, synchronously on the
        /// calling thread.
        /// </summary>
        protected void OnIfModeChange(BraverelIfModeEventArgs e) {
            if (this.HostIfModeChanged != null) {
                this.HostIfModeChanged(this, e);
            }
        }

        protected void OnClosing(BraverelClosingEventArgs e) {
            if (this.HostClosing != null) {
                this.HostClosing(this, e);
            }
        }

        protected void OnConnectAttempt(BraverelConnectAttemptEventArgs e) {
            if (this.ConnectAttempt != null) {
                this.ConnectAttempt(this, e);
            }
        }


        protected void OnConnected(BraverelConnectedEventArgs e) {
            if (this.HostConnected != null) {
                this.HostConnected(this, e);
            }
        }

        protected void OnUserString(BraverelUserStrEventArgs e) {
            if (this.UserStringReceived != null) {
                this.UserStringReceived(this, e);
            }
        }

        protected void OnDatabaseChange(BraverelDatabaseChangeEventArgs e) {
            if (this.DatabaseChanged != null) {
                this.DatabaseChanged(this, e);
            }
        }

        /// <summary>
        /// UserStringReceived is raised for every string first, and DatabaseChanged only on a full
        /// RM match. For example, "RM 3 1 42 'abc' 0 7" gives driver 3, database 1, index 42, value
        /// abc, flag 0 and workstation 7. Group 1 ("RM") is not used, and the digit limits keep
        /// each conversion within range.
        /// </summary>
        protected void ProcessUserString(String userString_) {
            this.OnUserString(new BraverelUserStrEventArgs(userString_));

            //test against RM...
            System.Text.RegularExpressions.Match matchRM = this._matchUsrStrRM.Match(userString_);
            if (matchRM.Success) {
                System.Text.RegularExpressions.GroupCollection groupCollectionRM = matchRM.Groups;
                BraverelDatabaseChangeEventArgs databaseChange = new BraverelDatabaseChangeEventArgs();
                databaseChange.DriverNumber = Convert.ToUInt32(groupCollectionRM[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                databaseChange.DatabaseNumber = Convert.ToUInt32(groupCollectionRM[3].Value, System.Globalization.CultureInfo.InvariantCulture);
                databaseChange.DatabaseIndex = Convert.ToUInt32(groupCollectionRM[4].Value, System.Globalization.CultureInfo.InvariantCulture);
                databaseChange.DatabaseValue = groupCollectionRM[5].ToString();
                databaseChange.Flag = Convert.ToInt32(groupCollectionRM[6].Value, System.Globalization.CultureInfo.InvariantCulture);
                databaseChange.Workstation = Convert.ToUInt32(groupCollectionRM[7].Value, System.Globalization.CultureInfo.InvariantCulture);
                databaseChange.UserString = userString_;
                this.OnDatabaseChange(databaseChange);
            }
        }

        /// <summary>
        /// Both overloads pass Name as the source, so each log line names this device.
        /// </summary>
        protected void LogMessage(String logMessage_, int requiredLevel_, int textColour_) {
            GarlaTix.Logging.Logger.LogMessage(this.Name, logMessage_, requiredLevel_,textColour_);
        }

        protected void LogMessage(String logMessage_, int requiredLevel_){
            GarlaTix.Logging.Logger.LogMessage(this.Name, logMessage_, requiredLevel_);
        }

        /// <summary>
        /// Counts one received message either way. A handle of 0 counts an error and returns false
        /// without changing state. A valid handle moves to Connected, which triggers the limit
        /// queries, and the retry timer sees that state on its next tick.
        /// </summary>
        protected bool Connected(int handle_) {
            this._stats.MessagesRx += 1;
            if (handle_ == 0) {
                this.LogMessage("connected() called with invalid hWnd (" + handle_ + ").", 1, 1);
                this._stats.Errors += 1;
            } else {
                _windowHandle = handle_;
                this.LogMessage("Connected to host BRAVEREL driver (hWnd=" + this._windowHandle + ").", 3,2);
                this.OnConnectStatusChange(new BraverelConnectStatusChangedEventArgs(HostDriverConnectState.Connected));
                return true;
            }

            return false;
        }

        protected HostDriverType DriverType { get; set; }

        /// <summary>
        /// Raises ConnectAttempt before each send and passes _localHandle so the host knows where
        /// to reply. Grd and Id target their own driver window with DevNum, while CSI asks its
        /// window with 0. An unknown type stops the timer, which raises Disconnected if not yet
        /// connected, then throws without counting a sent message.
        /// </summary>
        protected void SendConnectMsg() {

            this._connectAttempt += 1;
            if (this.DriverType == HostDriverType.Grd) {
                this.OnConnectAttempt(new BraverelConnectAttemptEventArgs(this._connectAttempt));
                NativeMethods.SendMessage(BRAVERELWindowHandles.GetGRDHandleFromDLL(this.DevNum), NativeMethods.BBC_GRDCONNECT32, _localHandle, (int)this.DevNum);
            } else if (this.DriverType == HostDriverType.Id) {
                this.OnConnectAttempt(new BraverelConnectAttemptEventArgs(this._connectAttempt));
                NativeMethods.SendMessage(BRAVERELWindowHandles.GetIDHandleFromDLL(this.DevNum), NativeMethods.BBC_IDCONNECT32, _localHandle, (int)this.DevNum);
            }
            else if (this.DriverType == HostDriverType.Csi)
            {
                this.OnConnectAttempt(new BraverelConnectAttemptEventArgs(this._connectAttempt));
                NativeMethods.SendMessage(BRAVERELWindowHandles.GetCSIHandleFromDLL(), NativeMethods.BBC_GETHWNDCSI32, _localHandle, 0);
            } else {
                this.StopTimer();
                throw new BraverelWrongDriverTypeException("Connect not supported for driver type " + this.DriverType);
            }
            this._stats.MessagesTx += 1;
        }

        protected uint CopyDataCount { get; set; }

        /// <summary>
        /// Runs on a timer thread every 2000 ms. Once the state is Connected it disposes its own
        /// timer and stops; otherwise it logs and resends.
        /// </summary>
        protected void ConnectTick(Object state_) {
            if (this.HostConnectState == HostDriverConnectState.Connected) {
                _connectTimer.Dispose();
                return;
            }

            this.LogMessage("No response from host BRAVEREL driver '" + this.Name + "', retrying connect",1,3);
            this.SendConnectMsg();
        }

        /// <summary>
        /// The state is set before anything else, so handlers and the hook below see the new value.
        /// The limit queries always go to the CSI window, whatever the driver type. Each flag is
        /// set before its queries, so a failed or throwing query is not retried. Overrides should
        /// call this base so the state, limits and event stay in step.
        /// </summary>
        protected virtual void OnConnectStatusChange(BraverelConnectStatusChangedEventArgs e) {
            this.HostConnectState = e.ConnectStatus;
            if (e.ConnectStatus == HostDriverConnectState.Connected && this._maxDatabaseEstablished==false) {
                //get max databases before we try to send any database requests/retrievals
                this._maxDatabaseEstablished = true;
                int maxDatabases = NativeMethods.SendMessage(BRAVERELWindowHandles.GetCSIHandleFromDLL(), NativeMethods.BBC_GETMAXDATABASES, 0, 0);
                // 0 selects the V2 limit, a positive value is used as is, and a negative reply
                // leaves the previous value.
                if (maxDatabases == 0)
                    this._maxDatabases = NativeMethods.MAXDATABASES_V2;
                else if (maxDatabases > 0)
                    this._maxDatabases = (uint)maxDatabases;
                
            }
            if (e.ConnectStatus == HostDriverConnectState.Connected && this._maxSourceDestinationInfoEstablished == false) {
                this._maxSourceDestinationInfoEstablished = true;
                int maxSources = NativeMethods.SendMessage(BRAVERELWindowHandles.GetCSIHandleFromDLL(), NativeMethods.BBC_GETMAXSOURCES, 0, 0);
                if (maxSources > 0)
                    this._maxSources = maxSources;
                int maxSouceNames = NativeMethods.SendMessage(BRAVERELWindowHandles.GetCSIHandleFromDLL(), NativeMethods.BBC_GETMAXSOURCENAMES, 0, 0);
                if (maxSouceNames > 0)
                    this._maxSoureNames = maxSouceNames;
                int maxDestinations = NativeMethods.SendMessage(BRAVERELWindowHandles.GetCSIHandleFromDLL(), NativeMethods.BBC_GETMAXDESTS, 0, 0);
                if (maxDestinations > 0)
                    this._maxDestinations = maxDestinations;
                int maxDestinationNames = NativeMethods.SendMessage(BRAVERELWindowHandles.GetCSIHandleFromDLL(), NativeMethods.BBC_GETMAXDESTNAMES, 0, 0);
                if (maxDestinationNames > 0)
                    this._maxDestinationNames = maxDestinationNames;
            }
            this.OnConnectStatusChanging(e);
            if (this.HostConnectStatusChanged != null) {
                this.HostConnectStatusChanged(this, e);
            }
        }

        /// <summary>
        /// Runs after the state and the host's limits are set and before HostConnectStatusChanged goes out.
        /// </summary>
        protected virtual void OnConnectStatusChanging(BraverelConnectStatusChangedEventArgs e) {
        }

        /// <summary>
        /// Only the first call with disposing_ true does any work: it stops retries (possibly
        /// raising Disconnected), stops the window thread and closes the semaphore.
        /// </summary>
        protected virtual void Dispose(bool disposing_) {
            if (!this._disposed) {
                if (disposing_) {
                    this.StopTimer();
                    this.StopThread();
                    this._semaphore.Close();
                }
            }
            this._disposed = true;
        }

        /// <summary>
        /// When not connected this counts an error, resets IfMode to None and throws; only Grd and
        /// Id support the query. Enum.Parse accepts any numeric string, so a reply the enum does
        /// not name is stored as that number rather than rejected. Any failure in the exchange sets
        /// None and rethrows as BraverelIfModeException, keeping only the message.
        /// </summary>
        public HostDriverIFMode GetIfMode() {
            if (this.HostConnectState != HostDriverConnectState.Connected) {
                this._stats.Errors += 1;
                this.IfMode = HostDriverIFMode.None;
                throw new BraverelNotConnectedException();
            }
            if (this.DriverType != HostDriverType.Grd && this.DriverType != HostDriverType.Id) {
                _stats.Errors += 1;
                throw new BraverelWrongDriverTypeException("Cannot get TxRx mode from driver type " + this.DriverType);
            }
            this.LogMessage("Asking IFMode",5);
            try {
                int response = NativeMethods.SendMessage(_windowHandle, NativeMethods.BBC_IDGETTXRXMODE, 0, 0);
                IfMode = (HostDriverIFMode)Enum.Parse(typeof(HostDriverIFMode), response.ToString(System.Globalization.CultureInfo.InvariantCulture));
                _stats.MessagesTx += 1;
                this.LogMessage("IFMode is " + IfMode,5);
            } catch (Exception ex) {
                IfMode = HostDriverIFMode.None;
                throw new BraverelIfModeException("Exception requesting IFMode: " + ex.Message);
                
            }
            return IfMode;
        }

        /// <summary>
        /// Tag lives inside the stats object, so it is saved and put back while every counter
        /// starts again from a fresh object.
        /// </summary>
        public void ClearStatistics() {
            object tagNfo = this.Tag;
            this._stats = new BRAVERELDeviceStats();
            this.Tag = tagNfo;
        }

        /// <summary>
        /// Not connected counts an error and throws before anything is sent. MessagesTx is counted
        /// only after a message actually goes out.
        /// </summary>
        public void Disconnect() {
            if (this.HostConnectState != HostDriverConnectState.Connected) {
                this._stats.Errors += 1;
                throw new BraverelNotConnectedException();
            }
            // The connect timer stops while still Connected, so it raises no second Disconnected.
            // State becomes Disconnected and IfMode None before the host is told, so an
            // unsupported driver type still throws with the state already changed.
            this.StopTimer();
            this.OnConnectStatusChange(new BraverelConnectStatusChangedEventArgs(HostDriverConnectState.Disconnected));
            this.IfMode = HostDriverIFMode.None;
            this.LogMessage("Disconnected from host BRAVEREL driver '" + this.Name + "', #" + this.DevNum.ToString("000", System.Globalization.CultureInfo.InvariantCulture), 1,1);

            if (this.DriverType == HostDriverType.Grd) {
                // Grd and Id pass DevNum so the host knows which device is leaving; the CSI branch
                // sends its message with zero arguments.
                NativeMethods.SendMessage(_windowHandle, NativeMethods.BBC_GRDDISCONNECT, 0, (int)DevNum);
            } else if (this.DriverType == HostDriverType.Id) {
                NativeMethods.SendMessage(_windowHandle, NativeMethods.BBC_IDDISCONNECT, 0, (int)DevNum);
            } else if (this.DriverType == HostDriverType.Csi) {
                NativeMethods.SendMessage(_windowHandle, 2, 0, 0);
            } else {
                throw new BraverelWrongDriverTypeException("Disconnect not supported for driver type " + this.DriverType);
            }
            this._stats.MessagesTx += 1;
        }

        /// <summary>
        /// Throws if no receive window exists yet. It does nothing unless Disconnected, so repeat
        /// calls while Connecting or Connected are ignored. With retry_, resends start 2000 ms
        /// after the first send. For example, if the host replies at 3 s, attempts 1 (0 s) and 2 (2
        /// s) go out, and the tick at 4 s disposes the timer. Without retry_, only one message is
        /// sent.
        /// </summary>
        public void Connect(bool retry_) {
            if (this._localHandle != 0) {
                if (this.HostConnectState == HostDriverConnectState.Disconnected) {
                    this._connectAttempt = 0;
                    this.OnConnectStatusChange(new BraverelConnectStatusChangedEventArgs(HostDriverConnectState.Connecting));
                    this.LogMessage("Connecting to BRAVEREL host..",2);

                    this.SendConnectMsg();
                    if (retry_) {
                        this._connectTimer = new System.Threading.Timer(this.ConnectTick,null,TimeSpan.FromMilliseconds(2000),TimeSpan.FromMilliseconds(2000));
                    }
                }
            } else {
                throw new InvalidOperationException("Cannot connect to host BRAVEREL driver, message RX window handle is zero");
            }
        }


        /// <summary>
        /// Acts only when a timer exists. It disposes and clears the timer, and if not yet
        /// connected it reports Disconnected, ending a Connecting state. When Connect ran without
        /// retry there is no timer, so Connecting is left as it is.
        /// </summary>
        public void StopTimer() {
            if (this._connectTimer != null) {
                this._connectTimer.Dispose();
                this._connectTimer = null;
                this.LogMessage("Stopping connect timer for '" + this.Name + "'",5);
                if (this.HostConnectState != HostDriverConnectState.Connected) {
                    this.OnConnectStatusChange(new BraverelConnectStatusChangedEventArgs(HostDriverConnectState.Disconnected));
                }
            }
        }

        /// <summary>
        /// Returns false only when there is no thread, and true otherwise, even after a caught
        /// exception. A live thread's window is sent WM_CLOSE and given 500 ms to exit before Abort
        /// is called. A NullReferenceException is ignored silently, while a Win32Exception is
        /// logged.
        /// </summary>
        public bool StopThread() {
            if (this._windowThread == null)
                return false;

            try {
                if (this._windowThread.IsAlive) {
                    this.LogMessage("Sending WM_CLOSE to message RX window thread.",5);
                    NativeMethods.SendMessage(this._localHandle, 2, 0, 0);
                    this.LogMessage("Waiting 500ms for RX window thread to exit.",5);
                    if (!this._windowThread.Join(500)) {
                        this.LogMessage("Thread didn't terminate cleanly, calling Abort().",5);
                        this._windowThread.Abort();
                    } else {
                        this.LogMessage("Thread terminated cleanly.",5);
                    }
                }
            } catch (NullReferenceException) {
            } catch (System.ComponentModel.Win32Exception) {
                this.LogMessage("Disconnect Win32 exception",1,1);
            }
            return true;
        }

        /// <summary>
        /// Requires Connected and a Grd or Id driver, and passes DevNum. A CSI driver type throws
        /// instead.
        /// </summary>
        public void SendCsiClosingMessage() {
            if (this.HostConnectState != HostDriverConnectState.Connected) {
                this._stats.Errors += 1;
                throw new BraverelNotConnectedException();
            }
            else if (this.DriverType == HostDriverType.Grd || this.DriverType == HostDriverType.Id) {
                this.LogMessage("Sending BBC_CSICLOSING message to host",5);
                NativeMethods.SendMessage(this._windowHandle, NativeMethods.BBC_CSICLOSING, 0, (int)this.DevNum);
                this._stats.MessagesTx += 1;
            }
            else
            {
                throw new BraverelWrongDriverTypeException("SendCsiClosingMessage not supported for driver type " + this.DriverType);
            }
        }

        /// <summary>
        /// Counters 1 to 4 map to the four user counters, and any other value is ignored without
        /// error.
        /// </summary>
        public void IncrementUserCounter(int counter_) {
            switch (counter_) {
                case 1:
                    _stats.UserCounter1 += 1;
                    break;
                case 2:
                    _stats.UserCounter2 += 1;
                    break;
                case 3:
                    _stats.UserCounter3 += 1;
                    break;
                case 4:
                    _stats.UserCounter4 += 1;
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Standard dispose pattern: release everything through Dispose(true), then skip
        /// finalization.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Uses the same connection and driver-type checks as GetIfMode. The message is sent even
        /// when the mode is unchanged. The host answers with the mode it now holds, and a mismatch
        /// sets None, counts an error and throws. A match stores the mode and raises
        /// HostIfModeChanged, even on a resend. Unlike GetIfMode, a failing send is not wrapped.
        /// </summary>
        public virtual void ChangeIfMode(HostDriverIFMode newIfMode_) {
            if (this.HostConnectState != HostDriverConnectState.Connected) {
                _stats.Errors += 1;
                IfMode = HostDriverIFMode.None;
                throw new BraverelNotConnectedException();
            }
            if (this.DriverType != HostDriverType.Grd && this.DriverType != HostDriverType.Id) {
                _stats.Errors += 1;
                throw new BraverelWrongDriverTypeException("Cannot set TxRx mode for driver type " + this.DriverType);
            }
            if (IfMode != newIfMode_) {
                this.LogMessage("Changing IfMode to " + newIfMode_,5);
            } else {
                this.LogMessage("Resending IfMode of " + newIfMode_,5);
            }
            
            // wParam carries the enum's integer value.
            int response = NativeMethods.SendMessage(_windowHandle, NativeMethods.BBC_IDSETTXRXMODE, (int)newIfMode_, 0);
            HostDriverIFMode result = (HostDriverIFMode)Enum.Parse(typeof(HostDriverIFMode), response.ToString(System.Globalization.CultureInfo.InvariantCulture));
            _stats.MessagesTx += 1;
            if (result != newIfMode_) {
                IfMode = HostDriverIFMode.None;
                _stats.Errors += 1;
                throw new BraverelIfModeException("Host driver did not accept new IfMode");
            }
            this.IfMode = result;
            this.OnIfModeChange(new BraverelIfModeEventArgs(result));
        }

        /// <summary>
        /// Appears in every log line this device writes.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Sent to the host in Grd and Id connect, disconnect and closing messages, and logged as
        /// three digits on disconnect (7 becomes "007").
        /// </summary>
        public uint DevNum { get; set; }

        /// <summary>
        /// Setting this directly skips OnConnectStatusChange, so no event fires and no limits are
        /// fetched.
        /// </summary>
        public HostDriverConnectState HostConnectState { get; set; }

        public HostDriverIFMode IfMode { get; set; }

        /// <summary>
        /// Both OkToGo setters only store and log the flag at level 6; nothing else in this class
        /// reads it. RxOnly starts true and TXRX starts false.
        /// </summary>
        public bool OkToGoRxOnly {
            get {return this._okToGoRxOnly;}
            set {
                this._okToGoRxOnly = value;
                LogMessage("OkToGoRxOnly = " + this._okToGoRxOnly,6);
            }
        }

        public bool OkToGoTXRX {
            get { return this._okToGoTxRx; }
            set {
                this._okToGoTxRx = value;
                this.LogMessage("OkToGoTXRX = " + this._okToGoTxRx, 6);
            }
        }


        /// <summary>
        /// Kept in the stats object so that ClearStatistics can carry it across.
        /// </summary>
        public object Tag { 
            get { return this._stats.Tag; } 
            set { this._stats.Tag = value; } 
        }

        /// <summary>
        /// Returns the object that ClearStatistics last installed.
        /// </summary>
        public BRAVERELDeviceStats Statistics { 
            get { return this._stats; } 
        }

        /// <summary>
        /// 0 until Connected receives a nonzero handle from the host.
        /// </summary>
        public int WindowHandle {
            get { return this._windowHandle; }
        }

        public int LocalHandle {
            get { return this._localHandle; }
        }
    }
}
