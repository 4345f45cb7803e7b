/*
 * Plain data carriers for the BRAVEREL events. Each type holds the values an event reports, set
 * through a constructor or through read-write properties; the parameterless constructors leave
 * numbers at zero and strings null. Some types build on others: a database change also carries a
 * user string, and the router, GPI and info revertives share a driver number and revertive string
 * through BraverelSpecificClientEventArgs. The GRD driver uses these types to report crosspoint
 * requests, connection, closing and connect-status changes.
 */
using System;

namespace GarlaTix.BRAVEREL
{
    #region Driver Events
    /// <summary>
    /// Carries one text message. ToString returns the stored string itself, so it returns null when
    /// the object was built with the parameterless constructor.
    /// </summary>
    public class BraverelUserStrEventArgs : EventArgs
    {
        private String _userString;

        public BraverelUserStrEventArgs()
        {
        }

        public BraverelUserStrEventArgs(String message_)
        {
            _userString = message_;
        }

        public override String ToString()
        {
            return _userString;
        }

        public String UserString
        {
            get { return _userString; }
            set { _userString = value; }
        }
    }

    /// <summary>
    /// Carries no data; raising the event is the whole signal.
    /// </summary>
    public class BraverelClosingEventArgs : EventArgs
    {
        public BraverelClosingEventArgs()
        {
        }
    }

    /// <summary>
    /// In the GRD driver, Handle holds the integer read from wParam of the handle message once
    /// Connected has accepted it.
    /// </summary>
    public class BraverelConnectedEventArgs : EventArgs
    {
        private int _hwnd;

        public BraverelConnectedEventArgs()
        {
        }

        public BraverelConnectedEventArgs(int handle_)
        {
            _hwnd = handle_;
        }

        public int Handle
        {
            get { return _hwnd; }
            set { _hwnd = value; }
        }
    }

    /// <summary>
    /// Reports an interface mode; the parameterless form leaves IfMode at the enum's zero value.
    /// </summary>
    public class BraverelIfModeEventArgs : EventArgs
    {
        private HostDriverIFMode _mode;

        public BraverelIfModeEventArgs(HostDriverIFMode newMode_)
        {
            _mode = newMode_;
        }

        public BraverelIfModeEventArgs()
        {
        }

        public HostDriverIFMode IfMode
        {
            get { return _mode; }
            set { _mode = value; }
        }
    }

    /// <summary>
    /// The GRD driver reads ConnectStatus in OnConnectStatusChanging and builds its destination
    /// table when the status is Connected.
    /// </summary>
    public class BraverelConnectStatusChangedEventArgs : EventArgs
    {
        private HostDriverConnectState _connectStatus;

        public BraverelConnectStatusChangedEventArgs(HostDriverConnectState newMode)
        {
            _connectStatus = newMode;
        }

        public BraverelConnectStatusChangedEventArgs()
        {
        }

        public HostDriverConnectState ConnectStatus
        {
            get { return _connectStatus; }
            set { _connectStatus = value; }
        }
    }

    /// <summary>
    /// There is no parameterless constructor, so a count is always supplied when the object is
    /// created.
    /// </summary>
    public class BraverelConnectAttemptEventArgs : EventArgs
    {
        public BraverelConnectAttemptEventArgs(int attemptCount_)
        {
            AttemptCount = attemptCount_;
        }

        public int AttemptCount { get; set; }
    }

    /// <summary>
    /// Extends the user-string arguments, so a handler gets both UserString and the database
    /// fields. Only a parameterless constructor exists, so every field starts at zero or null and
    /// is filled through the setters.
    /// </summary>
    public class BraverelDatabaseChangeEventArgs : BraverelUserStrEventArgs
    {
        private UInt32 _driver;
        private UInt32 _database;
        private UInt32 _index;
        private String _data;
        private int _flag;
        private UInt32 _workstation;

        public BraverelDatabaseChangeEventArgs()
        {
        }

        public UInt32 DriverNumber
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public UInt32 DatabaseNumber
        {
            get { return _database; }
            set { _database = value; }
        }

        public UInt32 DatabaseIndex
        {
            get { return _index; }
            set { _index = value; }
        }

        public String DatabaseValue
        {
            get { return _data; }
            set { _data = value; }
        }

        public int Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        public UInt32 Workstation
        {
            get { return _workstation; }
            set { _workstation = value; }
        }
    }

    /// <summary>
    /// Source is signed and Destination unsigned, matching how the GRD driver decodes lParam and
    /// wParam of a crosspoint request.
    /// </summary>
    public class BraverelCrosspointRequestEventArgs : EventArgs
    {
        private Int32 _source;
        private UInt32 _destination;

        public BraverelCrosspointRequestEventArgs()
        {
        }

        public BraverelCrosspointRequestEventArgs(Int32 source_, UInt32 destination_)
        {
            _source = source_;
            _destination = destination_;
        }

