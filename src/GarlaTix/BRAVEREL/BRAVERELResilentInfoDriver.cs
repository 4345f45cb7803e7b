using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

using Braverel.SysUtils;

namespace GarlaTix.BRAVEREL
{
#if !DG_COMDRIVER

    public class BRAVERELResilentInfoDriver : BRAVERELDevice, IDisposable
    {
        #region Internal notification handlers..

        private event EventHandler<BraverelSlotMessageEventArgs> _slotMessageReceived;
        private event ResilientIDMessageEventHandler _resiliencyMessageHandled;
        #endregion

        public event EventHandler<BraverelSlotMessageEventArgs> SlotMessageReceived
        {
            add { this._slotMessageReceived += value; }
            remove { this._slotMessageReceived -= value; }
        }
        public event ResilientIDMessageEventHandler ResiliencyMessageHandled
        {
            add { this._resiliencyMessageHandled += value; }
            remove { this._resiliencyMessageHandled -= value; }
        }

        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+---+
        // //
        // //  FIELDS
        // //
        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+---+

        private const int IdRevInfoMessage = 2722;
        private const int IdRevertiveMessage = 2726;
        private const int IdGetLastSlotMessage = 2727;
        private const int IdLocalRevertiveMessage = 2731;

        private HostDriverIFMode _originalIfMode;
        private bool _originalModeSet = false;
        private bool _initialised = false;

        private string[] _slotContents = new string[4097];

        private bool? _hostDriverConnected = null;

        private BRAVERELInfoDriverResiliencyRole _resiliencyRole = BRAVERELInfoDriverResiliencyRole.Passive;

        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+
        // //
        // //  CONSTRUCTORS
        // //
        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+

        #region Constructors..

        public BRAVERELResilentInfoDriver(string name_, uint deviceNumber_, bool hostDriverConnected_ = false)
        {
            base.Name = name_;
            base.DevNum = deviceNumber_;
            this.DriverType = HostDriverType.Id;

            LogMessage("Created new BRAVEREL Resilient InfoDrver '" + this.Name + "', #" + this.DevNum.ToString("000", CultureInfo.InvariantCulture) + ".",5, 2);

            // create a new thread for the reception of BRAVEREL messages..

            this._windowThread = new Thread(this.ListenerThreadExecute);

            lock (this._windowThread)
            {
                this._windowThread.Name = "BRAVEREL message listener window for " + this.Name;
                this._windowThread.Start();
            }

            // and wait for it to start up..

            this._semaphore.WaitOne();

            if (hostDriverConnected_)
                this.HostDriverConnected = true;
        }

        #endregion

        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+
        // //
        // //  THREAD METHODS
        // //
        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+

        #region ListenerThreadExecute

        /// <summary>
        /// This method will launch a window in a thread that will wait for messages from the
        /// BRAVEREL host driver. 
        /// </summary>
        private void ListenerThreadExecute()
        {
            LogMessage("Started BRAVEREL message RX thread.", 5);

            BRAVERELRxWindow rxwindow = null;

            try
            {
                rxwindow = new BRAVERELRxWindow(this.ReceiveMessage);
                this._localHandle = (int)rxwindow.Handle;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                this._localHandle = 0;
                LogMessage("FAILED to create BRAVEREL message RX window", 1, 1);
            }
            finally
            {
                this._semaphore.Set();
            }

            if (this.LocalHandle == 0)
            {
                // failed to create the window so just return..
                LogMessage("FAILED to create BRAVEREL message RX window, null handle returned", 1, 1);
                return;
            }

            // continue to spit out messages..

            LogMessage("BRAVEREL message RX Window created with handle " + this.LocalHandle.ToString(CultureInfo.InvariantCulture) +  ".", 5);

            try
            {
                Application.Run();
                LogMessage("BRAVEREL message RX Window terminated cleanly", 5);
            }
            catch (Exception e)
            {
                if (e is ThreadAbortException)
                    LogMessage("BRAVEREL message RX Window thread aborted un-cleanly", 1, 1);
                else
                    LogMessage(e.Message, 1, 1);
            }
            finally
            {
                if (rxwindow != null)
                    rxwindow.DestroyHandle();

                rxwindow = null;

                this._localHandle = 0;
            }

            LogMessage("BRAVEREL message RX Window & thread gone for good", 5);
        }

