using Braverel.SysUtils;
using System;

namespace GarlaTix.BRAVEREL {
    /// <summary>
    /// Message numbers, limits and wrappers for talking to the CSI through window messages and the
    /// BRAVEREL native API. Constants only; the private constructor keeps the class from being
    /// instantiated.
    /// </summary>
    internal sealed class NativeMethods {
        /// <summary>
        /// Application type flags. They are distinct powers of two (1, 2, 4), so they can be
        /// combined with bitwise OR and tested with AND.
        /// </summary>
        public const Int32 APP_16BIT = 1;
        public const Int32 APP_32BIT_WM = 2;
        public const Int32 APP_32BIT_DLL = 4;

        /// <summary>
        /// 0xFFFF (HWND_BROADCAST) is passed where a window handle is expected to mean every
        /// top-level window, not a single target.
        /// </summary>
        public const Int32 BROADCAST = 0xFFFF;  // Broadcast a message to all applications

        /// <summary>
        /// 74 (0x4A) is the standard Windows WM_COPYDATA number. The receiver gets a
        /// COPYDATASTRUCT, so data crosses the process boundary without sharing pointers.
        /// </summary>
        public const Int32 WM_COPYDATA = 74;  // Windows MEssage - copy data
        /// <summary>
        /// 1024 (0x0400) is the Windows WM_USER base. The BBC_ numbers from 2025 up are plain
        /// integers that sit above it without being derived from it.
        /// </summary>
        public const Int32 WM_USER = 1024;
        /// <summary>
        /// 49152 is 0xC000, the start of the range Windows uses for registered window messages.
        /// Every BBC_ constant written as WM_BRAVEREL + n is counted from here, for example
        /// BBC_PREINITIALISE = 49152 + 2019 = 51171.
        /// </summary>
        public const Int32 WM_BRAVEREL = 49152; // BRAVEREL Windows Messages base

        /// <summary>
        /// Connection flags are powers of two like the APP_ flags. 3 is skipped, so CSI_CONNECT32
        /// does not clash with a combined value of 1 | 2.
        /// </summary>
        public const Int32 CSI_CONNECT = 1;        // 16 Bit CSI Has Connected
        public const Int32 CSI_DISCONNECT = 2;     // 16 Bit CSI Has Disconnected
        public const Int32 CSI_CONNECT32 = 4;      // 32 Bit Dll CSI Has Connected

        public const Int32 BBC_APPLCOREHWND = 2025; // Not Used
        public const Int32 BBC_CLOSEDOWN = 2026; // client call msg for Closedown
        public const Int32 BBC_CLOSEDOWNACK = 2027; // csi call msg giving clients ack to closedown
        public const Int32 BBC_RESOURCECHECK = 2028;     // not used
        public const Int32 BBC_EXECBUTTON = 2029; // client call msg to terminate csi
        public const Int32 BBC_IACRETRY = 2030;     // to CSI to retry the IAC mechanisms  
        public const Int32 BBC_GETHWNDCSI = 2031; // returns csi hWnd
        public const Int32 BBC_HWNDCSI = 2032; // reply to BBC_GETHWNDCSI
        public const Int32 BBC_LAUNCH = 2033;                 // client message to launch an appl
        /// <summary>
        /// BBC_REGAPPLCORE and BBC_REGCLIENT share 2034 on purpose. A switch over message numbers
        /// can list only one of them, because a duplicate case label does not compile.
        /// </summary>
        public const Int32 BBC_REGAPPLCORE = 2034;  // register appl core message
        public const Int32 BBC_REGCLIENT = 2034; // old name for regappl
        public const Int32 BBC_GETCSIVERSION = 2035; // BD_NETCONTROL
        public const Int32 BBC_CACHESWITCH = 2036; // BD_NETCONTROL
        public const Int32 BBC_CACHETEST = 2037; // BD_NETCONTROL
        public const Int32 BBC_CACHEFLUSH = 2038; // BD_NETCONTROL
        public const Int32 BBC_CLIENTREQPKTMODE = 2039; // A client program is requesting the CSI to use either variable or fixed size packets
        public const Int32 BBC_QUERYCACHEMODE = 2040; // Returns caching mode to client in wParam (0=off, 1=on)
        public const Int32 BBC_GETDEVPROPERTIES = 2041; // BD_GENCONTROL - Gets device properties
        public const Int32 BBC_HWNDDRV = 2042; // BD_GENCONTROL - Gives hWnd of the device driver
        public const Int32 BBC_ACTIVATEAPP = 2043; // Asks driver to bring itself to the foreground as a result of the com opened on receipt of a IDN_CONNECT
        public const Int32 BBC_POSTEDRTRMSG = 2044; // Posted msg to client when new RTR message received (calls GlobalLock on nMemHandle_)
        public const Int32 BBC_POSTEDGPIMSG = 2045; // Posted msg to client when new GPI message received (calls GlobalLock on nMemHandle_)
        public const Int32 BBC_POSTEDINFOMSG = 2046; // Posted msg to client when new INFO message received (calls GlobalLock on nMemHandle_)
        public const Int32 BBC_POSTEDUNIMSG = 2047; // Posted msg to client when new UNI message received (calls GlobalLock on nMemHandle_)

