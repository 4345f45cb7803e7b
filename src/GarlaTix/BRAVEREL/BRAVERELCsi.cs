/*
 * Connects this program to a BRAVEREL host driver of type Csi. Outgoing requests go either as
 * short text commands or as native window messages, and incoming notifications arrive as window
 * messages that are decoded into events. The constructor starts a listener thread that creates a
 * receive window and runs a message loop. ReceiveMessage handles each message and raises a general
 * event, then a typed event when the text parses. Most public calls first check HostConnectState,
 * and the text commands also need RegisterAsClient to have run, because SendClientMessage refuses
 * to send otherwise. Outgoing requests and decoded incoming messages update the shared _stats
 * counters.
 */
namespace GarlaTix.BRAVEREL
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using GarlaTix.INIFile;

	/// <summary>
	/// Each constructed instance starts its own listener thread and receive window; its handle is
	/// the one passed to the host in every registration call below.
	/// </summary>
	public class BRAVERELCsi : BRAVERELDevice
	{
		/// <summary>
		/// Parses an info driver revertive such as IR 12 5 0 'hello'. Group 1 is the driver number
		/// (12) and group 2 the slot (5). The third number is matched but not captured, and group 3
		/// is the quoted text. Because of the anchors and the greedy (.*), the text runs up to the
		/// last quote before the end of the line.
		/// </summary>
		private Regex _matchIDrev = new Regex("^IR ([0-9]{1,3}) ([0-9]{1,4}) [0-9]{1,4} '(.*)'$");
		/// <summary>
		/// Parses a router revertive such as RR 3 17 4 'CAM 4' into driver 3, destination 17,
		/// source 4 and source name CAM 4. The source pattern is digits only, so a leading minus
		/// sign makes the whole match fail.
		/// </summary>
		private Regex _matchRTRrev = new Regex("^RR ([0-9]{1,3}) ([0-9]{1,5}) ([0-9]{1,5}) '(.*)'$");
		/// <summary>
		/// Parses a GPI revertive such as GR 7 100 0 '1' into driver 7, index 100 and a third
		/// number in group 3, which ReceiveMessage does not read. The state in group 4 must be
		/// exactly 0 or 1 inside quotes.
		/// </summary>
		private Regex _matchGPIrev = new Regex("^GR ([0-9]{1,3}) ([0-9]{1,4}) ([0-9]{1,4}) '([01])'$");
		/// <summary>
		/// Parses the BBC_GETDEVPROPERTIES reply, for example 12 1 2 512 64 0,1. The fields are the
		/// device id, a version digit 0 to 2, a type digit 0 to 3 and two database sizes. An
		/// optional run of digits, commas and pipe characters then names the defined databases. The
		/// space before that run is required even when the run is absent.
		/// </summary>
		private Regex _matchDevStatus = new Regex("^([0-9]{1,3}) ([012]) ([0123]) ([0-9]{1,5}) ([0-9]{1,5}) ([0-9|,]{1,})?$");
		/// <summary>
		/// Upper limit for the index accepted by RouterModify. It starts at 4096, and
		/// CheckRouterModifyMaximumIndex raises it to 65536 when the system INI file enables the
		/// memory-only database setting.
		/// </summary>
		private int _routerModifyMaxIndex = 4096;
		/// <summary>
		/// ReceiveMessage drops a router revertive whose source is at or below this value before
		/// the typed router event is raised.
		/// </summary>
		private const int LOWEST_INVALID_SRC = -2;
		/// <summary>
		/// Driver ids registered through RegisterForDriverID. It stays null until the first
		/// registration attempt, and is used to refuse duplicate registrations and to refuse
		/// unregistering ids that are not in the list.
		/// </summary>
		private List<uint> _registeredDrivers = null;
		/// <summary>
		/// ReceiveMessage drops a router revertive whose destination is at or below this value.
		/// Nothing in this class assigns it, so it holds 0 and only destination 0 is filtered.
		/// </summary>
		private int LOWEST_INVALID_DEST;

		#region EventHandlers

		/// <summary>
		/// Received an Tx or Rx Message Status change
		/// </summary>
		public event EventHandler<BraverelClientTxRxNetMsgEventArgs> ClientTxRxMessageReceived;

		/// <summary>
		/// Received a Packet Serial Error (perhaps the message was too long?)
		/// </summary>
		public event EventHandler<BraverelClientPktSerErrEventArgs> ClientPacketSerialErrorDetected;

		/// <summary>
		/// A database entry has changed
		/// </summary>
		public event EventHandler<BraverelClientDatabaseChangeEventArgs> ClientDatabaseChanged;

		/// <summary>
		/// Received a client message from BRAVEREL host driver
		/// </summary>
		public event EventHandler<BraverelClientRevertiveEventArgs> ClientRevertiveReceived;

		/// <summary>
		/// Received a message from an information driver
		/// </summary>
		public event EventHandler<BraverelInfoDriverClientRevertiveEventArgs> InfoDriverClientRevertiveReceived;

		/// <summary>
		/// Received a message from a router driver
		/// </summary>
		public event EventHandler<BraverelRouterClientRevertiveEventArgs> RouterClientRevertiveReceived;

		/// <summary>
		/// Received a message from a GPI driver
		/// </summary>
		public event EventHandler<BraverelGpiClientRevertiveEventArgs> GpiClientRevertiveReceived;

		#endregion

		#region Constructors

		/// <summary>
		/// BRAVERELCsi Constructor.
		/// </summary>
		internal BRAVERELCsi(string name_)
			: base()
		{
			// The INI check runs first, so the RouterModify index limit is settled before the
			// instance can be used.
			this.CheckRouterModifyMaximumIndex();

			Name = name_;
			// Both registration flags start false. RegisterAsClient and RegisterForPacketErrors
			// must be called before revertives or packet error notices can be expected.
			DevNum = 0;
			DriverType = HostDriverType.Csi;
			IsRegisteredAsClient = false;
			IsRegisteredForPktErrs = false;

			LogMessage("Created new BRAVEREL CSI '" + Name + "'", 5, 2);

			// The receive window is created and pumped on this dedicated thread. That thread keeps
			// running its message loop after the constructor returns.
			_windowThread = new Thread(new ThreadStart(ListenerThread));
            bool gotLock = false;
            try
            {
                // Acquire the mutex
                Monitor.Enter(_windowThread, ref gotLock);
                _windowThread.Name = "BRAVEREL message listener window for " + Name;
                _windowThread.Start();
            }
            finally
            {
                // The lock is released only if Enter actually took it, which the gotLock flag
                // records even when Enter is interrupted.
                if (gotLock) Monitor.Exit(_windowThread);
            }
			// Blocks until ListenerThread sets _semaphore after trying to create the receive
			// window. By then _localHandle is settled, holding either the window handle or 0 on
			// failure. Without this wait, a registration call made right after construction could
			// send a handle that has not been set yet.
			this._semaphore.WaitOne();
		}

		#endregion

		#region Implementation of base class

		/// <summary>
		/// Inherited from the BRAVERELDevice class. Handles all the windows messages received with signal BRAVEREL it has a new message for this application
		/// </summary>
		/// <param name="message_">The Windows message</param>
		/// <returns></returns>
		protected IntPtr ReceiveMessage(System.Windows.Forms.Message message_)
		{
			// Messages strictly between WM_USER and 48000 are logged by their offset from WM_USER,
			// so WM_USER plus 25 logs as 25. Messages outside that band are still handled below;
			// they are just not logged here.
			if(message_.Msg > NativeMethods.WM_USER && message_.Msg < 48000)
			{
				LogMessage("windows message caught: " + (message_.Msg - NativeMethods.WM_USER), 6);
			}

			// Each case decodes WParam and LParam as that message defines them. A message with no
			// matching case skips straight to the final return of 1.
			switch (message_.Msg)
			{
				case NativeMethods.BBC_COPYDATA:
					CopyDataCount++;
					this.LogMessage(CopyDataCount.ToString() + " BBC_COPYDATA called (WParam: " + message_.WParam + " LParam: " + message_.LParam + ")", 6);
					// The copy-data payload goes back to the native library together with the raw
					// window handle and both parameters. This method does not decode it itself.
					NativeMethods.BRAVEREL32RxMessage((int)message_.HWnd, (int)message_.WParam, (int)message_.LParam);
					break;
				
				case NativeMethods.BBC_HWNDCSI:
					// A handle announcement is acted on only while not yet connected. Repeated
					// BBC_HWNDCSI messages after connecting are ignored and are not counted.
					if (this.HostConnectState != HostDriverConnectState.Connected)
					{
						this.LogMessage("Received handle from BRAVEREL host driver (WS:" + message_.LParam + ")", 6);
						this._stats.MessagesRx++;
						// Connected, in the base class, receives the host driver's window handle
						// from WParam. The workstation id is stored and the Connected event raised
						// only when it reports success.
						if (this.Connected((int)message_.WParam))
						{
							// workstation ID is passed in LPARAM
							this.WorkstationID = (uint)message_.LParam;
							this.OnConnected(new BraverelConnectedEventArgs((int)message_.WParam));
						}
					}
					break;

				case NativeMethods.BBC_CSICLOSING:
					this.LogMessage("Closing message received", 1, 1);
					this._stats.MessagesRx++;
					// The host is closing, so the connection state and the client registration
					// flag are both reset before Closing is raised, and a client must register
					// again after a new connection. IsRegisteredForPktErrs is left unchanged.
					this.HostConnectState = HostDriverConnectState.Disconnected;
					this.IsRegisteredAsClient = false;
					this.OnClosing(new BraverelClosingEventArgs());	
					break;

				case NativeMethods.BBC_DATABASECHANGE:
					BraverelClientDatabaseChangeEventArgs changeArgs = new BraverelClientDatabaseChangeEventArgs();
					changeArgs.DriverNumber = (uint)message_.WParam;
					// LParam packs the database number in its high 16 bits and the index in its
					// low 16 bits. Casting to uint before the shift keeps the shift logical:
					// 0x80000005 gives database 0x8000 and index 5 rather than a sign-extended
					// value. 0x00010023 gives database 1 and index 35.
					changeArgs.DatabaseNumber = ((uint)((int)message_.LParam)) >> 16;
					changeArgs.DatabaseIndex = (uint)(((int)message_.LParam) & 0x0000FFFF );
					this.LogMessage("DATABASECHANGE: Device=" + changeArgs.DriverNumber.ToString(CultureInfo.InvariantCulture) + " DB=" + changeArgs.DatabaseNumber.ToString(CultureInfo.InvariantCulture) + " Index=" + changeArgs.DatabaseIndex.ToString(CultureInfo.InvariantCulture), 5);
					this._stats.MessagesRx++;
					this.OnClientDatabaseChange(changeArgs);
 					break;

				case NativeMethods.BBC_NETTXRXSTATUS:
					BraverelClientTxRxNetMsgEventArgs txRxArgs = new BraverelClientTxRxNetMsgEventArgs();
					txRxArgs.DeviceNumber = (uint)message_.WParam;
					// The workstation comes from the high 16 bits of LParam and the status from
					// its lowest two bits, so the status is 0 to 3. Any of those values that
					// TxRxNetMsgStatus does not define is reported as Unknown.
					txRxArgs.Workstation = ((uint)((int)message_.LParam)) >> 16;
					int rxTxStatus = ((int)message_.LParam) & 0x0003;
					if (Enum.IsDefined(typeof(TxRxNetMsgStatus), rxTxStatus))
					{
						txRxArgs.DeviceStatus = (TxRxNetMsgStatus)rxTxStatus;
					}
					else
					{
						txRxArgs.DeviceStatus = TxRxNetMsgStatus.Unknown;
					}
					string statusString = "Dev=" + txRxArgs.DeviceNumber + " WS=" + txRxArgs.Workstation + " Status=" + txRxArgs.DeviceStatus.ToString();
					this.LogMessage("NETTXRXSTATUS: " + statusString, 6);
					this._stats.MessagesRx++;
					this.OnClientTxRxNetMsg(txRxArgs);
					break;

				case NativeMethods.BBC_PKTSERNUMERR:
					BraverelClientPktSerErrEventArgs pktErrArgs = new BraverelClientPktSerErrEventArgs();
					// The order differs from BBC_NETTXRXSTATUS: here WParam carries the
					// workstation and LParam the device number.
					pktErrArgs.Workstation = (uint)message_.WParam;
					pktErrArgs.DeviceNumber = (uint)message_.LParam;
					string packetErrString = "Dev=" + pktErrArgs.DeviceNumber + " WS=" + pktErrArgs.Workstation;
					this.LogMessage("PKTSERNUMERR: " + packetErrString, 6);
					this._stats.MessagesRx++;
					this.OnClientPktSerErrEventArgs(pktErrArgs);
					break;

				case NativeMethods.BBC_RXINFONETMSG:
					string message;

					// LParam points at a zero-terminated ANSI string. If reading it throws, the
					// message is logged and dropped without being counted and without raising any
					// event.
					try
					{
						message = Marshal.PtrToStringAnsi(message_.LParam);
					}
					catch (Exception ex)
					{
						this.LogMessage("Exception retrieving RXINFONETMSG message: " + ex.Message, 1, 1);
						break;
					}
					this.LogMessage("RXINFONETMSG: " + message, 6);
					this._stats.MessagesRx++;
					// The general revertive event fires for every readable message before the
					// typed parse. Subscribers to ClientRevertiveReceived therefore also see lines
					// that the pattern below rejects.
					this.OnClientRevertiveReceived(new BraverelClientRevertiveEventArgs(message));
					// Only lines matching _matchIDrev produce the typed info event. For example,
					// IR 12 5 0 'hello' gives DriverNumber 12, SlotNumber 5 and Message hello, and
					// the whole line is kept in RevertiveString.
					Match infoMatch = this._matchIDrev.Match(message);
					if (infoMatch.Success)
					{
						GroupCollection group = infoMatch.Groups;
						BraverelInfoDriverClientRevertiveEventArgs infoRev = new BraverelInfoDriverClientRevertiveEventArgs();
						infoRev.DriverNumber = Convert.ToUInt32(group[1].Value, CultureInfo.InvariantCulture);
						infoRev.SlotNumber = Convert.ToUInt32(group[2].Value, CultureInfo.InvariantCulture);
						infoRev.Message = group[3].ToString();
						infoRev.RevertiveString = message;
						this.OnInfoDriverClientRevertiveReceived(infoRev);
					}
					break;
                
				case NativeMethods.BBC_RXRTRNETMSG:
					// Reading and dropping work as in the info case. The message variable declared
					// there is reused here because all switch sections share one scope.
					try
					{
						message = Marshal.PtrToStringAnsi(message_.LParam);
					}
					catch (Exception ex)
					{
						this.LogMessage("Exception retrieving RXRTRNETMSG message: " + ex.Message, 1, 1);
						break;
					}
					this.LogMessage("RXRTRNETMSG: " + message, 6);
					this._stats.MessagesRx++;
					this.OnClientRevertiveReceived(new BraverelClientRevertiveEventArgs(message));
					// A match such as RR 3 17 4 'CAM 4' yields driver 3, destination 17 and source
					// 4. The source name and raw string are filled in only after both range
					// filters below pass.
					Match rtrMatch = this._matchRTRrev.Match(message);
					if (rtrMatch.Success)
					{
						GroupCollection group = rtrMatch.Groups;
						BraverelRouterClientRevertiveEventArgs rTrRev = new BraverelRouterClientRevertiveEventArgs();
						rTrRev.DriverNumber = Convert.ToUInt32(group[1].Value, CultureInfo.InvariantCulture);
						rTrRev.Destination = Convert.ToUInt32(group[2].Value, CultureInfo.InvariantCulture);
						rTrRev.Source = Convert.ToInt32(group[3].Value, CultureInfo.InvariantCulture);
						// A break here leaves the whole switch section. A filtered revertive has
						// therefore already produced the general event above, but produces no
						// router event.
						if (rTrRev.Destination <= LOWEST_INVALID_DEST)
						{
							break;   // We don't process invalid destination numbers
						}
						if (rTrRev.Source <= LOWEST_INVALID_SRC)
						{
							break;
						}
						rTrRev.SourceName = group[4].ToString();
						rTrRev.RevertiveString = message;
						this.OnRouterClientRevertiveReceived(rTrRev);
					}
					break;

				case NativeMethods.BBC_RXGPINETMSG:
					try
					{
						message = Marshal.PtrToStringAnsi(message_.LParam);
					}
					catch (Exception ex)
					{
						this.LogMessage("Exception retrieving RXGPINETMSG message: " + ex.Message, 1, 1);
						break;
					}
					this.LogMessage("RXGPINETMSG: " + message, 6);
					this._stats.MessagesRx++;
					this.OnClientRevertiveReceived(new BraverelClientRevertiveEventArgs(message));
					// A match such as GR 7 100 0 '1' yields driver 7, index 100 and Status true.
					// The pattern admits only '0' or '1', so any other state never reaches this
					// parse.
					Match gpiMatch = this._matchGPIrev.Match(message);
					if (gpiMatch.Success)
					{
						GroupCollection group = gpiMatch.Groups;
						BraverelGpiClientRevertiveEventArgs gpiRev = new BraverelGpiClientRevertiveEventArgs();
						gpiRev.DriverNumber = Convert.ToUInt32(group[1].Value, CultureInfo.InvariantCulture);
						gpiRev.Index = Convert.ToUInt32(group[2].Value, CultureInfo.InvariantCulture);
						if (Convert.ToInt32(group[4].Value, CultureInfo.InvariantCulture) == 1)
						{
							gpiRev.Status = true;
						}
						else
						{
							gpiRev.Status = false;
						}
						gpiRev.RevertiveString = message;
						this.OnGpiClientRevertiveReceived(gpiRev);
					}

					break;
			}
			// Whenever the switch completes, the window receives 1 as the message result, whatever
			// the message was.
			return(IntPtr)1;
		}

		/// <summary>
		/// Override the dispose function to release the resources of the base device
		/// </summary>
		protected override void Dispose(bool disposing_)
		{
			// Adds nothing to the base disposal. The receive window is torn down by the listener
			// thread when its message loop ends.
			base.Dispose(disposing_);
		}

		/// <summary>
		/// Listener for BRAVEREL messages
		/// </summary>
		private void ListenerThread()
		{
			this.LogMessage("Started BRAVEREL message RX thread", 5);
			BRAVERELRxWindow rx = null;
			try
			{
				try
				{
					// ReceiveMessage is handed to the window as its callback. The window's handle
					// becomes _localHandle, which every registration call later sends to the host.
					rx = new BRAVERELRxWindow(new BRAVERELRxWindow.RxMessageDelegate(this.ReceiveMessage));
                    this._localHandle = (int)rx.Handle;
				}
				catch (System.ComponentModel.Win32Exception)
				{
					// Zero marks that no window exists. The check below uses it to end the thread,
					// and the later registration calls would pass 0.
					this._localHandle = 0;
					this.LogMessage("FAILED to create BRAVEREL message RX window", 1, 1);
				}

			}
			finally
			{
				// Set in a finally so the waiting constructor is released even if creation throws
				// something other than Win32Exception. In that case the exception still ends this
				// thread.
				this._semaphore.Set();
			}
			// Without a window there is nothing to pump, so the thread ends and no messages from
			// the host can arrive.
			if (this._localHandle == 0)
			{
				this.LogMessage("FAILED to create BRAVEREL message RX window, null handle returned", 1, 1);
				return;
			}

            this.LogMessage("BRAVEREL message RX Window created with handle " + this._localHandle.ToString(CultureInfo.InvariantCulture) + ".", 5);
                
            // Now run the application.
            try
            {
                // Runs a message loop on this thread with no main form, so it continues until the
                // loop is told to exit. Messages for the receive window are dispatched from here,
                // which is why the events are raised on this thread.
                System.Windows.Forms.Application.Run();
                this.LogMessage("BRAVEREL message RX Window terminated cleanly", 5);
            }
            catch (ThreadAbortException)
            {
                this.LogMessage("BRAVEREL message RX Window thread aborted un-cleanly", 1, 1);
            }
            finally
            {
                // Whether the loop ends normally or by an abort, the window handle is destroyed
                // and _localHandle is cleared to 0.
                if (rx != null)
                {
                    rx.DestroyHandle();
                }
                rx = null;
                this._localHandle = 0;
            }
            this.LogMessage("BRAVEREL message RX Window & thread gone for good", 5);
        }

        /// <summary>
        /// Examine the ini file (if present) for the magic setting that determines
        /// which version of the routing message will be sent.
        /// </summary>
        private void CheckRouterModifyMaximumIndex()
        {
            // The path is ConfigPath plus `system/braverel_system.INI`. For example, `C:\cfg`
            // becomes `C:\cfg\system\braverel_system.INI`.
            global::BRAVEREL.BRAVERELFilePaths filePaths = global::BRAVEREL.BRAVERELUtilities.GetBRAVERELFilePaths();
            string iniFilePath = Path.Combine(filePaths.ConfigPath, "system", "braverel_system.INI");

            if (File.Exists(iniFilePath))
            {
                INIFileWrangler systemINI = new INIFileWrangler(iniFilePath, true);
                // The key is read as a boolean that defaults to false, so a missing section or key
                // leaves the limit at 4096. Only a true value raises it to 65536, and when the
                // file is absent nothing is read.
                if (systemINI.ReadBool("Database", "UseMemoryDatabaseOnly(no_V1_support)", false))
                {
                    this._routerModifyMaxIndex = 65536;
                }
                systemINI.Dispose();
            }
        }

        /// <summary>
        /// Send a BRAVEREL network message to the BRAVEREL host driver
        /// </summary>
        /// <param name="driverType_">Host driver type to send to</param>
        /// <param name="networkMessage_">Network message for this driver type.</param>
        /// <param name="writeNow_">Whether the host driver should transmit this message immediately</param>
        private void SendClientMessage(HostDriverType driverType_, string networkMessage_, bool writeNow_)
        {
            // Convenience overload that sends with driver number 0. VerbatimMessage uses it to
            // send as a Csi message.
            this.SendClientMessage(driverType_, 0, networkMessage_, writeNow_);
        }

        /// <summary>
        /// Send a BRAVEREL network message to the BRAVEREL host driver
        /// </summary>
        /// <param name="driverType_">Host driver type to send to</param>
        /// <param name="driverNumber_">Device number on the BRAVEREL network</param>
        /// <param name="networkMessage_">Network message for this driver type.</param>
        /// <param name="writeNow_">Whether the host driver should transmit this message immediately</param>
        private void SendClientMessage(HostDriverType driverType_, uint driverNumber_, string networkMessage_, bool writeNow_)
        {
            // Client registration is checked first and the connection second. Both checks come
            // before any unmanaged memory is allocated, so a refusal allocates nothing.
            if (!this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI not registered as a client");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            // writeOption becomes the wParam of the native call. Bit 0x8000 asks for transmission
            // now, and for Id, Grd and Gpid messages the low bits carry the driver number. Device
            // 12 with writeNow_ true gives 0x800C, which is 32780; with writeNow_ false it gives
            // 12.
            int writeOption = 0;
            if (writeNow_)
            {
                writeOption = 0x8000;
            }

            int message = 0;
            switch (driverType_)
            {
                case HostDriverType.Id:
                    message = NativeMethods.BBC_TXINFONETMSG;
                    writeOption |= (int)driverNumber_;
                    this.LogMessage("Sending '" + networkMessage_ + "' to CSI via TXINFONETMSG for device " + driverNumber_.ToString("000"), 6);
                    break;

                case HostDriverType.Grd:
                    message = NativeMethods.BBC_TXRTRNETMSG;
                    writeOption |= (int)driverNumber_;
                    this.LogMessage("Sending '" + networkMessage_ + "' to CSI via TXRTRNETMSG for device " + driverNumber_.ToString("000"), 6);
                    break;

                case HostDriverType.Gpid:
                    message = NativeMethods.BBC_TXGPINETMSG;
                    writeOption |= (int)driverNumber_;
                    this.LogMessage("Sending '" + networkMessage_ + "' to CSI via TXGPINETMSG for device " + driverNumber_.ToString("000"), 6);
                    break;

                // Csi and Rev messages carry no driver number in writeOption, so only the
                // write-now bit can be set. The number still appears in the log line.
                case HostDriverType.Csi:
                    message = NativeMethods.BBC_TXCSINETMSG;
                    this.LogMessage("Sending '" + networkMessage_ + "' to CSI via TXCSINETMSG for device " + driverNumber_.ToString("000"), 6);
                    break;

                case HostDriverType.Rev:
                    message = NativeMethods.BBC_TXREVPACKET;
                    this.LogMessage("Sending '" + networkMessage_ + "' to CSI via TXREVPACKET for device " + driverNumber_.ToString("000"), 6);
                    break;

                default:
                    // Any other driver type is refused before the counter is bumped or any memory
                    // is allocated.
                    throw new BraverelWrongDriverTypeException("Can not send client message to driver type " + driverType_);
            }
            // Counted before the native call, so a send that fails still increments MessagesTx.
            this._stats.MessagesTx++;
            // The text is copied to unmanaged ANSI memory, and the length passed is the string
            // length plus one for the terminating zero. The buffer is freed in finally whether or
            // not the call throws. Any failure is rethrown as BraverelCommunicationException
            // carrying the original message.
            IntPtr pMessage = Marshal.StringToHGlobalAnsi(networkMessage_);
            try
            {
                NativeMethods.BRAVEREL32TxMessage(this.WindowHandle, message, writeOption, pMessage, 1, networkMessage_.Length + 1);
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(pMessage);
            }
        }

        #region Event Invokators

        /// <summary>
        /// Raises ClientTxRxMessageReceived only when it has subscribers. Handlers run
        /// synchronously on the thread that called ReceiveMessage.
        /// </summary>
        private void OnClientTxRxNetMsg(BraverelClientTxRxNetMsgEventArgs e)
        {
            if (this.ClientTxRxMessageReceived != null)
            {
                this.ClientTxRxMessageReceived(this, e);
            }
        }

        /// <summary>
        /// Same pattern for packet serial errors, fed from the BBC_PKTSERNUMERR case.
        /// </summary>
        private void OnClientPktSerErrEventArgs(BraverelClientPktSerErrEventArgs e)
        {
            if (this.ClientPacketSerialErrorDetected != null)
            {
                this.ClientPacketSerialErrorDetected(this, e);
            }
        }

        /// <summary>
        /// Same pattern for database changes, fed from the BBC_DATABASECHANGE case.
        /// </summary>
        private void OnClientDatabaseChange(BraverelClientDatabaseChangeEventArgs e)
        {
            if (this.ClientDatabaseChanged != null)
            {
                this.ClientDatabaseChanged(this, e);
            }
        }

        /// <summary>
        /// Relay the client revertive messages to anyone who is registered
        /// </summary>
        /// <param name="e">Event args containing the revertive message</param>
        private void OnClientRevertiveReceived(BraverelClientRevertiveEventArgs e)
        {
            // Called for every readable revertive, whether or not its typed parse succeeds
            // afterwards.
            if (this.ClientRevertiveReceived != null)
            {
                this.ClientRevertiveReceived(this, e);
            }
        }

        /// <summary>
        /// End of Infodriver revertive
        /// </summary>
        /// <param name="e"></param>
        private void OnInfoDriverClientRevertiveReceived(BraverelInfoDriverClientRevertiveEventArgs e)
        {
            // Called only for info revertives that matched _matchIDrev.
            if (this.InfoDriverClientRevertiveReceived != null)
            {
                this.InfoDriverClientRevertiveReceived(this, e);
            }
        }

        /// <summary>
        /// End of Router driver revertive
        /// </summary>
        /// <param name="e"></param>
        private void OnRouterClientRevertiveReceived(BraverelRouterClientRevertiveEventArgs e)
        {
            // Called only for router revertives that matched and passed both the destination and
            // source filters.
            if (this.RouterClientRevertiveReceived != null)
            {
                this.RouterClientRevertiveReceived(this, e);
            }
        }

        /// <summary>
        /// End of Gpi driver revertive
        /// </summary>
        /// <param name="e"></param>
        private void OnGpiClientRevertiveReceived(BraverelGpiClientRevertiveEventArgs e)
        {
            // Called only for GPI revertives that matched _matchGPIrev.
            if (this.GpiClientRevertiveReceived != null)
            {
                this.GpiClientRevertiveReceived(this, e);
            }
        }

        #endregion

        #endregion

        #region Unique interface

        #region Properties

        /// <summary>
        /// Our workstation ID
        /// </summary>
        public uint WorkstationID { get; set; }

        /// <summary>
        /// Are we registered as a client for CSI revertives?
        /// </summary>
        public bool IsRegisteredAsClient { get; set; }

        /// <summary>
        /// Are we registered for CSI packet errors?
        /// </summary>
        public bool IsRegisteredForPktErrs { get; set; }
        #endregion

        /// <summary>
        /// Fetch a value from the database
        /// </summary>
        /// <param name="device_">device number to take db from</param>
        /// <param name="databaseNumber_">Database Number</param>
        /// <param name="index_">Entry index</param>
        /// <returns>Entry name string, which can be null on error</returns>
        public string GetDBName(uint device_, uint databaseNumber_, uint index_)
        {
            // Needs only a live connection, not client registration.
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }
            // A 255-byte unmanaged buffer carries the request values out and the reply back. The
            // device, database number and index are written into it, the native call fills it, and
            // the reply is read as a zero-terminated ANSI string. The buffer is freed in finally
            // on every path.
            IntPtr pResult = Marshal.AllocHGlobal(255);
            string returnValue = null;
            Marshal.WriteInt32(pResult, (int)device_);
            Marshal.WriteInt32(pResult, 2, (int)databaseNumber_);
            Marshal.WriteInt32(pResult, 4, (int)index_);
            try
            {
                NativeMethods.BRAVEREL32TxMessage(this.WindowHandle, NativeMethods.BBC_GETDBASENAME, 0, pResult, 1, 255);
                returnValue = Marshal.PtrToStringAnsi(pResult);
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(pResult);
            }
            // Counted only after the call returns without an exception, unlike SendClientMessage,
            // which counts before sending.
            this._stats.MessagesTx++;
            return returnValue;
        }

        /// <summary>
        /// Returns the index of an entry in the local database of BRAVEREL
        /// </summary>
        /// <param name="deviceNumber_">Device number</param>
        /// <param name="databaseNumber_">Database Number</param>
        /// <param name="entry_">Entry name / value</param>
        /// <returns>The index - could be 0 if not found</returns>
        public int GetDBIndex(int deviceNumber_, int databaseNumber_, string entry_)
        {
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }
            IntPtr pEntry = Marshal.StringToHGlobalAnsi(entry_);
            // Database 1 is signalled by setting bit 0x8000 on the device number passed as wParam,
            // so device 5 becomes 0x8005, which is 32773. Any other database number sends the
            // plain device number.
            if (databaseNumber_ == 1)
            {
                deviceNumber_ |= 0x8000;
            }
            int indexFound;
            try
            {
                // The native call's return value is the index itself, and this method returns it
                // unchanged. The entry text buffer is freed in finally.
                indexFound = NativeMethods.BRAVEREL32TxMessage(this.WindowHandle, NativeMethods.BBC_GETDBASEINDEX, deviceNumber_, pEntry, 1, entry_.Length + 1);
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(pEntry);
            }
            this._stats.MessagesTx++;
            return indexFound;
        }

        /// <summary>
        /// Force an entry in the database
        /// </summary>
        /// <param name="device_">Device number</param>
        /// <param name="database_">Database to modify, 0 for source, 1 for destination</param>
        /// <param name="index_">Entry index</param>
        /// <param name="name_">Set entry to this value</param>
        /// <param name="dumpTallyTable_">Updated database will create a commit tally when true</param>
        public void RouterModify(uint device_, uint database_, uint index_, string name_, bool dumpTallyTable_)
        {
            // The device must be 1 to MAX_DEVICES, the database below _maxDatabases, and the index
            // 1 to _routerModifyMaxIndex. That last limit is 4096 or 65536, depending on the
            // system INI file read at construction.
            if (device_ < 1 || device_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (database_ < 0 || database_ >= this._maxDatabases)
            {
                throw new ArgumentOutOfRangeException("database", "Database number is out of range - must not exceed " + (this._maxDatabases - 1).ToString());
            }

            if (index_ < 1 || index_ > this._routerModifyMaxIndex)
            {
                throw new ArgumentOutOfRangeException("index", "Database index is out of range - must not exceed " + this._routerModifyMaxIndex.ToString());
            }
            
            StringBuilder message = new StringBuilder();

            // A null name is sent as an empty quoted name, ''.
            if (name_ == null)
            {
                name_ = string.Empty;
            }
            // For device 3, database 0, index 17, name CAM 4, tally true and workstation 12, this
            // builds RM 3 0 17 'CAM 4' 1 12.
            message.Append("RM ");
            message.Append(device_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(database_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(index_.ToString(CultureInfo.InvariantCulture));
            message.Append(" '");
            message.Append(name_);
            message.Append("' ");
            message.Append(dumpTallyTable_ ? "1" : "0");
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            // The same command goes twice, each time with write-now set: first to the router
            // driver with its device number, then as a Csi message with device 0. If the first
            // send throws, the second is not attempted.
            this.SendClientMessage(HostDriverType.Grd, device_, message.ToString(), true);
            this.SendClientMessage(HostDriverType.Csi, 0, message.ToString(), true);
        }

        /// <summary>
        /// Retrieve the information about a device from the host driver
        /// </summary>
        /// <param name="deviceID_">Device number to fetch</param>
        /// <returns>A structure containing the response about that device</returns>
        public CsiDeviceStatus GetDeviceStatus(uint deviceID_)
        {
            // Device ids outside 1 to MAX_DEVICES are refused before any buffer is allocated.
            if (deviceID_ < 1 | deviceID_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("DeviceID", "Device number is out of range");
            }
            CsiDeviceStatus returnStatus = new CsiDeviceStatus();
            IntPtr pResult = Marshal.AllocHGlobal(64);
            try
            {
                // The native call writes at most 64 bytes of reply into the buffer, and a return
                // of 1 means success. Any other return becomes a BraverelCommunicationException.
                int result = NativeMethods.BRAVEREL32TxMessage(this.WindowHandle, NativeMethods.BBC_GETDEVPROPERTIES, (int)deviceID_, pResult, 1, 64);
                if (1 == result)
                {
                    string response = Marshal.PtrToStringAnsi(pResult);
                    this.LogMessage("BBC_GETDEVPROPERTIES Result: " + response, 5, 2);
                    // A reply of 12 1 2 512 64 0,1 gives DeviceID 12, Version and Type parsed from
                    // the digits 1 and 2 as enum values, sizes 512 and 64, and sets
                    // DatabaseDefined0 and DatabaseDefined1.
                    Match propertyMatch = this._matchDevStatus.Match(response);
                    if (propertyMatch.Success)
                    {
                        returnStatus.PropertyString = response;
                        returnStatus.DeviceID = Convert.ToUInt32(propertyMatch.Groups[1].Value);
                        returnStatus.Version = (CsiIniFileVersion)Enum.Parse(typeof(CsiIniFileVersion), propertyMatch.Groups[2].Value);
                        returnStatus.Type = (CsiIniFileType)Enum.Parse(typeof(CsiIniFileType), propertyMatch.Groups[3].Value);
                        returnStatus.DatabaseSize0 = Convert.ToUInt32(propertyMatch.Groups[4].Value);
                        returnStatus.DatabaseSize1 = Convert.ToUInt32(propertyMatch.Groups[5].Value);
                        // When the optional list did not match, its Value is empty and none of the
                        // flags below is set.
                        if (null != propertyMatch.Groups[6])
                        {
                            // Each flag is set when its digit appears anywhere in the list, so
                            // separators and order do not matter; 0|3 sets DatabaseDefined0 and
                            // DatabaseDefined3. Unmentioned flags keep the value a new
                            // CsiDeviceStatus starts with.
                            if (propertyMatch.Groups[6].Value.Contains("0"))
                            {
                                returnStatus.DatabaseDefined0 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("1"))
                            {
                                returnStatus.DatabaseDefined1 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("2"))
                            {
                                returnStatus.DatabaseDefined2 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("3"))
                            {
                                returnStatus.DatabaseDefined3 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("4"))
                            {
                                returnStatus.DatabaseDefined4 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("5"))
                            {
                                returnStatus.DatabaseDefined5 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("6"))
                            {
                                returnStatus.DatabaseDefined6 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("7"))
                            {
                                returnStatus.DatabaseDefined7 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("8"))
                            {
                                returnStatus.DatabaseDefined8 = true;
                            }
                            if (propertyMatch.Groups[6].Value.Contains("9"))
                            {
                                returnStatus.DatabaseDefined9 = true;
                            }
                        }
                        return returnStatus;
                    }
                    throw new BraverelCommunicationException("Could not parse BBC_GETDEVPROPERTIES result");
                }
                throw new BraverelCommunicationException("Unspecified BBC_GETDEVPROPERTIES failure");
            }
            catch (Exception ex)
            {
                // Every exception from the try, including the two thrown just above, leaves as a
                // new BraverelCommunicationException carrying only the message text. The buffer is
                // freed either way.
                throw new BraverelCommunicationException(ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(pResult);
            }
        }

        /// <summary>
        /// Register CSI as a client for revertives from host driver devices
        /// </summary>
        public void RegisterAsClient()
        {
            // Refuses a second registration before checking the connection. Nothing is sent in
            // either refusal case.
            if (this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI already registered as a client");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            // lParam 4 registers the receive window handle with the host, and 2, in
            // UnregisterAsClient, removes it. The return value is not read, so the flag is set as
            // soon as SendMessage returns.
            NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_REGCLIENT32, this._localHandle, 4);
            this._stats.MessagesTx++;
            this.IsRegisteredAsClient = true;
            this.LogMessage("Registered with CSI as a client", 5, 2);
        }

        /// <summary>
        /// Unregister CSI as a client for revertives from host driver devices
        /// </summary>
        public void UnregisterAsClient()
        {
            if (!this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI not registered as a client");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }
            // Unlike the BBC_CSICLOSING path, which only clears the flag locally, this tells the
            // host before clearing it.
            NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_REGCLIENT32, this._localHandle, 2);
            this._stats.MessagesTx++;
            this.IsRegisteredAsClient = false;
            this.LogMessage("Unregistered with CSI as a client", 5, 2);
        }

        /// <summary>
        /// Register a range of slots on a device in the CSI server for revertives
        /// </summary>
        /// <param name="deviceNumber_">Device number to get revertives from</param>
        /// <param name="startIndex_">Starting index</param>
        /// <param name="endIndex_">Ending index</param>
        /// <param name="addExistingDeviceRegistration">Add to existing registration</param>
        public void RegisterForDevice(uint deviceNumber_, uint startIndex_, uint endIndex_, bool addExistingDeviceRegistration)
        {
            if (!this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI not registered as a client");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            // Indices must satisfy 1 <= start <= end. The device number itself is not
            // range-checked here.
            if (startIndex_ > endIndex_)
            {
                throw new ArgumentOutOfRangeException("startIndex", "Start index is greater than the EndIndex");
            }

            if (startIndex_ < 1)
            {
                throw new ArgumentOutOfRangeException("startIndex", "StartIndex out of range");
            }

            if (endIndex_ < 1)
            {
                throw new ArgumentOutOfRangeException("endIndex", "EndIndex out of range");
            }

            // Bit 0x8000 of the first value carries the add-to-existing option, so device 5 with
            // the option gives 0x8005.
            uint parameter = deviceNumber_;
            if (addExistingDeviceRegistration)
            {
                parameter |= 0x8000u;
            }

            // The 6-byte block holds three 16-bit values at offsets 0, 2 and 4: the device word,
            // the start index and the end index. Each value is cast to short, so only its low 16
            // bits are sent. Device 5 with indices 1 to 100 gives the words 5, 1 and 100.
            IntPtr pParam = Marshal.AllocHGlobal(6);
            Marshal.WriteInt16(pParam, 0, (short)parameter);
            Marshal.WriteInt16(pParam, 2, (short)startIndex_);
            Marshal.WriteInt16(pParam, 4, (short)endIndex_);
            // Counted before sending, so a failed call still counts.
            this._stats.MessagesTx++;
            if (addExistingDeviceRegistration)
            {
                this.LogMessage("Adding to registration for revertives from device " + deviceNumber_.ToString(CultureInfo.InvariantCulture) + ", index " + startIndex_.ToString(CultureInfo.InvariantCulture) + " to " + endIndex_.ToString(CultureInfo.InvariantCulture), 5);
            }
            else
            {
                this.LogMessage("Registering for revertives from device " + deviceNumber_.ToString(CultureInfo.InvariantCulture) + ", index " + startIndex_.ToString(CultureInfo.InvariantCulture) + " to " + endIndex_.ToString(CultureInfo.InvariantCulture), 5);
            }

            try
            {
                NativeMethods.BRAVEREL32TxMessage(this.WindowHandle, NativeMethods.BBC_REGDEVICE, this._localHandle, pParam, 1, 6);
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(pParam);
            }
        }

        /// <summary>
        /// Unregister a portion of a device in the CSI server for revertives
        /// </summary>
        /// <param name="deviceNumber_">Device number to not get revertives from</param>
        /// <param name="startIndex_">Starting index</param>
        /// <param name="endIndex_">Ending index</param>
        public void UnregisterForDevice(uint deviceNumber_, uint startIndex_, uint endIndex_)
        {
            if (!this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI not registered as a client");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            if (startIndex_ > endIndex_)
            {
                throw new ArgumentOutOfRangeException("startIndex", "Start index is greater than the EndIndex");
            }

            if (startIndex_ < 1)
            {
                throw new ArgumentOutOfRangeException("startIndex", "StartIndex out of range");
            }

            if (endIndex_ < 1)
            {
                throw new ArgumentOutOfRangeException("endIndex", "EndIndex out of range");
            }

             // Uses the same 6-byte layout as RegisterForDevice, but with the plain device number
             // because there is no add option here.
             IntPtr pParam = Marshal.AllocHGlobal(6);
            Marshal.WriteInt16(pParam, 0, (short)deviceNumber_);
            Marshal.WriteInt16(pParam, 2, (short)startIndex_);
            Marshal.WriteInt16(pParam, 4, (short)endIndex_);
            this._stats.MessagesTx++;
            this.LogMessage("Unregistering for revertives from device " + deviceNumber_.ToString(CultureInfo.InvariantCulture) + ", index " + startIndex_.ToString(CultureInfo.InvariantCulture) + " to " + endIndex_.ToString(CultureInfo.InvariantCulture), 5);
            try
            {
                NativeMethods.BRAVEREL32TxMessage(this.WindowHandle, NativeMethods.BBC_UNREGDEVICERANGE, this._localHandle, pParam, 1, 6);
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(pParam);
            }
        }

        /// <summary>
        /// Unregister a device in the CSI server for all revertives
        /// </summary>
        /// <param name="deviceNumber_">Device number to not get revertives from</param>
        public void UnregisterForDeviceEntirely(uint deviceNumber_)
        {
            if (!this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI not registered as a client");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            this._stats.MessagesTx++;
            this.LogMessage("Unregistering for revertives from device " + deviceNumber_.ToString(CultureInfo.InvariantCulture), 5); 
            try
            {
                // The receive window handle goes as wParam and the device number directly as
                // lParam. No range check is made on the device number.
                NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_UNREGDEVICE, this._localHandle, (int)deviceNumber_);
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
        }

        /// <summary>
        /// Register CSI to receive notifications when the host driver detects a packet serial transmission error
        /// </summary>
        public void RegisterForPacketErrors()
        {
            // Requires client registration, then no prior packet-error registration, then a
            // connection.
            if (!this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI not registered as a client");
            }

            if (this.IsRegisteredForPktErrs)
            {
                throw new InvalidOperationException("CSI already registered for packet errors");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            this._stats.MessagesTx++;
            this.LogMessage("Registering for CSI Packet Error Notification", 5);
            try
            {
                NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_PKTSERNUMERR_REG, this._localHandle, 0);
                // The flag flips only if SendMessage returns without throwing. Its return value is
                // not checked.
                this.IsRegisteredForPktErrs = true;
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
        }

        /// <summary>
        /// Unregister CSI to receive notifications when the host driver detects a packet serial transmission error
        /// </summary>
        public void UnRegisterForPacketErrors()
        {
            if (!this.IsRegisteredAsClient)
            {
                throw new InvalidOperationException("CSI not registered as a client");
            }

            if (!this.IsRegisteredForPktErrs)
            {
                throw new InvalidOperationException("CSI not registered for packet errors");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            this._stats.MessagesTx++;
            this.LogMessage("Unregistering for CSI Packet Error Notification", 5);
            try
            {
                NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_PKTSERNUMERR_UNREG, this._localHandle, 0);
                // Cleared only after SendMessage returns. If the call throws, the flag stays true
                // and the error is rewrapped.
                this.IsRegisteredForPktErrs = false;
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
        }

        /// <summary>
        /// Write a message to a single slot on an information driver
        /// </summary>
        /// <param name="deviceNumber_">Device number of info driver</param>
        /// <param name="slot_">Slot number to write to</param>
        /// <param name="message_">Text of the info message</param>
        public void InfoWrite(uint deviceNumber_, uint slot_, string message_)
        {
            // The device must be 1 to MAX_DEVICES and the slot 1 to MAX_SLOTS. The
            // non-short-circuit | evaluates both comparisons, with the same outcome as || for
            // these plain tests.
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (slot_ < 1 | slot_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("slot", "Slot number is out of range");
            }

            if(message_ == null)
            {
                message_ = string.Empty;
            }
            // The text comes before the slot. Device 5, slot 3, text Hello and workstation 12 give
            // IW 5 'Hello' 3 12.
            StringBuilder message = new StringBuilder();
            message.Append("IW ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" '");
            message.Append(message_);
            message.Append("' ");
            message.Append(slot_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Id, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Poll a range of slots on an info driver
        /// </summary>
        /// <param name="deviceNumber_">Device number of info driver</param>
        /// <param name="startSlot_">Starting slot in the poll command</param>
        /// <param name="endSlot_">Ending slot in the poll command</param>
        public void InfoPoll(uint deviceNumber_, uint startSlot_, uint endSlot_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startSlot_ < 1 | startSlot_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is out of range");
            }

            if (endSlot_ < 1 | endSlot_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("end", "Ending slot number is out of range");
            }

            if (startSlot_ > endSlot_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is greater than the end slot number");
            }
            // Device 5, slots 1 to 10 and workstation 12 give IP 5 1 10 12. This overload sends
            // without the write-now bit; the overload below lets the caller choose.
            StringBuilder message = new StringBuilder();
            message.Append("IP ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startSlot_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endSlot_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Id, deviceNumber_, message.ToString(), false);
        }

        /// <summary>
        /// Poll a range of slots on an info driver
        /// </summary>
        /// <param name="deviceNumber_">Device number of info driver</param>
        /// <param name="startSlot_">Starting slot in the poll command</param>
        /// <param name="endSlot_">Ending slot in the poll command</param>
        /// <param name="writeNow_">Host driver transmits now</param>
        public void InfoPoll(uint deviceNumber_, uint startSlot_, uint endSlot_, bool writeNow_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startSlot_ < 1 | startSlot_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is out of range");
            }

            if (endSlot_ < 1 | endSlot_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("end", "Ending slot number is out of range");
            }

            if (startSlot_ > endSlot_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is greater than the end slot number");
            }
            StringBuilder message = new StringBuilder();
            message.Append("IP ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startSlot_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endSlot_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            // Identical to the three-argument overload except that writeNow_ is passed through.
            this.SendClientMessage(HostDriverType.Id, deviceNumber_, message.ToString(), writeNow_);
        }

        /// <summary>
        /// Query a range of slots on an information driver
        /// </summary>
        /// <param name="deviceNumber_">Device number of info driver</param>
        /// <param name="startSlot_">Starting slot for the query</param>
        /// <param name="endSlot_">Ending slot for the query</param>
        public void InfoQuery(uint deviceNumber_, uint startSlot_, uint endSlot_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startSlot_ < 1 | startSlot_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is out of range");
            }

            if (endSlot_ < 1 | endSlot_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("end", "Ending slot number is out of range");
            }

            if (startSlot_ > endSlot_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is greater than the end slot number");
            }
            // IQ uses the same layout as IP but is sent with the write-now bit every time.
            StringBuilder message = new StringBuilder();
            message.Append("IQ ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startSlot_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endSlot_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Id, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Lock/Unlock a range of slots on an information driver
        /// </summary>
        /// <param name="deviceNumber_">Device number of info driver</param>
        /// <param name="startIndex_">Starting index for the lock command</param>
        /// <param name="endIndex_">Ending index for the lock command</param>
        /// <param name="locked_">True to lock, false to unlock</param>
        public void InfoLock(uint deviceNumber_, uint startIndex_, uint endIndex_, bool locked_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startIndex_ < 1 | startIndex_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is out of range");
            }

            if (endIndex_ < 1 | endIndex_ > NativeMethods.MAX_SLOTS)
            {
                throw new ArgumentOutOfRangeException("end", "Ending slot number is out of range");
            }

            if (startIndex_ > endIndex_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting slot number is greater than the end slot number");
            }
            
            // The lock flag follows the range as 1 or 0. IL 5 1 10 1 12 locks slots 1 to 10 on
            // device 5 for workstation 12.
            StringBuilder message = new StringBuilder();
            message.Append("IL ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startIndex_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endIndex_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(locked_ ? "1" : "0");
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Id, deviceNumber_, message.ToString(), true);
        }

        /// <summary>    
        /// Request that a router device switch an output (destination) to a particular input (source)
        /// </summary>
        /// <param name="deviceNumber_">Device number of router driver</param>
        /// <param name="sourceNumber_">Source number on the router</param>
        /// <param name="destinationNumber_">Destination number to switch</param>
        /// <param name="routerMask_">Router mask that this specific driver supports</param>
        public void RouterCrosspoint(uint deviceNumber_, uint sourceNumber_, uint destinationNumber_, string routerMask_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            // The source has no lower-bound check because 0 is accepted, and its upper limit is a
            // fixed 4096. The destination, below, is bounded by MAX_DESTS instead.
            if (sourceNumber_ > 4096)
            {
                // Note, crosspoint 0 is valid
                throw new ArgumentOutOfRangeException("source", "Source is out of range");
            }

            if (destinationNumber_ < 1 | destinationNumber_ > NativeMethods.MAX_DESTS)
            {
                throw new ArgumentOutOfRangeException("destination", "Destination is out of range");
            }
            StringBuilder message = new StringBuilder();
            // A null mask is sent as ---.
            if (routerMask_ == null)
            {
                routerMask_ = "---";
            }
            // The mask goes inside quotes after a leading comma. Device 3, source 4, destination
            // 17, mask --- and workstation 12 give RC 3 4 17 ',---' 12.
            message.Append("RC ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(sourceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(destinationNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ',");
            message.Append(routerMask_);
            message.Append("' "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Grd, deviceNumber_, message.ToString(), true);
        }

        /// <summary>    
        /// Request that a router device switch an output (destination) to a particular input (source)
        /// </summary>
        /// <param name="deviceNumber_">Device number of router driver</param>
        /// <param name="sourceNumber_">Source number on the router</param>
        /// <param name="destinationNumber_">Destination number to switch</param>
        public void RouterCrosspoint(uint deviceNumber_, uint sourceNumber_, uint destinationNumber_)
        {
            // Passes null so the overload above sends the default mask ---.
            this.RouterCrosspoint(deviceNumber_, sourceNumber_, destinationNumber_, null);
            
        }

        /// <summary>
        /// Poll a range of destinations on a router
        /// </summary>
        /// <param name="deviceNumber_">Device number of router driver</param>
        /// <param name="startDestination_">Start poll from this destination</param>
        /// <param name="endDestination_">End poll at this destination</param>
        public void RouterPoll(uint deviceNumber_, uint startDestination_, uint endDestination_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startDestination_ < 1 | startDestination_ > NativeMethods.MAX_DESTS)
            {
                throw new ArgumentOutOfRangeException("start", "Starting destination number is out of range");
            }

            if (endDestination_ < 1 | endDestination_ > NativeMethods.MAX_DESTS)
            {
                throw new ArgumentOutOfRangeException("end", "Ending destination number is out of range");
            }

            if (startDestination_ > endDestination_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting destination is greater than the ending destination");
            }
            // The range checks require 1 <= start <= end <= MAX_DESTS. RP 3 1 32 12 polls
            // destinations 1 to 32 on device 3 for workstation 12.
            StringBuilder message = new StringBuilder();
            message.Append("RP ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startDestination_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endDestination_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Grd, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Query a range of destinations
        /// </summary>
        /// <param name="deviceNumber_">Device number of router driver</param>
        /// <param name="startDestination_">Start query at this destination</param>
        /// <param name="endDestination_">End query here</param>
        public void RouterQuery(uint deviceNumber_, uint startDestination_, uint endDestination_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startDestination_ < 1 | startDestination_ > NativeMethods.MAX_DESTS)
            {
                throw new ArgumentOutOfRangeException("start", "Starting destination number is out of range");
            }

            if (endDestination_ < 1 | endDestination_ > NativeMethods.MAX_DESTS)
            {
                throw new ArgumentOutOfRangeException("end", "Ending destination number is out of range");
            }

            if (startDestination_ > endDestination_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting destination is greater than the ending destination");
            }
            // RQ uses the same layout as RP.
            StringBuilder message = new StringBuilder();
            message.Append("RQ ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startDestination_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endDestination_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Grd, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Lock or unlock a range of destinations on a router
        /// </summary>
        /// <param name="deviceNumber_">Device number of router driver</param>
        /// <param name="startDestination_">Start at this destination</param>
        /// <param name="endDestination_">End here</param>
        /// <param name="lock_">True to lock, false to unlock</param>
        public void RouterLock(uint deviceNumber_, uint startDestination_, uint endDestination_, bool lock_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startDestination_ < 1 | startDestination_ > NativeMethods.MAX_DESTS)
            {
                throw new ArgumentOutOfRangeException("start", "Starting destination number is out of range");
            }

            if (endDestination_ < 1 | endDestination_ > NativeMethods.MAX_DESTS)
            {
                throw new ArgumentOutOfRangeException("end", "Ending destination number is out of range");
            }

            if (startDestination_ > endDestination_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting destination number is greater than the end destination number");
            }
            // RL 3 1 32 1 12 locks destinations 1 to 32 on device 3. A 0 in that position unlocks
            // them instead.
            StringBuilder message = new StringBuilder();
            message.Append("RL ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startDestination_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endDestination_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(lock_ ? "1" : "0");
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Grd, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Request a device switch a GPI (General Purpose Input trigger/tally) state
        /// </summary>
        /// <param name="deviceNumber_">Device number of the gpi device</param>
        /// <param name="gpi_">GPI index to switch</param>
        /// <param name="enabled_">Requested state to change to</param>
        public void GpiSet(uint deviceNumber_, uint gpi_, bool enabled_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            // GPI indices are bounded by a fixed 4096 here and in the other GPI commands, not by a
            // NativeMethods constant.
            if (gpi_ < 1 | gpi_ > 4096)
            {
                throw new ArgumentOutOfRangeException("gpi", "GPI number is out of range");
            }
            // Device 7, GPI 100, enabled and workstation 12 give GS 7 100 1 12.
            StringBuilder message = new StringBuilder();
            message.Append("GS ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(gpi_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(enabled_ ? "1" : "0");
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Gpid, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Request a device to update a range of GPI information to CSI clients
        /// </summary>
        /// <param name="deviceNumber_">Device number of the gpi device</param>
        /// <param name="startGpi_">Starting GPI index to poll</param>
        /// <param name="endGpi_">Ending GPI index to poll</param>
        public void GpiPoll(uint deviceNumber_, uint startGpi_, uint endGpi_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startGpi_ < 1 | startGpi_ > 4096)
            {
                throw new ArgumentOutOfRangeException("start", "Starting GPI number is out of range");
            }

            if (endGpi_ < 1 | endGpi_ > 4096)
            {
                throw new ArgumentOutOfRangeException("end", "Ending GPI number is out of range");
            }

            if (startGpi_ > endGpi_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting GPI is greater than the ending GPI");
            }
            // GP 7 1 16 12 polls GPIs 1 to 16 on device 7.
            StringBuilder message = new StringBuilder();
            message.Append("GP ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startGpi_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endGpi_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Gpid, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Request the device to send CSI clients revertive info details for a range of GPIs
        /// </summary>
        /// <param name="deviceNumber_">Device number of the gpi device</param>
        /// <param name="startGpi_">Starting GPI index to query</param>
        /// <param name="endGpi_">Ending GPI index to query</param>
        public void GpiQuery(uint deviceNumber_, uint startGpi_, uint endGpi_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startGpi_ < 1 | startGpi_ > 4096)
            {
                throw new ArgumentOutOfRangeException("start", "Starting GPI number is out of range");
            }

            if (endGpi_ < 1 | endGpi_ > 4096)
            {
                throw new ArgumentOutOfRangeException("end", "Ending GPI number is out of range");
            }

            if (startGpi_ > endGpi_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting GPI is greater than the ending GPI");
            }
            // GQ uses the same layout as GP.
            StringBuilder message = new StringBuilder();
            message.Append("GQ ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startGpi_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endGpi_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Gpid, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Request the GPI device blocks or allow GPI state switch requests to a particular range of GPIs on the device
        /// </summary>
        /// <param name="deviceNumber_">Device number of the gpi device</param>
        /// <param name="startGpi_">Start of GPI range to block or allow updates</param>
        /// <param name="endGpi_">End of GPI range</param>
        /// <param name="lock_">True to lock, false to unlock</param>
        public void GpiLock(uint deviceNumber_, uint startGpi_, uint endGpi_, bool lock_)
        {
            if (deviceNumber_ < 1 | deviceNumber_ > NativeMethods.MAX_DEVICES)
            {
                throw new ArgumentOutOfRangeException("device", "Device number is out of range");
            }

            if (startGpi_ < 1 | startGpi_ > 4096)
            {
                throw new ArgumentOutOfRangeException("start", "Starting GPI number is out of range");
            }

            if (endGpi_ < 1 | endGpi_ > 4096)
            {
                throw new ArgumentOutOfRangeException("end", "Ending GPI number is out of range");
            }

            if (startGpi_ > endGpi_)
            {
                throw new ArgumentOutOfRangeException("start", "Starting GPI number is greater than the end GPI number");
            }
            // GL 7 1 16 1 12 locks GPIs 1 to 16 on device 7. A 0 in that position unlocks them
            // instead.
            StringBuilder message = new StringBuilder();
            message.Append("GL ");
            message.Append(deviceNumber_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(startGpi_.ToString(CultureInfo.InvariantCulture));
            message.Append(" ");
            message.Append(endGpi_.ToString(CultureInfo.InvariantCulture));
            message.Append(" "); 
            message.Append(lock_ ? "1" : "0");
            message.Append(" "); 
            message.Append(this.WorkstationID.ToString(CultureInfo.InvariantCulture));
            this.SendClientMessage(HostDriverType.Gpid, deviceNumber_, message.ToString(), true);
        }

        /// <summary>
        /// Send a network message you have constructed for anothe driver
        /// </summary>
        /// <param name="message_">An initialized network message</param>
        public void VerbatimMessage(string message_)
        {
            // The text is sent unchanged as a Csi message with device 0 and write-now set. No
            // format or range check is made on it.
            this.SendClientMessage(HostDriverType.Csi, message_, true);
        }

        /// <summary>
        /// Register for revertive messages from a BRAVEREL driver by driver ID
        /// </summary>
        /// <param name="driverId_">Id of driver to be registered</param>
        public void RegisterForDriverID(uint driverId_)
        {
            // The list is created on the first call. After that, an id already in the list is
            // refused.
            if (this._registeredDrivers == null)
            {
                this._registeredDrivers = new List<uint>();
            }
            else if (this._registeredDrivers.Contains(driverId_))
            {
                throw new InvalidOperationException("CSI already registered for driver ID");  
            }

            // The connection check comes after the list may have been created but before the id is
            // added, so a refusal here leaves no id behind.
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }

            int result;
            // Bit 0x8000 is added to the id to form lParam, so id 12 becomes 0x800C, which is
            // 32780.
            int driverIdOption = (int)driverId_ | 0x8000;
            // The id is added before sending and removed again in the catch. The list therefore
            // keeps only ids whose call neither threw nor returned code 1, 2 or 3.
            this._registeredDrivers.Add(driverId_);
            try
            {
                this.LogMessage("Registering for driver ID " + driverId_.ToString("000"), 5);
                result = NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_REGDEVICEID32, this._localHandle, driverIdOption);
                this._stats.MessagesTx++;
                this.LogMessage("BBC_REGDEVICEID32 completed with return " + result, 5);
                // Codes 1, 2 and 3 are thrown inside the try, so they also pass through the catch,
                // which removes the id and rewraps the message. Any other return value is taken as
                // success.
                switch (result)
                {
                    case 1: throw new BraverelCommunicationException("Invalid ID supplied");
                    case 2: throw new BraverelCommunicationException("ID already registered");
                    case 3: throw new BraverelCommunicationException("CSI not in driver mode");
                }
            }
            catch (Exception ex)
            {
                this._registeredDrivers.Remove(driverId_);
                throw new BraverelCommunicationException(ex.Message);
            }
        }

        /// <summary>
        /// Unregister CSI from receiving revertives from a BRAVEREL driver id
        /// </summary>
        /// <param name="driverId_">Id of driver to unregister for</param>
        public void UnregisterForDriverID(uint driverId_)
        {
            if (this._registeredDrivers == null || !this._registeredDrivers.Contains(driverId_))
            {
                throw new InvalidOperationException("CSI is not registered for driver ID");
            }

            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }
            // Unlike registration, the id is sent without bit 0x8000. The return code is logged
            // but not acted on. The id leaves the list once SendMessage returns and stays if the
            // call throws.
            int driverIdOption = (int)driverId_;
            int result;
            try
            {
                this.LogMessage("Unregistering for driver ID " + driverId_.ToString("000"), 5);
                result = NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_UNREGDEVICEID, this._localHandle, driverIdOption);
                this._stats.MessagesTx++;
                this.LogMessage("BBC_UNREGDEVICEID completed with return " + result, 5);
                this._registeredDrivers.Remove(driverId_);
            }
            catch (Exception ex)
            {
                throw new BraverelCommunicationException(ex.Message);
            }
        }

        /// <summary>
        /// Change the CSI host driver cache settings
        /// </summary>
        /// <param name="newCacheSetting_">New cache setting to use</param>
        public void CacheControl(CsiCache newCacheSetting_)
        {
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }
            // The numeric value of the setting is sent as wParam. The return value is not read.
            NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_CACHESWITCH, (int)newCacheSetting_, 0);
            this._stats.MessagesTx++;
        }

        /// <summary>
        /// Flush CSI host driver cache
        /// </summary>
        public void CacheFlush()
        {
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }
            NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_CACHEFLUSH, 0, 0);
            this._stats.MessagesTx++;
        }

        /// <summary>
        /// Server a server cache request
        /// </summary>
        /// <returns>Cache settings of server</returns>
        public CsiCache CacheQuery()
        {
            if (this.HostConnectState != HostDriverConnectState.Connected)
            {
                throw new BraverelNotConnectedException();
            }
            int cacheStatus = NativeMethods.SendMessage(this.WindowHandle, NativeMethods.BBC_QUERYCACHEMODE, 0, 0);
            this._stats.MessagesTx++;
            // A return value that CsiCache does not define is reported as Off.
            if (Enum.IsDefined(typeof(CsiCache), cacheStatus))
            {
                return (CsiCache)cacheStatus;
            }
            return CsiCache.Off;
        }

        /// <summary>
        /// Send a BraverelNetworkMessage encapsulated in a C# class to the relevant BRAVEREL host driver
        /// </summary>
        /// <param name="message_">Message to send, set WorkstationID property to null if you don't want messages echoed back</param>
        /// <returns>true if message was sent without error, false if message_ was null</returns>
        public bool SendClientNetworkMessage(global::BRAVEREL.BraverelNetworkMessage message_)
        {
            // A null message is not sent and returns false; the text is assembled before sending.
            if (message_ != null && message_.AssembleCommand() != null)
            {
                // The message's own driver type and device number decide where it goes, with
                // write-now set. A non-null message whose AssembleCommand returns null is skipped
                // and also returns false.
                this.SendClientMessage(message_.HostDriverType, message_.DeviceNumber, message_.NetworkMessage, true);
                // As in RouterModify, a RouterModifyMessage goes a second time as a CSI message
                // with device 0.
                if(message_ is global::BRAVEREL.RouterModifyMessage)
                {
                    this.SendClientMessage(HostDriverType.Csi, 0, message_.NetworkMessage, true);  // Send it all over again
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes the new interface mode straight to the base class with no extra handling.
        /// </summary>
        public override void ChangeIfMode(HostDriverIFMode newIfMode)
        {
            base.ChangeIfMode(newIfMode);
        }
        #endregion
    }
}