        #endregion

        #region ReceiveMessage (Generic BRAVEREL Driver)

        /// <summary>
        /// This method processes incoming messages from the BRAVEREL host driver in order to keep track
        /// of the state of the driver (connected/disconnected).
        /// </summary>
        /// <param name="message_">The window message.</param>
        private IntPtr ReceiveMessage(Message message_)
        {
            // //---+----+----+
            // //
            // // IMPORTANT NOTE
            // //
            // // BBC_COPY_DATA messages have to be passed to the BRAVEREL driver via the native BRAVEREL
            // // Windows message handler.
            // //
            // //---+----+----+

            ResilientIDMessageEventArgs responseArgs = ResilientIDMessageEventArgs.CreateEventArgs(message_.Msg);

            switch (message_.Msg)
            {
                case (int)NativeMethods.NativeMessage.BBC_INQDEVGOTXRX:

                    this.LogMessage("BBC_INQDEVGOTXRX message received (can we go TxRx?)", 6);

                    this._stats.MessagesRx++;

                    if (responseArgs != null)
                    {
                        responseArgs.Response = this.OkToGoTXRX;
                        if (this._resiliencyMessageHandled != null)
                            this._resiliencyMessageHandled(this, responseArgs);
                    }

                    if (this.OkToGoTXRX)
                    {
                        LogMessage(this.Name + " asking if we are happy to go TxRx (and yes, we are)", 6);
                        return new IntPtr(1);
                    }
                    else
                    {
                        LogMessage(this.Name + " asking if we are happy to go TxRx (and no, we're not)", 6);
                        return IntPtr.Zero;
                    }


                case (int)NativeMethods.NativeMessage.BBC_REQDEVGORXONLY:

                    this.LogMessage("BBC_REQDEVGORXONLY message received (can we go RxOnly)", 6);

                    this._stats.MessagesRx++;

                    if (responseArgs != null)
                    {
                        responseArgs.Response = this.OkToGoRxOnly;
                        if (this._resiliencyMessageHandled != null)
                            this._resiliencyMessageHandled(this, responseArgs);
                    }

                    if (this.OkToGoRxOnly)
                    {
                        LogMessage(this.Name + " asking to go RX-Only (allowing)", 6);
                        return new IntPtr(1);
                    }
                    else
                    {
                        LogMessage(this.Name + " asking to go RX-Only (not allowing)", 6);
                        return IntPtr.Zero;
                    }

                case (int)NativeMethods.NativeMessage.BBC_REQDEVGOTXRX:

                    this.LogMessage("BBC_REQDEVGOTXRX message received (telling us to go TxRx)", 6);

                    this._stats.MessagesRx++;

                    if (responseArgs != null)
                    {
                        responseArgs.Response = this.OkToGoTXRX;
                        if (this._resiliencyMessageHandled != null)
                            this._resiliencyMessageHandled(this, responseArgs);
                    }

                    if (this.OkToGoTXRX)
                    {
                        try
                        {
                            this.ChangeIfMode(HostDriverIFMode.TxRx);
                        }
                        catch(BraverelIfModeException) { }

                        return new IntPtr(1);
                    }

                    return IntPtr.Zero;


                case (int)NativeMethods.NativeMessage.BBC_DEVICEIDINUSE:
                    this.LogMessage("BBC_DEVICEIDINUSE message received (telling us to go RxOnly)", 6);
                    this._stats.MessagesRx++;

                    if (responseArgs != null)
                    {
                        // we're going rx-only no matter what, so set response to false..
                        responseArgs.Response = false;
                        if (this._resiliencyMessageHandled != null)
                            this._resiliencyMessageHandled(this, responseArgs);
                    }

                    try
                    {
                        this.ChangeIfMode(HostDriverIFMode.RxOnly);
                    }
                    catch (BraverelIfModeException) { }

                    return IntPtr.Zero;


                case (int)NativeMethods.NativeMessage.BBC_COPYDATA:

                    this.CopyDataCount++;
                    this.LogMessage(this.CopyDataCount + " BBC_COPYDATA called (WParam: " +
                                    message_.WParam + " LParam: " + message_.LParam + ")", 6);

                    // let the native driver handle the rest..

                    NativeMethods.BRAVEREL32RxMessage(message_.HWnd.ToInt32(),
                                                        message_.WParam.ToInt32(), 
                                                        message_.LParam.ToInt32());
                    break;

                case (int)NativeMethods.NativeMessage.BBC_CONNECTED:
                    this.LogMessage("Received handle from BRAVEREL host driver", 6);

                    if (this.Connected((int)message_.WParam))
                    {
                        this.GetIfMode();

                        this.OnConnected(new BraverelConnectedEventArgs((int)message_.WParam));
                        this.Initialise();
                    }
                    break;

                // //---+----+----+
                // // We received an 'ID revertive' message (this includes slot messages including
                // // the ID number (i.e. "IDREVINFO: 23,Hello World".
                // //---+----+----+

                case IdRevInfoMessage:

                    string receivedMessage;

                    try
                    {
                        receivedMessage = Marshal.PtrToStringAnsi(message_.LParam);
                    }
                    catch (Exception e)
                    {
                        LogMessage("Exception retrieving IDREVINFO message: " + e.Message, 1, 1);
                        this._stats.Errors++;
                        break;
                    }

                    int deviceNo = message_.WParam.ToInt32();

                    string[] pieces = receivedMessage.Split(",".ToCharArray(), 2);

                    if (2 == pieces.Length)
                    {
                        uint slotNo = Convert.ToUInt32(pieces[0], System.Globalization.CultureInfo.InvariantCulture);
                        if ((uint)deviceNo == this.DevNum)
                        {
                            this._stats.MessagesRx++;
                           
                            try
                            {
                                this.StoreRevertive(slotNo, pieces[1]);
                            }
                            catch (ArgumentOutOfRangeException e)
                            {
                                LogMessage("Unable to store revertive locally: " + e.Message, 1, 1);
                                this._stats.Errors++;
                            }
                        }
                    }

                    LogMessage("IDREVINFO: '" + receivedMessage + "' wparam=" + message_.WParam, 6);

                    break;

                case (int)NativeMethods.NativeMessage.BBC_IDLASTSLOTMSG:
                    try
                    {
                        receivedMessage = Marshal.PtrToStringAnsi(message_.LParam);
                    }
                    catch (Exception e)
                    {
                        LogMessage("exception retrieving IDSLOTMSG message: " + e.Message, 1, 1);
                        this._stats.Errors++;
                        break;
                    }

                    uint slotNumber = (uint)message_.WParam.ToInt32();

                    if (slotNumber > 0 && slotNumber <= NativeMethods.MAX_SLOTS)
                    {
                        LogMessage("New msg for slot: " + slotNumber + " data: '" + receivedMessage + "'", 5, 4);
                        this._stats.MessagesRx++;

                        this.OnSlotMessage(new BraverelSlotMessageEventArgs(slotNumber,
                                                                        receivedMessage));
                    }
                    else
                    {
                        this.LogMessage("msg for out of range slot (" + slotNumber + ") being ignored", 1, 1);
                        this._stats.Errors++;
                    }
                    break;


                case (int)NativeMethods.NativeMessage.BBC_IDUSERSTR:

                    this._stats.MessagesRx++;

                    try
                    {
                        receivedMessage = Marshal.PtrToStringAnsi(message_.LParam);
                    }
                    catch (Exception e)
                    {
                        LogMessage("exception retrieving IDUSERSTR message: " + e.Message, 1, 1);
                        this._stats.Errors++;
                        break;
                    }

                    LogMessage("IDUSERSTR: " + receivedMessage, 6);

                    this.ProcessUserString(receivedMessage);

                    break;

                case (int)NativeMethods.NativeMessage.BBC_CLOSING:

                    this.LogMessage("BRAVEREL closing message received, disconnecting from BRAVEREL", 1, 1);
                    this._stats.MessagesRx++;

                    base.IfMode = HostDriverIFMode.None;
                    this.OnConnectStatusChange(new BraverelConnectStatusChangedEventArgs(HostDriverConnectState.Disconnected));
                    this.OnClosing(new BraverelClosingEventArgs());
                    break;
            }

            return new IntPtr(1);
        }