        /// <summary>
        /// Registration for 32-bit clients uses 2054, not 2034. Keep the two numbers apart, since
        /// the receiver tells the registration styles apart by number.
        /// </summary>
        public const Int32 BBC_REGCLIENT32 = 2054;  // New method (used to be BBC_REGAPPLCORE)
        public const Int32 BBC_COPYDATA = 2074; // BD_GENCONTROL
        public const Int32 BBC_FBMSGSCHEME = 2079; // Set or Get the current status of FB Messages Logging
        public const Int32 BBC_CLMSGSCHEME = 2080; // Set or Get the current status of CL Messages Logging
        public const Int32 BBC_ACFASTCLOSE = 2084; // Sets close-down procedure to fast for AC test
        public const Int32 BBC_ACSETPARAMS = 2085; // Sets AC Parameters
        public const Int32 BBC_NETSTATUSMSG = 2118; // Asks the CSI if there is an APC available and returns its current status
        public const Int32 BBC_GETWORKSTATIONNUM = 2119; // BD_GENCONTROL
        public const Int32 BBC_EXTCOMMANDMSG = 2120;
        public const Int32 BBC_DEVCOMMANDMSG = 2121;
        public const Int32 BBC_DEVREVERTIVEMSG = 2122;
        public const Int32 BBC_DEVSTATUSMSG = 2123;
        public const Int32 BBC_TXRTRNETMSG = 2124;
        /// <summary>
        /// Transmit and receive messages for the same family are spaced by 10 or 5 (for example
        /// 2124, 2134, 2144 for transmit, and 2224, 2234, 2244 for receive). New numbers should not
        /// be placed inside these gaps without checking the receiver first.
        /// </summary>
        public const Int32 BBC_TXGPINETMSG = 2134;
        public const Int32 BBC_TXINFONETMSG = 2144;
        public const Int32 BBC_TXDEVNETMSG = 2149;
        public const Int32 BBC_TXBKGNETMSG = 2154; // Sents an evBackgrounNetMsg_ Message to a background server
        public const Int32 BBC_TXCSINETMSG = 2159; // Sent by client TO csiMain which means IDN_CSINETMESSAGE
        public const Int32 BBC_TXREVPACKET = 2160; // Sent by CSI to clients recevied a device to device message on the network and is ordering a reactive send.
        public const Int32 BBC_NETMODIFY = 2161; // BD-GENCONTROL
        public const Int32 BBC_INIFILECHANGE = 2162; // Sent to all modules when a change in CSIWIN.INI is made by a driver program  (can be ignored for the time being).
        public const Int32 BBC_NETTXRXSTATUS = 2163; // Sent BY CSI to everyone when there is one or more TX attempts unsuccessful.
        public const Int32 BBC_GETDBASENAME = 2164; // Used by client to get the database pathname, can also use for setting
        public const Int32 BBC_GETDBASEINDEX = 2165; // Returns Index of Database for the current client in lParam_
        public const Int32 BBC_GETCACHEDDATA = 2169; // Returns Pointer to Data buffer in csimain.exe containing cached data.  BBC_GETCACHEDINDEX must be used to determine index of database so that database index and pointer can be packaged into larger memory block
        public const Int32 BBC_GETCACHEDINDEX = 2170; // Returns Database index for cached data, CSI Guarentees that data is valid only until function returns (that is each time function is called data is updated).
        public const Int32 BBC_DATABASECHANGE = 2174; // Sent to all Background Modules when the CSI database changes
        public const Int32 BBC_CSICLOSING = 2175; // The CSI is closing down, the driver should stop doing as much as possible
        public const Int32 BBC_CSICLOSEWARNING = 2176; // Sent to all local clients prior to poll to allow them to prepare for the expected poll happening within 2 seconds (assumes no delays)
        public const Int32 BBC_DATABASEPOLL = 2177; // Database device poll for databases which have changed since last poll.
        public const Int32 BBC_GETMAPPEDDEVID = 2178; // Gets Mapped Device ID.
        public const Int32 BBC_REQDEVGORXONLY = 2179; // Asks driver to do a receive only operation.
        public const Int32 BBC_REQDEVGOTXRX = 2180; // Asks driver to do a transmit and receive operation.
        public const Int32 BBC_INQDEVGOTXRX = 2181; // Inquires as to whether driver was asked to Tx or Rx.
        public const Int32 BBC_SENDCSIDATAGRAM = 2182; // Shouldn't be sending this to the CSI
        public const Int32 BBC_SENDDRVDATAGRAM = 2183; // Device driver is telling CSI to sent a datagram message corresponding to GPI/RTR/INFO message to network
        public const Int32 BBC_REGDEVICEID = 2184; // Device is telling the CSI its Device ID so the CSI can deliver device messages to it.
        public const Int32 BBC_UNREGDEVICEID = 2185; // Driver is telling CSI to remove one of its devices from its list
        public const Int32 BBC_DEVDRVCLOSE = 2186;// Driver forces close of a device
        public const Int32 BBC_DEVDRVREVMSG = 2187; // CSI Forwards to driver a reveratvie message directed to the device
        public const Int32 BBC_DEVDRVPOLLMSG = 2188; // Driver is requesting that a msg_ be sent to the client at the specified poll rate
        public const Int32 BBC_CLIENTMSG = 2189; // Internal CSI to deliver message TO client
        /// <summary>
        /// The answer comes back in the LRESULT of SendMessage, so this has to be sent rather than
        /// posted.
        /// </summary>
        public const Int32 BBC_DEVICEIDINUSE = 2190; // Sent to CSI by a Driver to determine if another driver instance has that ID.  Will be returned with LRESULT != 0 if so
        public const Int32 BBC_DEVDRVVERBATIM = 2191; // Sent to CSI by Driver to ask for verbatim messages.  CSI will respond with a rx only message for each message on the network
        public const Int32 BBC_REGALLDEVICEIDS = 2192; //   CSI Posts this to all windows when the csiwin.ini is altered.  Driver or client should reregister back with CSI if wParam_ is not zero.
        /// <summary>
        /// The number matches BBC_REGDEVICEID (2184) in purpose, but it is a separate message, so
        /// the receiver reads the parameters as type rather than poll rate.
        /// </summary>
        public const Int32 BBC_REGDEVICEID32 = 2193; // Same as 2184 except passing type rather than polling rate for getting autoretry on/off
        public const Int32 BBC_DEVCONNECT = 2194; // Used by device drivers to attempt connection to transmit
        public const Int32 BBC_DEVDISCONNECT = 2195; // Used by device drivers to end any transmit connection
        public const Int32 BBC_DEVWRITE = 2196; // Device is writing some values to the CSI database
        public const Int32 BBC_DEVREAD = 2197; // Device is requesting some values from the CSI database
        public const Int32 BBC_SESSIONREQUEST = 2204; // Used by clients to open a guaranteed messaging session
        public const Int32 BBC_SESSIONCLOSE = 2205; // Used by clients to close off a guaranteed messaging session
        public const Int32 BBC_GETDEVTXRXMODE = 2214; // Used by clients to find out the mode of operation for a device
        public const Int32 BBC_SETDEVTXRXMODE = 2215; // Used by clients to set the mode of operation for a device
        public const Int32 BBC_RXRTRNETMSG = 2224; // Message to clients that a GPI message has been received in response to their transmitted RTR message
        public const Int32 BBC_RXGPINETMSG = 2234; // Message to clients that a GPI message has been received in response to their transmitted GPI message
        public const Int32 BBC_RXINFONETMSG = 2244; // Message to clients that a INFO message has been received in response to their transmitted INFO message
        public const Int32 BBC_RXBKGNETMSG = 2254; // Message to clients that a BACKGROUND message has been received in response to their transmitted BACKGROUND message
        public const Int32 BBC_RXSESSIONRESULT = 2264; // The result of Session Request. lParam_ contains success flag.
        public const Int32 BBC_REGDEVICE = 2274; // Used by drivers to register a device with the CSI
        public const Int32 BBC_UNREGDEVICE = 2275; // Used by drivers to unregister a device with the CSI
        public const Int32 BBC_UNREGDEVICERANGE = 2276; // Used by drivers to unregister a range of devices with the CSI
        public const Int32 BBC_POSTPAINT = 2324; // Used by Main to post paint to a client
        public const Int32 BBC_INTERNALPOST = 2334; // Used by Main to post messages to itself - this is used simply for handling faster (i.e. not passing through the default VB handler) than a WM_TIMER
        public const Int32 BBC_CSIPOSTEDPOLL = 2344; // Used to pass poll messages thro' client
        public const Int32 BBC_CSIPOSTEDHANGUP = 2354; // Used to pass csi hangup messages thro' client
        public const Int32 BBC_GETBKGSERVERHWND = 2424; // Used to ask main + clients for the hwnd of the background server
        public const Int32 BBC_BKGSERVERHWND = 2425; // Used by above
        public const Int32 BBC_GETBKGLIBMODHWND = 2434; // Used to ask main + clients for the hwnd of the background library module
        public const Int32 BBC_BKGLIBMODHWND = 2435; // Used by above
        public const Int32 BBC_DAYCHANGED = 2444; // Used by fb sched to instruct all clients to reinitialise
        public const Int32 BBC_DUMPREQPENDING = 2445; // Used by background to inform csi that a dump is required
        public const Int32 BBC_AMSMSGPENDING = 2446; // used by csi to determine whether still waiting for an ams message, actually ams messages are always pending unless no printers
        public const Int32 BBC_PRINTALLAMS = 2447; // Prints All pending Ams Messages -disregarding of time or date fields
        public const Int32 BBC_PRINT100AMS = 2448; // Prints the first 100 pending ams messages
        public const Int32 BBC_WINSOCKRX = 2524; // BD_NETCONTROL - WinSock Has Message Pending
        public const Int32 BBC_BNCSSOCKMSG = 2525; // BD_NETCONTROL
        public const Int32 BBC_CLREGISTER = 2624; // Register With CSI For A Net Message Caching Slot
        public const Int32 BBC_CLUNREGISTER = 2625; // UnRegister With CSI For A Net Message Caching Slot
        public const Int32 BBC_CLNETMSG = 2626; // CSI to Client per CL_REGISTER Message, Net Message Recived
        public const Int32 BBC_FBCSLINKREG = 2629; // For FBLINK only.  Tell GPIO driver the HWND for the CSILink
        public const Int32 BBC_FBCSLINKUNREG = 2630; // For FBLINK only.  Stop Tell GPIO driver the HWND for the CSILink
        public const Int32 BBC_IDREVINFO = 2722; // ID Message Received From Control Protocol
        public const Int32 BBC_IDSENDSLOTS = 2723; // Send Application SLOTS To ID Controller
        public const Int32 BBC_IDCONNECT = 2724; // Win 16 Only 
        public const Int32 BBC_IDDISCONNECT = 2725; // Win 16 Only
        public const Int32 BBC_IDSETSLOT = 2726; // WIN 16 ONLY
        public const Int32 BBC_IDGETSLOT = 2727; // WIN 16 ONLY
        public const Int32 BBC_IDSLOTMSG = 2728; // WIN 16 ONLY
        public const Int32 BBC_IDHANDLE = 2729; // WIN 16 ONLY
        public const Int32 BBC_IDUSERSTR = 2730; // WIN 16 ONLY
        public const Int32 BBC_IDSETSLOTONLY = 2731; // Set (Do Not Send) BRAVEREL Slot Data
        public const Int32 BBC_IDGETTXRXMODE = 2732; // TX/RX Mode For ID Client
        public const Int32 BBC_IDSETTXRXMODE = 2733; // TX/RX Mode For ID Client
        public const Int32 BBC_GRDCONNECT = 2734; // Message From CSI
        public const Int32 BBC_GRDDISCONNECT = 2735; // Message From CSI
        public const Int32 BBC_GRDSETDEST = 2736; // Message Going To CSI
        public const Int32 BBC_GRDGETDEST = 2737; // Message From CSI Reply To BBC_GRDSETDEST
        public const Int32 BBC_GRDDESTMSG = 2738; // Crosspoint Data Message From CSI
        public const Int32 BBC_GRDHANDLE = 2739; // WIN16S - GRD Message From CSI
        public const Int32 BBC_GRDUSERSTR = 2740; // WIN16S - GRD Message From CSI
        public const Int32 BBC_GRDDESTINFO = 2741; // Destination Area Change - From CSI
        public const Int32 BBC_GRDREVINFO = 2742; // Crosspoint Broadcast Revertive From Tables - From CSI
        public const Int32 BBC_GPIDCONNECT = 2754; // Message From CSI
        public const Int32 BBC_GPIDDISCONNECT = 2755; // Message From CSI
        public const Int32 BBC_GPIDSETIO = 2756; // Message Going To CSI
        public const Int32 BBC_GPIDGETIO = 2757; // Message From CSI - Read Only Access To Database Table - Reply To BBC_GPIDSETIO
        public const Int32 BBC_GPIDHANDLE = 2758; // WIN16S - GPI Message From CSI
        public const Int32 BBC_GPIDREVINFO = 2759; // A Revertive Message Going To The GPI I/O System
        public const Int32 BBC_GPIDIOINFO = 2760; // GPI/O Setting Is Set By Code In Stack
        public const Int32 BBC_GPIDUSERSTR = 2761; // WIN16S - GPI Message From CSI - Win32 Style String
        public const Int32 BBC_GPIDIOMSG = 2762;  // IO Database Change From Network
        public const Int32 BBC_CTRLCONNECT = 2774;  // Message From CSI
        public const Int32 BBC_CTRLDISCONNECT = 2775;  // Message From CSI
        public const Int32 BBC_CTRLDRIVERSTR = 2776;  // Message From CSI
        public const Int32 BBC_CTRLCLIENTSTR = 2777;  // From Client To Enqueque Message
        public const Int32 BBC_CTRLGETDATA = 2778; // WIN16 - Get Path From CSI Files Section
        public const Int32 BBC_VDSLOTUPDATE = 2815; // Sent By Device Drivers To Client To Request Fb Cross Poinnt Update For Specific Slot
        public const Int32 BBC_FBNEWBKG = 2824; // Used To Tell COMSI That A New Background Server Has Been Run.
        public const Int32 BBC_GETFBSCHEDHWND = 2825; // Used To Request Hwnd For Frame Buffer Scheduler
        public const Int32 BBC_HWNDFBSCHED = 2826; // Used As Reply For GETFBSCHEDHWND
        public const Int32 BBC_NAGETACHWND = 2924; // Used by background to obtain ac hwnd;
        public const Int32 BBC_NAACHWND = 2925; // used as reply to BBC_NAGETACHWND
        public const Int32 BBC_NAINITAC = 2926; // instructs na ac part to reinitialise
        public const Int32 BBC_NACLOSEDOWN = 2935; // used to message na background, closedown
        public const Int32 BBC_NADISPLAYHWND = 2945; // used to message display hwnd to background library module to na
        public const Int32 BBC_RXNETMSG = 2974; // used to send net messages from ac to display.
        public const Int32 BBC_COPYDATABACK = 2984; // used by background to test ac/display comms path
        public const Int32 BBC_AXACCONNECT = 2994;
        public const Int32 BBC_AXACDISCONNECT = 2995;
        public const Int32 BBC_AXACSETSTMEM = 2996;
        public const Int32 BBC_AXACGETSTMEM = 2997;
        public const Int32 BBC_AXACGETNEXTSTMEM = 2998;
        public const Int32 BBC_AXACEXECSTMEM = 2999;
        public const Int32 BBC_AXACERASESTMEM = 3000;
        public const Int32 BBC_AXACFILECMD = 3001;
        public const Int32 BBC_ACAXEXECCMD = 3004;
        public const Int32 BBC_GETEXTAPPINFO = 3014;
        public const Int32 BBC_SETEXTAPPINFO = 3015;
        public const Int32 BBC_GETHWNDSHIM = 3165;
        public const Int32 BBC_REGSHIM = 3166;

