/*
 * Exposes a router's destination-to-source table to a host driver over Windows messages. The
 * constructor starts a dedicated thread that creates a receive window and runs its message pump.
 * It then blocks until that thread reports either the window handle or a failure. Every message
 * reaching the window goes through ReceiveMessage, which answers host mode queries, raises
 * CrosspointRequest for crosspoint requests and stores incoming revertives in the table. Polls and
 * revertives go out by SendMessage to WindowHandle. The table is allocated only on the first
 * transition to Connected, so the table accessors depend on a connection having happened first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace GarlaTix.BRAVEREL
{
    /// <summary>
    /// This class provides a device to communicate with generic router drivers (GRDs)
    /// Instantiate it, then call Connect, and it should go to BraverelIfModeTxRx.
    /// </summary>
    public sealed class BRAVERELGenericRouterDriver : BRAVERELDevice
    {
        /// <summary>
        /// Message numbers used on the receive window and with SendMessage: GRDDOREVFOR and GRDPOLL
        /// are sent by this class, while GRDHANDLE, GRDSERVCROSS, GRDUSERSTR, GRDDESTINFO,
        /// GRDREVINFO and all the BBC_ values are handled in ReceiveMessage.
        /// </summary>
        private const Int32 BBC_COPYDATA = 2074;
        private const Int32 BBC_CLOSINGSYSTEM = 2175;
        private const Int32 BBC_REQDEVGORXONLY = 2179;
        private const Int32 BBC_REQDEVGOTXRX = 2180;
        private const Int32 BBC_INQDEVGOTXRX = 2181;
        private const Int32 BBC_DEVICEIDINUSE = 2190;
        private const Int32 GRDDOREVFOR = 2736;
        private const Int32 GRDPOLL = 2737;
        private const Int32 GRDSERVCROSS = 2738;
        private const Int32 GRDHANDLE = 2739;
        private const Int32 GRDUSERSTR = 2740;
        private const Int32 GRDDESTINFO = 2741;
        private const Int32 GRDREVINFO = 2742;

        private const Int32 LOWEST_INVALID_DEST = 0;
        private readonly bool _allowNegativeSources;
        /// <summary>
        /// SendRevertive and UpdateDestInfo accept sources strictly above this value. That gives 0
        /// and up by default, or -1 and up when negative sources are allowed.
        /// </summary>
        private Int32 _lowestInvalidSource = -1;
        /// <summary>
        /// Holds the last known source for each destination. It is sized _size + 1 so destination
        /// numbers index it directly from 1, and the checked setters never write slot 0. It stays
        /// null until OnConnectStatusChanging builds it.
        /// </summary>
        private Int32[] _destInfo;
        /// <summary>
        /// The requested destination count; it must be above zero here and is later reduced to the
        /// host's _maxDestinations if it is larger.
        /// </summary>
        private UInt32 _size;
        public event EventHandler<BraverelCrosspointRequestEventArgs> CrosspointRequest;

        /// <summary>
        /// Throws for a zero size before any thread is started. The constructor does not return
        /// until the listener thread has signalled _semaphore, which that thread does whether or
        /// not the window was created, so afterwards _localHandle is either the new window's handle
        /// or zero.
        /// </summary>
        internal BRAVERELGenericRouterDriver(String name_, UInt32 number_, UInt32 size_, bool allowNegativeSources_ = false)
        {
            _allowNegativeSources = allowNegativeSources_;

            // Allowing negative sources lowers the bound by one, so -1 passes the source range
            // checks.
            if (_allowNegativeSources)
            {
                _lowestInvalidSource = -2;
            }
            
            Name = name_;
            DevNum = number_;
            DriverType = HostDriverType.Grd;

            if (size_ > 0)
            {
                _size = size_;
            }
            else
            {
                throw new ArgumentOutOfRangeException("size", "GRD size is out of range");
            }

            LogMessage("Created new BRAVEREL GRD '" + Name + "', #" + DevNum.ToString("000", CultureInfo.InvariantCulture) +
                       " with " + size_ + " destinations.", 5, 2);

            _windowThread = new Thread(ListenerThread);
            lock (_windowThread)
            {
                _windowThread.Name = "BRAVEREL message listener window for " + Name;
                _windowThread.Start();
            }

            // Blocks here until ListenerThread has attempted to create the window and reached its
            // finally block.
            _semaphore.WaitOne();
        }

        /// <summary>
        /// The delegate is copied to a local before the null check so that unsubscribing on another
        /// thread between the check and the call cannot produce a null invocation. Handlers run on
        /// the listener thread, because ReceiveMessage is the caller.
        /// </summary>
        private void OnCrosspointRequest(BraverelCrosspointRequestEventArgs e)
        {
            var handler = CrosspointRequest;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Runs for the life of the window on its own thread. It creates the receive window that
        /// routes messages to ReceiveMessage and publishes its handle. It then pumps messages until
        /// the loop exits or the thread is aborted, and finally destroys the window and clears
        /// _localHandle.
        /// </summary>
        private void ListenerThread()
        {
            LogMessage("Started BRAVEREL message RX thread", 5);

            BRAVERELRxWindow receiveForm = null;
            try
            {
                receiveForm = new BRAVERELRxWindow(ReceiveMessage);
                _localHandle = (Int32) receiveForm.Handle; // sets our handle now the window is created OK.
            }
            catch (Win32Exception)
            {
                _localHandle = 0;
                LogMessage("FAILED to create BRAVEREL message RX window", 1, 1);
            }
            finally
            {
                // Signalling in finally releases the waiting constructor both on success and after
                // a Win32Exception.
                _semaphore.Set();
            }

            if (_localHandle != 0)
            {
                LogMessage(
                    "BRAVEREL message RX Window created with handle " +
                    _localHandle.ToString(CultureInfo.InvariantCulture) + ". Starting message pump", 5);

                try
                {
                    // With no form passed, Application.Run runs this thread's message loop, so the
                    // receive window keeps getting messages until the loop is exited.
                    System.Windows.Forms.Application.Run();
                    LogMessage("BRAVEREL message RX Window terminated cleanly", 5);
                }
                catch (ThreadAbortException)
                {
                    LogMessage("BRAVEREL message RX Window thread aborted un-cleanly", 1, 1);
                }
                finally
                {
                    if (receiveForm != null) receiveForm.DestroyHandle();
                    receiveForm = null;
                    _localHandle = 0;
                }

                LogMessage("BRAVEREL message RX Window & thread gone for good", 5);
            }
            else
            {
                LogMessage("FAILED to create BRAVEREL message RX window, null handle returned", 1, 1);
            }
        }

        /// <summary>
        /// Handles one window message and returns the reply given to the sender. The reply is 0
        /// only when the host asks about TxRx or RxOnly and the matching OkTo flag is false;
        /// otherwise it is 1, including for unlisted message numbers. Every case except
        /// BBC_COPYDATA and GRDHANDLE counts in _stats.MessagesRx.
        /// </summary>
        private IntPtr ReceiveMessage(Message message_)
        {
            switch (message_.Msg)
            {
                case BBC_COPYDATA:
                    CopyDataCount++;
                    LogMessage(CopyDataCount + " BBC_COPYDATA called (WParam: " + message_.WParam + " LParam: " +
                               message_.LParam + ")", 6);
                    // The message is passed on unchanged to the native receive routine, with the
                    // window, wParam and lParam as 32-bit values.
                    NativeMethods.BRAVEREL32RxMessage(message_.HWnd.ToInt32(), message_.WParam.ToInt32(),
                                                  message_.LParam.ToInt32());
                    break;

                case GRDHANDLE:
                    LogMessage("Received handle from BRAVEREL host driver", 6);

                    // The host's handle arrives in wParam; the interface mode is queried and
                    // Connected is raised only if Connected accepts that handle.
                    if (Connected((Int32) message_.WParam))
                    {
                        GetIfMode();
                        OnConnected(new BraverelConnectedEventArgs((Int32) message_.WParam));
                    }
                    break;

                case GRDSERVCROSS:
                    // lParam carries the signed source and wParam the destination. The table is
                    // left unchanged here; the request only reaches CrosspointRequest subscribers.
                    var source = (Int32) message_.LParam;
                    var dest = (UInt32) (Int32) message_.WParam;

                    LogMessage("CrossPoint Request: " + source.ToString("0000", CultureInfo.InvariantCulture) + " -> " +
                               dest.ToString("0000", CultureInfo.InvariantCulture), 6, 4);

                    _stats.MessagesRx++;
                    OnCrosspointRequest(new BraverelCrosspointRequestEventArgs(source, dest));
                    break;

                    // GRD Specific cases

                case GRDUSERSTR:
                    _stats.MessagesRx++;

                    String userString;
                    try
                    {
                        // lParam is read as a pointer to a null-terminated ANSI string. If reading
                        // it throws, the message is logged and dropped without reaching
                        // ProcessUserString.
                        userString = Marshal.PtrToStringAnsi(message_.LParam);
                    }
                    catch (Exception exc)
                    {
                        LogMessage("exception retrieving GRDUSERSTR message: " + exc.Message, 1, 1);
                        break;
                    }

                    LogMessage("GRDUSERSTR: " + userString, 6);

                    ProcessUserString(userString);
                    break;

                case GRDDESTINFO:
                    LogMessage("GRDDESTINFO (ignored): " + message_.LParam + " -> " + message_.WParam, 6);
                    _stats.MessagesRx++;
                    break;

                case GRDREVINFO:
                    _stats.MessagesRx++;
                    // lParam packs the source in the high 16 bits and the destination in the low
                    // 16, both sign-extended. For 0x00050003, hi is 5 and lo is 3, so destination
                    // 3 is set to source 5. A low half of 0xFFFF gives lo = -1, which casts to
                    // 4294967295 and fails the destination check.
                    var hi = (Int32) message_.LParam >> 16;
                    var lo = ((Int32) message_.LParam << 16) >> 16;
                    LogMessage(
                        "GRDREVINFO from " + message_.WParam + ": " + hi.ToString(CultureInfo.InvariantCulture) + " -> " +
                        lo.ToString(CultureInfo.InvariantCulture), 6);

                    // UpdateDestInfo has already counted an out-of-range revertive in
                    // _stats.Errors before throwing, so the message is simply dropped here.
                    try
                    {
                        UpdateDestInfo((UInt32) lo, hi);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                    break;

                case BBC_CLOSINGSYSTEM:
                    LogMessage("BRAVEREL closing message received, disconnecting from BRAVEREL", 1, 1);
                    _stats.MessagesRx++;
                    // The connection state and interface mode are reset locally before subscribers
                    // are told about the closing.
                    HostConnectState = HostDriverConnectState.Disconnected;
                    IfMode = HostDriverIFMode.None;
                    OnClosing(new BraverelClosingEventArgs());
                    break;

                case BBC_INQDEVGOTXRX:
                    LogMessage("BBC_INQDEVGOTXRX message received (can we go TxRx?)", 6);
                    _stats.MessagesRx++;
                    // The host asks before switching this device to TxRx, and the returned value
                    // is the answer: 1 agrees, 0 refuses.
                    if (OkToGoTXRX)
                    {
                        LogMessage(Name + " asking if we are happy to go TxRx (and yes, we are)", 6);
                        return new IntPtr(1);
                    }
                    else
                    {
                        LogMessage(Name + " asking if we are happy to go TxRx (and no, we're not)", 6);
                        return new IntPtr(0);
                    }

                case BBC_REQDEVGORXONLY:
                    LogMessage("BBC_REQDEVGORXONLY message received (can we go RxOnly)", 6);
                    _stats.MessagesRx++;
                    if (OkToGoRxOnly)
                    {
                        LogMessage(Name + " asking to go RX-Only (allowing)", 6);
                        return new IntPtr(1);
                    }
                    else
                    {
                        LogMessage(Name + " asking to go RX-Only (not allowing)", 6);
                        return new IntPtr(0);
                    }

                case BBC_REQDEVGOTXRX:
                    LogMessage("BBC_REQDEVGOTXRX message received (telling us to go TxRx)", 6);
                    _stats.MessagesRx++;
                    try
                    {
                        // A mode change rejected by the base class is dropped, and the reply to
                        // the host is still 1.
                        ChangeIfMode(HostDriverIFMode.TxRx);
                    }
                    catch (BraverelIfModeException)
                    {
                        // Hum. Ignore it.
                    }
                    break;

                case BBC_DEVICEIDINUSE:
                    LogMessage("BBC_DEVICEIDINUSE message received (telling us to go RxOnly)", 6);
                    _stats.MessagesRx++;
                    try
                    {
                        // When the device ID is already in use, the device falls back to RxOnly
                        // through the same path as the TxRx order.
                        ChangeIfMode(HostDriverIFMode.RxOnly);
                    }
                    catch (BraverelIfModeException)
                    {
                        // Hum. Ignore it.
                    }
                    break;
            }
            return new IntPtr(1);
        }

        protected override void Dispose(bool disposing_)
        {
            base.Dispose(disposing_);
        }

        public override void ChangeIfMode(HostDriverIFMode newIfMode_)
        {
            // Just call the base class
            base.ChangeIfMode(newIfMode_);
        }

        protected override void OnConnectStatusChanging(BraverelConnectStatusChangedEventArgs e)
        {
            // The table is built only once, on the first transition to Connected, after the host's
            // _maxDestinations is known and before HostConnectStatusChanged goes out.
            if ((_destInfo == null) && (e.ConnectStatus == HostDriverConnectState.Connected))
            {
                // Create our buffer for GRD data

                if (_size > _maxDestinations)
                {
                    // The clamp runs before allocation. For example, a requested size of 500 with
                    // _maxDestinations of 256 gives a 257-slot table and a DestCount of 256.
                    _size = (UInt32) _maxDestinations;
                }

                if ((_size > 0) && (_size <= _maxDestinations))
                {
                    _destInfo = new Int32[_size + 1];
                }
                else
                {
                    throw new ArgumentOutOfRangeException("size", "GRD size is out of range");
                }
            }
        }

        /// <summary>
        /// Stores source_ as the current source of destination_. The source must be above
        /// _lowestInvalidSource and below both the table length and _maxDestinations, and the
        /// destination must be from 1 to DestCount. Each failed check counts an error and throws,
        /// so the method either returns true or throws. With a 10-destination table, (3, 5) is
        /// stored, while (11, 5), or (3, -1) without negative sources, throws.
        /// </summary>
        public Boolean UpdateDestInfo(UInt32 destination_, Int32 source_)
        {
            if ((source_ > _lowestInvalidSource) && (source_ < _destInfo.Length))
            {
                if ((destination_ > 0) && (destination_ < _destInfo.Length))
                {
                    if ((source_ > _lowestInvalidSource) && (source_ < _maxDestinations))
                    {
                        _destInfo[destination_] = source_;
                        LogMessage(
                            "stored new routing: " + source_.ToString("0000", CultureInfo.InvariantCulture) + " -> " +
                            destination_.ToString("0000", CultureInfo.InvariantCulture), 5, 2);
                        return true;
                    }
                    else
                    {
                        _stats.Errors++;
                        throw new ArgumentOutOfRangeException("source", "Source " + source_ + " is out of range");
                    }
                }
                else
                {
                    _stats.Errors++;
                    throw new ArgumentOutOfRangeException("destination", "Destination " + destination_ + " is out of range");
                }
            }
            else
            {
                _stats.Errors++;
                throw new ArgumentOutOfRangeException("source", "Source " + source_ + " is out of range");
            }
        }

        /// <summary>
        /// Returns the stored source for a destination from 1 to DestCount without asking the host.
        /// A destination never polled or reported reads as 0, the array default.
        /// </summary>
        public Int32 GetSource(UInt32 destinationNumber_)
        {
            if ((destinationNumber_ > 0) && (destinationNumber_ < _destInfo.Length))
            {
                return (_destInfo[destinationNumber_]);
            }
            else
            {
                _stats.Errors++;
                throw new ArgumentOutOfRangeException("destNum", "destination " + destinationNumber_ + " is out of range");
            }
        }

        /// <summary>
        /// Scans destinations 1 to DestCount and returns, in ascending order, every destination
        /// whose stored source equals sourceNumber_. A source with no matches gives an empty list,
        /// and because unset entries hold 0, asking for source 0 also returns destinations that
        /// were never set.
        /// </summary>
        public List<UInt32> GetDestList(Int32 sourceNumber_)
        {
            var destList = new List<UInt32>();

            for (UInt32 i = 1; i < (UInt32) _destInfo.Length; i++)
            {
                if (_destInfo[i] == sourceNumber_)
                {
                    destList.Add(i);
                }
            }

            return destList;
        }

        /// <summary>
        /// Asks the host for one destination's current source with a synchronous SendMessage, whose
        /// return value is written into the table. It either returns true or throws: when not
        /// connected, when the destination is outside 1 to DestCount, or when the send fails. A
        /// send failure is rethrown as BraverelCommunicationException carrying only the original
        /// message.
        /// </summary>
        public Boolean Poll(UInt32 destinationNumber_)
        {
            if (HostConnectState != HostDriverConnectState.Connected)
            {
                _stats.Errors++;
                throw new BraverelNotConnectedException();
            }

            Int32 source;

            if ((destinationNumber_ > 0) && (destinationNumber_ < _destInfo.Length))
            {
                try
                {
                    source = NativeMethods.SendMessage(WindowHandle, GRDPOLL, (Int32) destinationNumber_,
                                                       0);

                    LogMessage(
                        "Polling host for destination " + destinationNumber_ + ". Source is: " + source, 6);

                    _stats.MessagesTx++;
                    _destInfo[destinationNumber_] = source;

                    return true;
                }
                catch (Exception exc)
                {
                    _stats.Errors++;
                    throw new BraverelCommunicationException("Exception (" + exc.Message + ") polling GRD");
                }
            }
            else
            {
                _stats.Errors++;
                throw new ArgumentOutOfRangeException("destination", "Destination " + destinationNumber_ + " is out of range");
            
            }
        }

        /// <summary>
        /// Polls each destination from startDestination_ to endDestination_ inclusive, in order,
        /// and logs the elapsed time. The single-destination Poll returns true or throws, so the
        /// first bad destination ends the loop by exception after earlier ones are updated. A start
        /// above the end polls nothing and returns true.
        /// </summary>
        public Boolean Poll(UInt32 startDestination_, UInt32 endDestination_)
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            LogMessage("Polling host for dests " + startDestination_ + " to " + endDestination_, 5);

            for (UInt32 i = startDestination_; i <= endDestination_; i++)
            {
                if (!Poll(i))
                {
                    return false;
                }
            }

            sw.Stop();

            LogMessage(
                "Polled host for dests " + startDestination_ + " to " + endDestination_ + " in " +
                sw.ElapsedMilliseconds + "ms", 5);

            return true;
        }

        /// <summary>
        /// Refreshes the whole table, from destination 1 to DestCount.
        /// </summary>
        public Boolean Poll()
        {
            return Poll(1, DestCount);
        }

        /// <summary>
        /// Sends a revertive to the host as GRDDOREVFOR, with the destination as wParam and the
        /// source as lParam. The source is checked against _lowestInvalidSource and the table
        /// length, and the destination against 1 to DestCount. The table itself is not written
        /// here.
        /// </summary>
        public void SendRevertive(Int32 sourceNumber_, UInt32 destinationNumber_)
        {
            if (HostConnectState != HostDriverConnectState.Connected)
            {
                _stats.Errors++;
                throw new BraverelNotConnectedException();
            }

            if ((sourceNumber_ > _lowestInvalidSource) && (sourceNumber_ < _destInfo.Length))
            {
                if ((destinationNumber_ > 0) && (destinationNumber_ < _destInfo.Length))
                {
                    try
                    {
                        NativeMethods.SendMessage(WindowHandle, GRDDOREVFOR, (Int32) destinationNumber_,
                                                  sourceNumber_);
                        LogMessage(
                            "Sending GRD revertive: " + sourceNumber_ + " -> " + destinationNumber_, 5);
                        _stats.MessagesTx++;
                    }
                    catch (Exception exc)
                    {
                        _stats.Errors++;
                        throw new BraverelCommunicationException("Exception (" + exc.Message + ") sending revertive to GRD");
                    }
                }
                else
                {
                    _stats.Errors++;
                    throw new ArgumentOutOfRangeException("destination", "Destination " + destinationNumber_ + " is out of range");
                }
            }
            else
            {
                _stats.Errors++;
                throw new ArgumentOutOfRangeException("source", "Source " + sourceNumber_ + " is out of range");
            }
        }

        /// <summary>
        /// Sends only when the stored source differs from sourceNumber_; before the table exists it
        /// does nothing and throws nothing. Because SendRevertive does not write the table, the
        /// comparison is against the last value from UpdateDestInfo or Poll.
        /// </summary>
        public void SendRevertiveIfChanged(Int32 sourceNumber_, UInt32 destinationNumber_)
        {
            if (_destInfo != null)
            {
                if ((destinationNumber_ > 0) && (destinationNumber_ < _destInfo.Length))
                {
                    if (_destInfo[destinationNumber_] != sourceNumber_)
                    {
                        SendRevertive(sourceNumber_, destinationNumber_);
                    }
                }
                else
                {
                    _stats.Errors++;
                    throw new ArgumentOutOfRangeException("destination", "Destination " + destinationNumber_ + " is out of range");
                }
            }
        }

        /// <summary>
        /// The number of usable destinations, one less than the table length because slot 0 is
        /// skipped; it needs the table to exist.
        /// </summary>
        public UInt32 DestCount
        {
            get { return (UInt32) _destInfo.Length - 1; }
        }
    }
}