        #endregion

        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+
        // //
        // //  INTERNAL METHODS
        // //
        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+

        #region Initialise

        private void Initialise()
        {
            if (!this._initialised)
            {
                this._initialised = true;

                if (!this._originalModeSet)
                {
                    this._originalIfMode = this.IfMode;
                }

                try
                {
                    if (this.IfMode == HostDriverIFMode.RxOnly)
                    {
                        this.ChangeIfMode(HostDriverIFMode.TxRx);

                        if (!this._originalModeSet)
                        {
                            this._originalIfMode = this.IfMode;
                            this._originalModeSet = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Left uninitialised, so the next connect tries the switch again.
                    LogMessage("exception going TxRx on initialise: " + e.Message, 1, 1);
                    this._initialised = false;
                }
            }
        }

        #endregion

        #region OnSlotMessage

        private void OnSlotMessage(BraverelSlotMessageEventArgs e)
        {
            if (this._slotMessageReceived != null)
                this._slotMessageReceived(this, e);
        }


        #endregion

        protected override void OnConnectStatusChange(BraverelConnectStatusChangedEventArgs e)
        {
            base.OnConnectStatusChange(e);
        }

        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+
        // //
        // //  PUBLIC METHODS
        // //
        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+

        #region ToString

        public override string ToString()
        {
            string res = this.Name + " COMMS Fail: ";

            if (this._hostDriverConnected == null || this._hostDriverConnected == false)
            {
                res += "YES";
            }
            else
            {
                res += "NO";
            }


            res += " OkToGoTXRX: " + (this.OkToGoTXRX ? "YES" : "NO")
                 + " OkToGoRxOnly: " + (this.OkToGoRxOnly ? "YES" : "NO")
                 + " IFMode: " + this.IfMode
                 + " Initial IFMode: " + this._originalIfMode;

            return res;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            this.HostDriverConnected = false;

            if (this.IfMode != HostDriverIFMode.RxOnly)
            {

                base.OkToGoTXRX = false;
                base.OkToGoRxOnly = true;

                try
                {
                    this.ChangeIfMode(HostDriverIFMode.RxOnly);
                }
                catch { }
            }

            if (this.HostConnectState == HostDriverConnectState.Connected)
            {
                try
                {
                    this.Disconnect();
                }
                catch { }
            }

            try
            {
                base.Dispose();
            }
            catch { }
        }

        #endregion


        #region GetSlot

        public string GetSlot(uint slotNumber_)
        {
            if (slotNumber_ > 0 && slotNumber_ <= NativeMethods.MAX_SLOTS)
            {
                return this._slotContents[slotNumber_];
            }

            throw new ArgumentOutOfRangeException("slotNumber", "Slot '" + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
        }

        #endregion

        #region Poll

        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+
        // //
        // // Poll / 1
        // //
        // // Retrieves slot data from the BRAVEREL host.
        // //
        // // This method retrieves information stored in a BRAVEREL host driver 'slot'. The
        // // message is then cached locally (so that you can call GetSlot without going
        // // over the network again).
        // //
        // // This method will throw an exception if it fails to retrieve the revertive from
        // // the network.
        // //
        // //   Return: True if successful
        // //
        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+

        public bool Poll(uint slotNumber_)
        {
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                this._stats.Errors++;
                throw new BraverelNotConnectedException();
            }

            if (slotNumber_ > 0 && slotNumber_ <= NativeMethods.MAX_SLOTS)
            {
                this.LogMessage("Retrieving slot " + slotNumber_.ToString("0000", CultureInfo.InvariantCulture), 6);
                this._stats.MessagesTx++;

                IntPtr pStr = Marshal.AllocHGlobal(512);

                try
                {
                    NativeMethods.BRAVEREL32TxMessage(this.WindowHandle,
                                                        IdGetLastSlotMessage,
                                                        (int)slotNumber_,
                                                        pStr,
                                                        1,
                                                        512);

                    string resultStr = Marshal.PtrToStringAnsi(pStr);

                    this._stats.MessagesRx++;
                    this._slotContents[slotNumber_] = resultStr;

                    this.LogMessage("Contents of slot " + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + ": " + resultStr, 6);

                    return true;
                }
                catch (Exception e)
                {
                    this._stats.Errors++;
                    throw new BraverelCommunicationException("Exception (" + e.Message + ") retrieving slot from InfoDriver");
                }
                finally
                {
                    Marshal.FreeHGlobal(pStr);
                }
            }

            this._stats.Errors++;
            throw new ArgumentOutOfRangeException("slotNumber", "Slot '" + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
        }
        public bool Poll(uint startSlot_, uint endSlot_)
        {
            Stopwatch sw = new Stopwatch();

            sw.Start();

            this.LogMessage("Polling host for slots " + startSlot_ + " to " + endSlot_, 5);

            for (uint slot = startSlot_; slot <= endSlot_; slot++)
            {
                if (!this.Poll(slot))
                {
                    return false;
                }
            }

            sw.Stop();

            this.LogMessage("Polled host for slot " + startSlot_ + " to " + endSlot_ + " in " + sw.ElapsedMilliseconds + "ms", 5);

            return true;
        }

        #endregion

        #region SendRevertive

        public bool SendRevertive(uint slotNumber_, string message_)
        {
            return this.SendRevertive(slotNumber_, message_, true);
        }
        public bool SendRevertive(uint slotNumber_, string message_, bool updateNetwork_)
        {
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                this._stats.Errors++;
                throw new BraverelNotConnectedException();
            }

            if (slotNumber_ > 0 && slotNumber_ <= NativeMethods.MAX_SLOTS)
            {
                if (message_ == null)
                {
                    message_ = string.Empty;
                }

                if (message_.Length > 255)
                {
                    message_ = message_.Substring(0, 255);
                }

                string mess = "Storing '" + message_ + "' in '" + this.Name + "' slot " + slotNumber_.ToString("0000", CultureInfo.InvariantCulture);

                if (!updateNetwork_)
                {
                    mess += " (but not updating network!)";
                }

                this.LogMessage(mess, 5);
                this._stats.MessagesTx++;

                IntPtr pStr = Marshal.StringToHGlobalAnsi(message_);

                try
                {
                    if (updateNetwork_)
                    {
                        NativeMethods.BRAVEREL32TxMessage(this.WindowHandle,
                                                            IdRevertiveMessage,
                                                            (int)slotNumber_,
                                                            pStr,
                                                            1,
                                                            message_.Length + 1);
                    }
                    else
                    {
                        // Here, the new revertive will be local only, without actually causing
                        // any network activity..
                        //
                        // The driver then polls its own slot to trigger an update locally..
                        NativeMethods.BRAVEREL32TxMessage(this.WindowHandle,
                                                            IdLocalRevertiveMessage,
                                                            (int)slotNumber_,
                                                            pStr,
                                                            1,
                                                            message_.Length + 1);
                        this.Poll(slotNumber_);
                    }

                    return true;

                }
                catch (Exception e)
                {
                    this._stats.Errors++;
                    throw new BraverelCommunicationException("Exception (" + e.Message + ") sending revertive to InfoDriver");
                }
                finally
                {
                    Marshal.FreeHGlobal(pStr);
                }
            }

            this._stats.Errors++;
            throw new ArgumentOutOfRangeException("slotNumber", "Slot '" + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
        }
        public bool SendRevertiveIfChanged(uint slotNumber_, string message_)
        {
            if (message_.Equals(this._slotContents[slotNumber_]))
            {
                return true;
            }

            return this.SendRevertive(slotNumber_, message_, true);
        }
        public bool SendRevertiveIfChanged(uint slotNumber_, string message_, bool wait_)
        {
            return this.SendRevertiveIfChanged(slotNumber_, message_, wait_ ? 1 : 0);
        }
        public bool SendRevertiveIfChanged(uint slotNumber_, string message_, int msWait_)
        {
            if (msWait_ > 0)
            {
                WinAPI.Sleep((uint)msWait_);
            }

            return this.SendRevertiveIfChanged(slotNumber_, message_);
        }

        #endregion

        #region SetRedundancyMaster (Generic BRAVEREL Driver)

        public int SetRedundancyMaster(int masterDevice_)
        {
            return -1;
        }

        #endregion

        #region StoreRevertive

        public void StoreRevertive(uint slotNumber, string message)
        {
            if (slotNumber > 0 && slotNumber <= NativeMethods.MAX_SLOTS)
            {
                this._slotContents[slotNumber] = message;
                this.LogMessage("Revertive '" + message + "' for slot " + slotNumber + " stored locally.", 6);
            }
            else
            {
                throw new ArgumentOutOfRangeException("slotNumber", "Slot '" + slotNumber.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
            }
        }

        #endregion


        #region ChangeIfMode

        public void ChangeIfMode(HostDriverIFMode newIfMode_)
        {
            base.ChangeIfMode(newIfMode_);

        }

        #endregion

        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+
        // //
        // //  PUBLIC PROPERTIES
        // //
        // //---+----+----+----+----+----+----+----+----+----+----+----+----+----+----+

        #region HostDriverConnected

        public bool HostDriverConnected
        {
            get
            {
                if (this._hostDriverConnected == null)
                {
                    return false;
                }

                return this._hostDriverConnected == true;
            }
            set
            {
                if (this._hostDriverConnected == null || this._hostDriverConnected != value)
                {
                    this._hostDriverConnected = value;

                    if (this._hostDriverConnected == true)
                    {
                        base.OkToGoTXRX = true;
                        base.OkToGoRxOnly = false;
                        this._resiliencyRole= BRAVERELInfoDriverResiliencyRole.Active;
                    }
                    else
                    {
                        base.OkToGoRxOnly = true;
                        base.OkToGoTXRX = false;
                        if (this._originalIfMode == HostDriverIFMode.TxRx)
                        {
                            try
                            {
                                this.ChangeIfMode(HostDriverIFMode.RxOnly);
                            }
                            catch (BraverelNotConnectedException) { }
                        }
                        this._resiliencyRole = BRAVERELInfoDriverResiliencyRole.Passive;
                    }
                }
            }
        }

        #endregion

        #region DevNum (Generic host driver)

        public uint DevNum
        {
            get
            {
                return base.DevNum;
            }
        }

        #endregion

        #region HostConnectState (Generic host driver)

        public HostDriverConnectState HostConnectState
        {
            get
            {
                return base.HostConnectState;
            }
        }

        #endregion

        #region IfMode (Generic host driver)

        public HostDriverIFMode IfMode
        {
            get
            {
                return base.IfMode;
            }
        }

        #endregion

        #region LocalHandle (Generic host driver)

        public int LocalHandle
        {
            get
            {
                return this._localHandle;
            }
        }

        #endregion

        #region Name (Generic host driver)

        public string Name
        {
            get
            {
                return base.Name;
            }
        }

        #endregion

        #region OkToGoTXRX (Generic host driver)

        public bool OkToGoTXRX
        {
            get
            {
                return base.OkToGoTXRX;
            }
        }

        #endregion

        #region OkToGoRxOnly (Generic host driver)

        public bool OkToGoRxOnly
        {
            get
            {
                return base.OkToGoRxOnly;
            }
        }

        #endregion

        #region ResiliencyRole

        public BRAVERELInfoDriverResiliencyRole ResiliencyRole
        {
            get { return this._resiliencyRole; }
        }

        #endregion

        #region Statistics (Generic host driver)

        public BRAVERELDeviceStats Statistics
        {
            get
            {
                return base.Statistics;
            }
        }

        #endregion

        #region WindowHandle (Generic host driver)

        public int WindowHandle
        {
            get
            {
                return base.WindowHandle;
            }
        }

        #endregion

    }


#endif // DG_COMDRIVER
}