        /// <summary>
        /// From here on the numbers are offsets from WM_BRAVEREL, not the plain 2000-range values.
        /// Moving WM_BRAVEREL shifts every one of them, and all peers must agree on the result.
        /// </summary>
        public const Int32 BBC_GETHWNDCSI32 = (WM_BRAVEREL + 1);			     // 32 Bit Connect To CSI Msg
        public const Int32 BBC_IDCONNECT32 = (WM_BRAVEREL + 2);               // 32 Bit CONNECT to IDN Msg
        public const Int32 BBC_GRDCONNECT32 = (WM_BRAVEREL + 3);	             // 32 Bit CONNECT to GODN Msg
        public const Int32 BBC_APPREADY = (WM_BRAVEREL + 9);                  // Application Ready
        public const Int32 BBC_APPREADY2 = (WM_BRAVEREL + 11);                // Application Ready Dual
        public const Int32 BBC_CTRLCONNECT32 = (WM_BRAVEREL + 12);            // 32 Bit Driver Interface
        public const Int32 BBC_CTRLDISCONNECT32 = (WM_BRAVEREL + 13);         // 32 Bit Driver Interface
        public const Int32 BBC_LAUNCHAPPLICATION = (WM_BRAVEREL + 14);        // Launch An Application
        public const Int32 BBC_QUERYCLIENTREG = (WM_BRAVEREL + 15);           // Query Registration
        public const Int32 BBC_REGCLIENTNAME = (WM_BRAVEREL + 16);            // Register An Application
        public const Int32 BBC_RUT = (WM_BRAVEREL + 17);                      // Regenerate User Table
        public const Int32 BBC_NETMSGUPDATE = (WM_BRAVEREL + 18);             // Slot Data Update
        public const Int32 BBC_GUICOMMANDID = (WM_BRAVEREL + 20);             // Sets gui driver commandID
        public const Int32 BBC_GUIUPDATE = (WM_BRAVEREL + 21);                // Sets gui driver finger pos
        public const Int32 BBC_GUIPARAMVALUE = (WM_BRAVEREL + 22);            // Sets gui driver param value
        public const Int32 BBC_GUIPANELMESSAGE = (WM_BRAVEREL + 23);          // Gui driver to panel message
        public const Int32 BBC_GUIPANELVARIABLE = (WM_BRAVEREL + 24);         // Panel driver to gui message
        public const Int32 BBC_SETLIBRARYID = (WM_BRAVEREL + 30);             // Sets This Driver Library ID
        public const Int32 BBC_GETLIBRARYID = (WM_BRAVEREL + 31);             // Gets This Driver Library ID
        public const Int32 BBC_SETDEVICEID = (WM_BRAVEREL + 32);              // Sets Driver Unit Device ID
        public const Int32 BBC_GETDEVICEID = (WM_BRAVEREL + 33);              // Gets Driver Unit Device ID
        public const Int32 BBC_SETDEBUGMODE = (WM_BRAVEREL + 40);             // Enables DEBUGMODE
        public const Int32 BBC_DEBUGMESSAGE = (WM_BRAVEREL + 41);             // DEBUGMODE msg
        public const Int32 BBC_ROUTERCONNECT = (WM_BRAVEREL + 50);            // Connects to BRAVEREL Router msg
        public const Int32 BBC_ROUTERINTERROGATE = (WM_BRAVEREL + 51);        // Interrogates BRAVEREL Router
        public const Int32 BBC_VIDEODISABLE = (WM_BRAVEREL + 60);             // Blocks notification of video device enumeration / removal
        public const Int32 BBC_PKTSERNUMERR_REG = (WM_BRAVEREL + 70);           // Register A Client to packet serial number error message
        public const Int32 BBC_PKTSERNUMERR_UNREG = (WM_BRAVEREL + 71);         // Register A Client to packet serial number error message
        public const Int32 BBC_PKTSERNUMERR = (WM_BRAVEREL + 72);               // Csi->Clients packet serial number error message
        public const Int32 BBC_GETCLIENTREGEXTENT = (WM_BRAVEREL + 80);
        public const Int32 BBC_SETREDUNDANCYMASTER = (WM_BRAVEREL + 92);       // defined by the master to tell the CSI its standing up
        /// <summary>
        /// The numeric comments (51171 to 51175) are WM_BRAVEREL plus the offset. They must stay equal
        /// to 49152 + offset if either side changes.
        /// </summary>
        public const Int32 BBC_PREINITIALISE = (WM_BRAVEREL + 2019);           // 51171 Control Key for memory sync
        public const Int32 BBC_INITIALISE = (WM_BRAVEREL + 2020);               // 51172 MT Application Then Sends Environment + Macro Data
        public const Int32 BBC_TIMER = (WM_BRAVEREL + 2021);                  // 51173 MT Application Then Sends Data For Iteration Processing
        public const Int32 BBC_SETIPCMODE = (WM_BRAVEREL + 2022);              // 51174 Set The Inter Process Comms Transmission Mode (i.e. RAM to RAM or STREAM=sockets?)
        public const Int32 BBC_SETIPCDATASIZE = (WM_BRAVEREL + 2023);	       // 51175 Modify The Buffer Sizes At CSI And Application Instances

