/*
 * Connects to a host driver through a hidden native window that runs on its own thread, and keeps
 * a local copy of slot contents. The constructor starts the listener thread and blocks until that
 * thread has tried to create the window. Window messages then reach ReceiveMessage on the listener
 * thread. ReceiveMessage answers mode queries, changes interface mode, stores incoming revertives,
 * raises SlotMessageReceived and handles host closing. SendRevertive and Poll go the other way:
 * they copy strings into unmanaged memory and call BRAVEREL32TxMessage. _slotContents is shared by
 * both paths: the listener thread writes it through StoreRevertive, and caller threads write it
 * through Poll.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Braverel.SysUtils;

namespace GarlaTix.BRAVEREL
{
	/// <summary>
	/// This class is the device driver used for connecting to an infodriver.
	/// </summary>
	public sealed class BRAVERELInfoDriver : BRAVERELDevice
	{
		/// <summary>
		/// Indexed directly by slot number, so slots run from 1 to MAX_SLOTS and index 0 is never
		/// used. An entry stays null until Poll or StoreRevertive fills it.
		/// </summary>
		private string[] _slotContents = new string[NativeMethods.MAX_SLOTS + 1];

		/// <summary>
		/// When this constructor returns, the window creation attempt has finished, whether it
		/// worked or not, because the listener thread signals _semaphore in a finally block. If
		/// creation failed, _localHandle is 0 and no messages will arrive.
		/// </summary>
		internal BRAVERELInfoDriver(string name_, uint number_)
		{
            Name = name_;
            DevNum = number_;
			DriverType = HostDriverType.Id;

			LogMessage("Created new BRAVEREL InfoDrver '" + Name + "', #" + DevNum.ToString("000", CultureInfo.InvariantCulture) + ".",
				5, 2);
            // Create the thread that processes messages.
            _windowThread = new Thread(ListenerThread);
            lock (_windowThread)
            {
                _windowThread.Name = "BRAVEREL message listener window for " + Name;
                _windowThread.Start();
            }
			

			// Wait for the thread to initialise before returning.
			_semaphore.WaitOne();
		}

        /// <summary>
        /// This runs on the listener thread from ReceiveMessage, so SlotMessageReceived handlers
        /// run there too. UI handlers must marshal their work to their own thread.
        /// </summary>
        private void OnSlotMessage(BraverelSlotMessageEventArgs e)
		{
			// Copy the event so it doesn't vanish from underneath us.
			var handler = SlotMessageReceived;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// This function is run in its own thread. It sets up a new message queue
		/// and waits for messages back from the BRAVEREL system.
		/// </summary>
		private void ListenerThread()
		{
			LogMessage("Started BRAVEREL message RX thread.", 5);
			// Declared outside the try blocks so the final finally block can destroy the window.
			// If construction threw, it is still null.
			BRAVERELRxWindow  messageWindow = null;

			// The window must be created on this thread, because Win32 delivers its messages to
			// the creating thread's queue. That queue is the one Application.Run pumps below.
			try
			{
				// Create the message setup.
				messageWindow = new BRAVERELRxWindow(ReceiveMessage);
				// Store the handle so the main object can use it to communicate with the driver.
				_localHandle = (int)messageWindow.Handle;
			}
			catch (Win32Exception)
			{
				// Zero marks failure. The check after the finally block relies on this value.
				_localHandle = 0;
				LogMessage("FAILED to create BRAVEREL message RX window", 1,
					1);
			}
			finally
			{
				// Let the constructor know it can go back now that the window has been created.
				_semaphore.Set();
			}

			// If there is no handle, the thread exits without pumping messages, but only after the
			// constructor has been released.
			if (_localHandle == 0)
			{
				LogMessage("FAILED to create BRAVEREL message RX window, null handle returned", 1,
					1);
				return;
			}
			LogMessage("BRAVEREL message RX Window created with handle " + _localHandle.ToString(CultureInfo.InvariantCulture) + ".", 5);
			
			// Application.Run with no form keeps dispatching messages until Application.ExitThread
			// is called on this thread. BRAVERELRxWindow makes that call when it receives
			// WM_DESTROY.
			try
			{
				// Run what amounts to a private message pump.
				Application.Run();
				LogMessage("BRAVEREL message RX Window terminated cleanly",
					5);
			}
			catch (Exception e)
			{
				if (e is ThreadAbortException)
				{
					LogMessage("BRAVEREL message RX Window thread aborted un-cleanly",
						1,
						1);
				}
				else
				{
					// What is this then?!?
					LogMessage(e.Message,
						1,
						1);
				}
			}
			finally
			{
				// This block always runs after the pump ends, even on an exception. It destroys
				// the native window and sets _localHandle back to 0, so no handle is left pointing
				// at a dead window.
				if (messageWindow != null)
				{
					messageWindow.DestroyHandle();
				}
				messageWindow = null;
				_localHandle = 0;
			}
			LogMessage("BRAVEREL message RX Window & thread gone for good",
				5);
		}

		/// <summary>
		/// This is the delegate that handles new windows messages.
		/// </summary>
        private IntPtr ReceiveMessage(Message message_)
        {
            // The returned pointer becomes the reply to the message's sender. Messages that are
            // handled with break, and codes that are not listed, fall through to a reply of 1.
            switch (message_.Msg)
            {
                // Reply 1 means yes and 0 means no, as decided by OkToGoTXRX. Only the question is
                // answered here; the mode is not changed.
                case NativeMethods.BBC_INQDEVGOTXRX:
                    LogMessage("BBC_INQDEVGOTXRX message received (can we go TxRx?)", 6);
                    ++_stats.MessagesRx;
                    if (OkToGoTXRX)
                    {
                        LogMessage(Name + " asking if we are happy to go TxRx (and yes, we are)",
                            6);
                        return new IntPtr(1);
                    }
                    LogMessage(Name + " asking if we are happy to go TxRx (and no, we're not)",
                        6);
                    return new IntPtr(0);

                case NativeMethods.BBC_REQDEVGORXONLY:
                    LogMessage("BBC_REQDEVGORXONLY message received (can we go RxOnly)",
                        6);
                    ++_stats.MessagesRx;
                    if (OkToGoRxOnly)
                    {
                        LogMessage(Name + " asking to go RX-Only (allowing)",
                            6);
                        return new IntPtr(1);
                    }
                    LogMessage(Name + " asking to go RX-Only (not allowing)",
                        6);
                    return new IntPtr(0);

                // Once OkToGoTXRX allows the change, the reply is 1 even if ChangeIfMode throws
                // BraverelIfModeException, because that exception is swallowed.
                case NativeMethods.BBC_REQDEVGOTXRX:
                    LogMessage("BBC_REQDEVGOTXRX message received (telling us to go TxRx)",
                        6);
                    ++_stats.MessagesRx;
                    if (OkToGoTXRX)
                    {
                        try
                        {
                            ChangeIfMode(HostDriverIFMode.TxRx);
                        }
                        catch (BraverelIfModeException)
                        {
                            // Assume this is handled further up the chain.
                        }
                        return new IntPtr(1);
                    }
                    return new IntPtr(0);

                // The reply is always 0, whether or not the switch to RxOnly succeeded.
                case NativeMethods.BBC_DEVICEIDINUSE:
                    LogMessage("BBC_DEVICEIDINUSE message received (telling us to go RxOnly)",
                        6);
                    ++_stats.MessagesRx;
                    try
                    {
                        ChangeIfMode(HostDriverIFMode.RxOnly);
                    }
                    catch (BraverelIfModeException)
                    {
                        // Assume this is handled further up the chain.
                    }
                    return new IntPtr(0);

                // Counted in CopyDataCount rather than _stats.MessagesRx. The raw window handle,
                // WParam and LParam are passed unchanged to the native receive call.
                case NativeMethods.BBC_COPYDATA:
                    ++CopyDataCount;
                    LogMessage(CopyDataCount + " " + "BBC_COPYDATA called (WParam: " + message_.WParam +
                        " LParam: " + message_.LParam + ")", 6);
                    // This message may be used by some host drivers.
                    NativeMethods.BRAVEREL32RxMessage((int)message_.HWnd, message_.WParam.ToInt32(), message_.LParam.ToInt32());
                    break;

                // WParam carries the host handle. Only when Connected accepts it is the interface
                // mode read, and that happens before OnConnected is raised.
                case NativeMethods.BBC_IDHANDLE:
                    LogMessage("Received handle from BRAVEREL host driver", 6);
                    if (Connected((int)message_.WParam))
                    {
                        GetIfMode();
                        OnConnected(new BraverelConnectedEventArgs((int)message_.WParam));
                    }
                    break;

                // LParam points to an ANSI string of the form "slot,contents". A string with no
                // comma is only logged.
                case NativeMethods.BBC_IDREVINFO:
                    string receivedMessage;
                    uint revDeviceNumber;
                    try
                    {
                        receivedMessage = Marshal.PtrToStringAnsi(message_.LParam);
                    }
                    catch (Exception e)
                    {
                        LogMessage("Exception retrieving IDREVINFO message: " + e.Message,
                            1, 1);
                        ++_stats.Errors;
                        break;
                    }

                    // Going through int first means a negative WParam wraps to a large uint. For
                    // example, -1 becomes 4294967295, which then fails the DevNum comparison.
                    revDeviceNumber = (uint)(int)message_.WParam;
                    // The split is limited to two parts, so the contents may themselves contain
                    // commas. For example, "12,A,B" gives slot 12 with contents "A,B".
                    string[] contentsParts = receivedMessage.Split(",".ToCharArray(), 2);
                    if (contentsParts.Length == 2)
                    {
                        uint forSlot = Convert.ToUInt32(contentsParts[0], CultureInfo.InvariantCulture);
                        // Revertives addressed to another device number are ignored apart from the
                        // log line below.
                        if (revDeviceNumber == DevNum)
                        {
                            ++_stats.MessagesRx;
                            try
                            {
                                // A slot of 0 or one above MAX_SLOTS makes StoreRevertive throw.
                                // That exception is caught here and counted as an error.
                                StoreRevertive(forSlot, contentsParts[1]);
                            }
                            catch (ArgumentOutOfRangeException e)
                            {
                                LogMessage("Unable to store revertive locally: " + e.Message,
                                    1, 1);
                                ++_stats.Errors;
                            }
                        }
                    }
                    LogMessage("IDREVINFO: '" + receivedMessage + "' wparam=" + message_.WParam, 6);
                    break;

                // Slot messages are not written to _slotContents. They are only passed on through
                // SlotMessageReceived.
                case NativeMethods.BBC_IDSLOTMSG:
                    try
                    {
                        receivedMessage = Marshal.PtrToStringAnsi(message_.LParam);
                    }
                    catch (Exception e)
                    {
                        LogMessage("exception retrieving IDSLOTMSG message: " + e.Message,
                            1, 1);
                        ++_stats.Errors;
                        break;
                    }
                    var slotNumber = (uint)(int)message_.WParam;
                    // The same int-to-uint conversion applies here, so a negative WParam becomes
                    // huge and lands in the out-of-range branch.
                    if (slotNumber > 0 && slotNumber <= NativeMethods.MAX_SLOTS)
                    {
                        LogMessage("New msg for slot: " + slotNumber + " data: '" + receivedMessage + "'",
                            5, 4);
                        ++_stats.MessagesRx;

                        OnSlotMessage(new BraverelSlotMessageEventArgs(slotNumber, receivedMessage));
                    }
                    else
                    {
                        LogMessage("msg for out of range slot (" + slotNumber + ") being ignored", 
                            1, 1);
                        ++_stats.Errors;
                    }
                    break;

                // This message is counted as received before its string is read, so a failed read
                // counts both as received and as an error.
                case NativeMethods.BBC_IDUSERSTR:
                    ++_stats.MessagesRx;
                    try
                    {
                        receivedMessage = Marshal.PtrToStringAnsi(message_.LParam);
                    }
                    catch (Exception e)
                    {
                        LogMessage("exception retrieving IDUSERSTR message: " + e.Message,
                            1, 1);
                        ++_stats.Errors;
                        break;
                    }
                    LogMessage("IDUSERSTR: " + receivedMessage, 6);
                    // Handle the I/F mode messages.
                    ProcessUserString(receivedMessage);
                    break;
                // The mode is cleared first, then Disconnected is raised, then Closing. Handlers
                // of the status change therefore see IfMode as None.
                case NativeMethods.BBC_CSICLOSING:
                    LogMessage("BRAVEREL closing message received, disconnecting from BRAVEREL",
                        1, 1);
                    ++_stats.MessagesRx;
                    IfMode = HostDriverIFMode.None;
                    OnConnectStatusChange(new BraverelConnectStatusChangedEventArgs(HostDriverConnectState.Disconnected));
                    OnClosing(new BraverelClosingEventArgs());
                    break;
            }

            return new IntPtr(1);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Throws BraverelNotConnectedException unless connected, and ArgumentOutOfRangeException
        /// unless the slot is in 1..MAX_SLOTS. Both cases count an error first. The local cache is
        /// not written on the network path. With updateNetwork_ false, the follow-up Poll reads the
        /// host's value back into _slotContents.
        /// </summary>
        public bool SendRevertive(uint slotNumber_, string message_, bool updateNetwork_)
        {
            if (HostConnectState != HostDriverConnectState.Connected)
            {
                ++_stats.Errors;
                throw new BraverelNotConnectedException();
            }
            if (slotNumber_ > 0 && slotNumber_ <= NativeMethods.MAX_SLOTS)
            {
                if (message_ == null)
                {
                    message_ = string.Empty;
                }
                // Revertives are capped at 255 characters. A 300-character message keeps its first
                // 255 characters and is sent with a length of 256, which includes the terminating
                // NUL.
                if (message_.Length > 255)
                {
                    message_ = message_.Substring(0, 255);
                }
                string logMessage = "Storing '" + message_ + "' in '" + Name + "' slot " + slotNumber_.ToString("0000", CultureInfo.InvariantCulture);
                if (!updateNetwork_)
                {
                    logMessage += " (but not updating network!)";
                }
                LogMessage(logMessage, 5);

                ++_stats.MessagesTx;

                // This is an ANSI copy in unmanaged memory. The finally block frees it on every
                // path, including when the send throws.
                IntPtr messagePtr = Marshal.StringToHGlobalAnsi(message_);
                try
                {
                    if (updateNetwork_)
                    {
                        NativeMethods.BRAVEREL32TxMessage(WindowHandle,
                            NativeMethods.BBC_IDSETSLOT, (int)slotNumber_, messagePtr,
                            1, message_.Length + 1);
                    }
                    else
                    {
                        NativeMethods.BRAVEREL32TxMessage(WindowHandle,
                            NativeMethods.BBC_IDSETSLOTONLY, (int)slotNumber_, messagePtr,
                            1, message_.Length + 1);
                        // Poll can throw its own BraverelCommunicationException. The catch below
                        // wraps that exception again.
                        Poll(slotNumber_);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    ++_stats.Errors;
                    throw new BraverelCommunicationException("Exception (" + e.Message + ") sending revertive to InfoDriver");
                }
                finally
                {
                    Marshal.FreeHGlobal(messagePtr);
                }
            }
            // This line is reached only when the slot is outside 1..MAX_SLOTS.
            ++_stats.Errors;
            throw new ArgumentOutOfRangeException("slotNumber",
                "Slot '" + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
        }

        /// <summary>
        /// Always updates the network as well.
        /// </summary>
        public bool SendRevertive(uint slotNumber_, string message_)
        {
            return SendRevertive(slotNumber_, message_, true);
        }

        /// <summary>
        /// Sends only when the new text differs from the cached value. A slot that has never been
        /// filled holds null, so the first call always sends. The cache is not updated here, so
        /// repeated identical calls keep sending until Poll or an incoming revertive refreshes it.
        /// </summary>
        public bool SendRevertiveIfChanged(uint slotNumber_, string message_)
        {
            if (!message_.Equals(_slotContents[slotNumber_]))
            {
                return SendRevertive(slotNumber_, message_, true);
            }
            return true;
        }

        public bool SendRevertiveIfChanged(uint slotNumber_, string message_, bool wait_)
        {
            // true becomes a 1 ms pause and false becomes no pause.
            return SendRevertiveIfChanged(slotNumber_, message_, wait_ ? 1 : 0);
        }

        public bool SendRevertiveIfChanged(uint slotNumber_, string message_, int msWait_)
        {
            // A zero or negative wait skips the pause entirely.
            if (msWait_ > 0)
            {
                WinAPI.Sleep((uint)msWait_);
            }
            return SendRevertiveIfChanged(slotNumber_, message_);
        }

        /// <summary>
        /// This is a synchronous read. The host's reply is written into the buffer during the
        /// native call and then copied into _slotContents. The same connection and slot checks as
        /// SendRevertive apply.
        /// </summary>
        public bool Poll(uint slotNumber_)
        {
            if (HostConnectState != HostDriverConnectState.Connected)
            {
                ++_stats.Errors;
                throw new BraverelNotConnectedException();
            }
            if (slotNumber_ > 0 && slotNumber_ <= NativeMethods.MAX_SLOTS)
            {
                LogMessage("Retrieving slot " + slotNumber_.ToString("0000", CultureInfo.InvariantCulture),
                    6);

                ++_stats.MessagesTx;

                // 512 bytes leaves room for the 255-character cap that SendRevertive enforces,
                // plus its terminator.
                const int bufferSize = 512;
                IntPtr messagePtr = Marshal.AllocHGlobal(bufferSize); // Double the revertive length to be "safe".
                try
                {
                    NativeMethods.BRAVEREL32TxMessage(WindowHandle,
                        NativeMethods.BBC_IDGETSLOT, (int)slotNumber_, messagePtr,
                        1, bufferSize);
                    // Reads up to the first NUL in the buffer.
                    string messageContent = Marshal.PtrToStringAnsi(messagePtr);

                    ++_stats.MessagesRx;

                    _slotContents[slotNumber_] = messageContent;
                    LogMessage("Contents of slot " + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) +
                        ": " + messageContent, 6);
                    return true;
                }
                catch (Exception e)
                {
                    ++_stats.Errors;
                    throw new BraverelCommunicationException("Exception (" + e.Message + ") retrieving slot from InfoDriver");
                }
                finally
                {
                    Marshal.FreeHGlobal(messagePtr);
                }
            }
            ++_stats.Errors;
            throw new ArgumentOutOfRangeException("slotNumber",
                "Slot '" + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
        }

        /// <summary>
        /// The range is inclusive: 5 to 7 polls slots 5, 6 and 7. If start is greater than end,
        /// nothing is polled and true is returned. A single Poll either returns true or throws, so
        /// a failure ends the loop through an exception.
        /// </summary>
        public bool Poll(uint startSlot_, uint endSlot_)
        {
            var time = new Stopwatch();
            time.Start(); 
            LogMessage("Polling host for slots " + startSlot_ + " to " + endSlot_, 5); 
            for (uint slot = startSlot_; slot <= endSlot_; ++slot)
            {
                if (!Poll(slot))
                {
                    return false;
                }
            }
            time.Stop(); 
            LogMessage("Polled host for slot " + startSlot_ + " to " + endSlot_ + " in " + time.ElapsedMilliseconds + "ms", 5); 
            return true;
        }

        /// <summary>
        /// Returns only the cached value, which may be null. The host is not contacted.
        /// </summary>
        public string GetSlot(uint slotNumber_)
        {
            if (slotNumber_ > 0 && slotNumber_ <= NativeMethods.MAX_SLOTS)
            {
                return _slotContents[slotNumber_];
            }
            throw new ArgumentOutOfRangeException("slotNumber",
                "Slot '" + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
        }

        /// <summary>
        /// Writes only the local cache. Nothing is sent, and the connection state is not checked.
        /// </summary>
        public void StoreRevertive(uint slotNumber_, string message_)
        {
            if (slotNumber_ > 0 && slotNumber_ <= NativeMethods.MAX_SLOTS)
            {
                _slotContents[slotNumber_] = message_;
                LogMessage("Revertive '" + message_ + "' for slot " + slotNumber_ +
                    " stored locally.", 6);
                return;
            }
            throw new ArgumentOutOfRangeException("slotNumber",
                "Slot '" + slotNumber_.ToString("0000", CultureInfo.InvariantCulture) + "' is out of range");
        }

        public int SetRedundancyMaster(int masterDevice_)
        {
            return -1;
        }

        public override void ChangeIfMode(HostDriverIFMode newIfMode_)
        {
            base.ChangeIfMode(newIfMode_);
        }

        /// <summary>
        /// Raised on the listener thread for each in-range slot message.
        /// </summary>
        public event EventHandler<BraverelSlotMessageEventArgs> SlotMessageReceived;
	}

	/// <summary>
	/// A hidden native window. It passes WM_COPYDATA and every message at or above WM_USER to the
	/// supplied delegate and uses the delegate's return value as the reply. WM_DESTROY stops the
	/// message pump of the thread that owns the window.
	/// </summary>
	internal class BRAVERELRxWindow : NativeWindow
	{
        internal delegate IntPtr RxMessageDelegate(Message message_);

        protected const int WM_COPYDATA = 0x004A;
        protected const int WM_USER = 0x0400;
        protected const int WM_DESTROY = 0x0002;

        protected RxMessageDelegate _rxDelegate;

        /// <summary>
        /// CreateHandle creates the window on the calling thread and throws Win32Exception on
        /// failure. ListenerThread catches that exception.
        /// </summary>
        internal BRAVERELRxWindow(RxMessageDelegate receiveDelegate_)
        {
            if (receiveDelegate_ == null)
            {
                throw new ArgumentNullException("receiveDelegate",
                    "gBRAVERELRxWindow::gBRAVERELRxWindow supplied with null delegate.");
            }
            _rxDelegate = receiveDelegate_;

            var parameters = new CreateParams();

            parameters.Caption = ".Net/BRAVEREL client library Message Receive Window";
            parameters.ClassName = null;

            CreateHandle(parameters);
        }

        public override void DestroyHandle()
        {
            try
            {
                base.DestroyHandle();
            }
            catch (InvalidCastException)
            {
                // Mono's X11 driver casts every window to a control's window before destroying it.
                ReleaseHandle();
            }
        }

        protected override void WndProc(ref Message message_)
        {
            switch (message_.Msg)
            {
                // Calling ExitThread before the default processing makes Application.Run in
                // ListenerThread return once the window is gone.
                case WM_DESTROY:
                    Application.ExitThread();
                    base.WndProc(ref message_);
                    break;
                case WM_COPYDATA:
                    message_.Result = _rxDelegate(message_);
                    break;
                default:
                    // Every message at or above WM_USER goes to the delegate, including codes
                    // ReceiveMessage does not list; those get a reply of 1. Lower messages get
                    // default window processing.
                    if (message_.Msg >= WM_USER)
                    {
                        message_.Result = _rxDelegate(message_);
                    }
                    else
                    {
                        base.WndProc(ref message_);
                    }
                    break;
            }
        }
    }
}