        public int Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public uint Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }
    }

    /// <summary>
    /// Pairs a slot number with its message text; the constructor takes the slot number first and
    /// the text second.
    /// </summary>
    public class BraverelSlotMessageEventArgs : EventArgs
    {
        private String _slotMessage;
        private UInt32 _slotNumber;

        public BraverelSlotMessageEventArgs()
        {
        }

        public BraverelSlotMessageEventArgs(UInt32 slotNumber_, String slotMessage_)
        {
            _slotMessage = slotMessage_;
            _slotNumber = slotNumber_;
        }

        public String Message
        {
            get { return _slotMessage; }
            set { _slotMessage = value; }
        }

        public UInt32 Slot
        {
            get { return _slotNumber; }
            set { _slotNumber = value; }
        }
    }

    /// <summary>
    /// Bundles a driver number, a workstation number and a TxRxNetMsgStatus as passed to the
    /// constructor; DeviceNumber exposes the driver value.
    /// </summary>
    public class BraverelClientTxRxNetMsgEventArgs : EventArgs
    {
        private UInt32 _driver;
        private UInt32 _workstation;
        private TxRxNetMsgStatus _state;

        public BraverelClientTxRxNetMsgEventArgs()
        {
        }

        public BraverelClientTxRxNetMsgEventArgs(UInt32 reportedDriver_,
                                             UInt32 reportedWorkstation_,
                                             TxRxNetMsgStatus reportedStatus_)
        {
            _driver = reportedDriver_;
            _workstation = reportedWorkstation_;
            _state = reportedStatus_;
        }

        public UInt32 DeviceNumber
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public UInt32 Workstation
        {
            get { return _workstation; }
            set { _workstation = value; }
        }

        public TxRxNetMsgStatus DeviceStatus
        {
            get { return _state; }
            set { _state = value; }
        }
    }

    /// <summary>
    /// Holds the same driver and workstation pair as the TxRx arguments, without a status.
    /// </summary>
    public class BraverelClientPktSerErrEventArgs : EventArgs
    {
        private UInt32 _driver;
        private UInt32 _workstation;

        public BraverelClientPktSerErrEventArgs()
        {
        }

        public BraverelClientPktSerErrEventArgs(UInt32 reportedDriver, UInt32 reportedWorkstation)
        {
            _driver = reportedDriver;
            _workstation = reportedWorkstation;
        }

        public UInt32 DeviceNumber
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public UInt32 Workstation
        {
            get { return _workstation; }
            set { _workstation = value; }
        }
    }

    /// <summary>
    /// Identifies a database entry by driver, database and index only. Unlike
    /// BraverelDatabaseChangeEventArgs, it carries no value, flag or workstation.
    /// </summary>
    public class BraverelClientDatabaseChangeEventArgs : EventArgs
    {
        private UInt32 _driver;
        private UInt32 _database;
        private UInt32 _index;

        public BraverelClientDatabaseChangeEventArgs()
        {
        }

        public UInt32 DriverNumber
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public UInt32 DatabaseNumber
        {
            get { return _database; }
            set { _database = value; }
        }

        public UInt32 DatabaseIndex
        {
            get { return _index; }
            set { _index = value; }
        }
    }

    /// <summary>
    /// Base for the client revertive arguments; RevertiveString holds the text given to the
    /// constructor or set later.
    /// </summary>
    public class BraverelClientRevertiveEventArgs : EventArgs
    {
        private String _clientstring;

        public BraverelClientRevertiveEventArgs()
        {
        }

        public BraverelClientRevertiveEventArgs(String clientMessage_)
        {
            _clientstring = clientMessage_;
        }

        public String RevertiveString
        {
            get { return _clientstring; }
            set { _clientstring = value; }
        }
    }

    /// <summary>
    /// Adds a driver number to the revertive string; the info, router and GPI revertive types
    /// derive from this class.
    /// </summary>
    public class BraverelSpecificClientEventArgs : BraverelClientRevertiveEventArgs
    {
        private uint _driver;

        public BraverelSpecificClientEventArgs()
        {
        }

        public uint DriverNumber
        {
            get { return _driver; }
            set { _driver = value; }
        }
    }

    /// <summary>
    /// Message is a separate field from the inherited RevertiveString, so the two can hold
    /// different text.
    /// </summary>
    public class BraverelInfoDriverClientRevertiveEventArgs : BraverelSpecificClientEventArgs
    {
        private uint _slotnumber;
        private string _message;

        public BraverelInfoDriverClientRevertiveEventArgs()
        {
        }

        public uint SlotNumber
        {
            get { return _slotnumber; }
            set { _slotnumber = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }

    /// <summary>
    /// Router revertive. Source is signed, matching BraverelCrosspointRequestEventArgs, and SourceName
    /// is stored next to the number.
    /// </summary>
    public class BraverelRouterClientRevertiveEventArgs : BraverelSpecificClientEventArgs
    {
        private Int32 _source;
        private UInt32 _destination;
        private string _sourcename;

        public BraverelRouterClientRevertiveEventArgs()
        {
        }

        public Int32 Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public uint Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        public string SourceName
        {
            get { return _sourcename; }
            set { _sourcename = value; }
        }
    }

    /// <summary>
    /// Index and Status stay at 0 and false until they are set.
    /// </summary>
    public class BraverelGpiClientRevertiveEventArgs : BraverelSpecificClientEventArgs
    {
        private UInt32 _index;
        private bool _status;

        public BraverelGpiClientRevertiveEventArgs()
        {
        }

        public UInt32 Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public bool Status
        {
            get { return _status; }
            set { _status = value; }
        }
    }
    #endregion
}