        /// <summary>
        /// Offsets 100 to 102 and 300 to 316 are separate blocks. Adding a new offset must not
        /// overlap them or the 2019 to 2023 block.
        /// </summary>
        public const Int32 BBC_DPI_LOAD = (WM_BRAVEREL + 100);  // Initialising a BRAVERELNet device type
        public const Int32 BBC_DPI_UNLOAD = (WM_BRAVEREL + 101);  // Terminating a BRAVERELNet device type
        public const Int32 BBC_DPI_DATA = (WM_BRAVEREL + 102);  // Miscellaneous  device type data

        public const Int32 BBC_DCI_LOAD = (WM_BRAVEREL + 300);
        public const Int32 BBC_DCI_UNLOAD = (WM_BRAVEREL + 301);
        public const Int32 BBC_DCI_OPEN = (WM_BRAVEREL + 302);
        public const Int32 BBC_DCI_CLOSE = (WM_BRAVEREL + 303);
        public const Int32 BBC_DCI_WRITE = (WM_BRAVEREL + 304);
        public const Int32 BBC_DCI_READ = (WM_BRAVEREL + 305);
        public const Int32 BBC_DCI_LSEEK = (WM_BRAVEREL + 306);
        public const Int32 BBC_DCI_READDIR = (WM_BRAVEREL + 307);
        public const Int32 BBC_DCI_POLL = (WM_BRAVEREL + 308);
        public const Int32 BBC_DCI_IOCTL = (WM_BRAVEREL + 309);
        public const Int32 BBC_DCI_FLUSH = (WM_BRAVEREL + 310);
        public const Int32 BBC_DCI_FSYNC = (WM_BRAVEREL + 311);
        public const Int32 BBC_DCI_FASYNC = (WM_BRAVEREL + 312);
        public const Int32 BBC_DCI_CHKMEDIACHANGE = (WM_BRAVEREL + 313);
        public const Int32 BBC_DCI_MMAP = (WM_BRAVEREL + 314);
        public const Int32 BBC_DCI_REVALIDATE = (WM_BRAVEREL + 315);
        public const Int32 BBC_DCI_LOCK = (WM_BRAVEREL + 316);

        // Message to return the number of database records available
        public const Int32 BBC_GETMAXDATABASES = (WM_BRAVEREL + 91);
        /// <summary>
        /// The GETMAX offsets are not in name order: sources are 82 and dest names are 84. Match
        /// the value, not the position in this list.
        /// </summary>
        public const Int32 BBC_GETMAXDESTS = (WM_BRAVEREL + 81);
        public const Int32 BBC_GETMAXSOURCES = (WM_BRAVEREL + 82);
        public const Int32 BBC_GETMAXDESTNAMES = (WM_BRAVEREL + 84);
        public const Int32 BBC_GETMAXSOURCENAMES = (WM_BRAVEREL + 83);


        // These are some miscellaneous Control Macros from BNCSWAPI.H
        public const Int32 MAX_SLOTS = 4096;
        public const Int32 MAX_DESTS = 4096;
        public const Int32 MAX_DEVICES = 999;
        public const Int32 MAX_SLOTSIZE = 256; // Scoreboard Size

        /// <summary>
        /// These tell the receiver whether the data word holds a pointer (1) or a numeric value
        /// (0).
        /// </summary>
        public const Int32 CBData_Pointer = 1;
        public const Int32 CBData_Numeric = 0;

        /// <summary>
        /// 16-bit applications allow at most 10 databases. 32-bit applications allow up to 65536,
        /// which is 2^16, so the highest index is 65535.
        /// </summary>
        public const Int32 MAXDATABASES_V45 = 10;           // Max databases in 16Bit Apps
        public const Int32 MAXDATABASES_V2 = 65536;        // Max dastabases in 32Bit Apps


        private NativeMethods() {
        }

        /// <summary>
        /// The message numbers the drivers switch on, valued from the constants above.
        /// </summary>
        public enum NativeMessage {
            BBC_COPYDATA = NativeMethods.BBC_COPYDATA,
            BBC_CLOSING = BBC_CSICLOSING,
            BBC_REQDEVGORXONLY = NativeMethods.BBC_REQDEVGORXONLY,
            BBC_REQDEVGOTXRX = NativeMethods.BBC_REQDEVGOTXRX,
            BBC_INQDEVGOTXRX = NativeMethods.BBC_INQDEVGOTXRX,
            BBC_DEVICEIDINUSE = NativeMethods.BBC_DEVICEIDINUSE,
            BBC_IDLASTSLOTMSG = BBC_IDSLOTMSG,
            BBC_CONNECTED = BBC_IDHANDLE,
            BBC_IDUSERSTR = NativeMethods.BBC_IDUSERSTR
        }

        /// <summary>
        /// Forwards to WinAPI.SendMessage with 32-bit ints for the handle and parameters.
        /// SendMessage blocks until the target window has handled the message, and the target's
        /// LRESULT comes back as the return value.
        /// </summary>
        public static int SendMessage(int windowHandler_, int wmUser_, int wParam_, int lParam_) {
            return WinAPI.SendMessage(windowHandler_, wmUser_, wParam_, lParam_);
        }

        /// <summary>
        /// Forwards to the native BRAVEREL32TxMessage. lParam_ is a pointer, so the memory behind it
        /// must stay valid and in place for the whole call. type_ and length_ are passed through
        /// without checks, so length_ must match the buffer.
        /// </summary>
        public static int BRAVEREL32TxMessage(int windowHandler_, int wmUser_, int wParam_, IntPtr lParam_, int type_, int length_) {
            return global::BRAVEREL.BRAVERELApi.BRAVEREL32TxMessage(windowHandler_, wmUser_, wParam_, lParam_, type_, length_);
        }

        /// <summary>
        /// Forwards to the native BRAVEREL32RxMessage with the wParam and lParam received with a
        /// message. The int result is passed back unchanged.
        /// </summary>
        public static int BRAVEREL32RxMessage(int windowHandler_, int wParam_, int lParam_) {
            return global::BRAVEREL.BRAVERELApi.BRAVEREL32RxMessage(windowHandler_, wParam_, lParam_);
        }
    }
}
