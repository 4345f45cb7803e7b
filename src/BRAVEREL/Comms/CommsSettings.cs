/*
 * Holds persisted connection settings for serial, TCP and UDP links, and validates the host in one
 * shared base class. The base SetHost runs from the host constructor and from the base Host
 * setter, and it branches on the object's runtime type. For network types it checks the host,
 * splits off any ':port' suffix and resolves the name to decide whether it points at this machine.
 * For serial types it matches the host against the system's port names. Derived Host setters
 * filter their input before passing it to the base, and equality adds each subclass's own fields
 * to the shared host, buffer and timeout checks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Linq;

using Braverel.XML;

namespace Braverel.Comms {
    /// <summary>
    /// Base settings class for the defining the different types
    /// of BRAVEREL Comms objects
    /// </summary>
    public abstract class CommsSettings : PersistedXML {
        /// <summary>
        /// Written only by the TCP/UDP branch of SetHost, so serial settings keep the default
        /// false.
        /// </summary>
        private bool _hostIsLocalMachine;
        /// <summary>
        /// Decides whether Equals also compares Name; the receiving object's value is the one
        /// consulted.
        /// </summary>
        private CommsSettingsCompareCriteria _compareCriteria;
        /// <summary>
        /// Protected so the TCP and UDP constructors that take only a reconnect interval can set it
        /// without a host.
        /// </summary>
        protected uint _autoReconnectSeconds;

        private String _name = String.Empty;
        private String _host = String.Empty;
        /// <summary>
        /// Defaults that apply until a setter or deserialization replaces them.
        /// </summary>
        private Int32 _writeTimeout = 500;
        private Int32 _readTimeout = 500;
        private Int32 _bufferSize = 1024;
        private UInt32 _cpuMilliseconds = 1;

        protected CommsSettings() {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host_">The hostname or IPv4 address of the comms object</param>
        public CommsSettings(String host_) {
            // SetHost signals failure through _host instead of throwing. Null means the network
            // host failed the IP check, and empty means DNS reported an unknown host or no system
            // serial port matched. The checks below turn both cases into exceptions, so a
            // constructed object always has a non-empty host.
            SetHost(host_);

            if (_host == null)
                throw new Exception("Invalid host name: " + host_);

            if (_host.Length == 0)
                throw new Exception("No such host is known by class " + this.GetType().ToString());
        }

        /// <summary>
        /// Set the host, if the settings object is a TCP type settings,
        /// encompassing TCP and UDP class, it attempts to resolve the IP addres.
        /// If the host cannot be resolved, the host is set to ServerOffline.
        /// If the settings object is a serial object, a check is made to see if
        /// the serial port format is valid.
        /// </summary>
        /// <param name="host_"></param>
        private void SetHost(String host_) {
            // The is-checks below see the derived runtime type even when called from the base
            // constructor, because the object is already of that type.
            _host = host_;
            if (this is CommsTCPSettings || this is CommsUDPSettings) {
                if (!CommsUtils.IsValidIPAddress(_host)) {
                    // Null, not empty, so the constructor can tell an invalid address apart from
                    // an unresolvable one.
                    _host = null;
                    return;
                }

                // Splits a 'host:port' form. For example, 'H:502' sets Port to 502 and keeps 'H'.
                // A non-numeric suffix leaves Port unchanged but is still cut off. In the (host,
                // port) constructors, the derived body assigns _port afterwards and overrides a
                // parsed port.
                Int32 idx = _host.IndexOf(':');
                if (idx > -1) {
                    String portStr = _host.Substring(idx + 1);
                    Int32 port = 0;
                    if (Int32.TryParse(portStr, out port)) {
                        if (this is CommsTCPSettings)
                            ((CommsTCPSettings)this).Port = port;
                        else
                            ((CommsUDPSettings)this).Port = port;
                    }
                    _host = _host.Substring(0, idx);
                }
                try {
                    // Loopback names are recognised by text, with no DNS lookup.
                    if (_host.StartsWith("127.0.0.") || _host.ToLower().Equals("localhost")) {
                        _hostIsLocalMachine = true;
                    } else {
                        // Collects this machine's own addresses to compare against the target.
                        IPHostEntry localEntry = Dns.GetHostEntry(Dns.GetHostName()); // This system ip info
                        IPAddress serverAddress = null;
                        // A literal address is compared directly; otherwise the name is resolved
                        // and any shared address marks the host as local.
                        if (IPAddress.TryParse(_host, out serverAddress)) {
                            _hostIsLocalMachine = localEntry.AddressList.Any(x => x.Equals(serverAddress));
                        } else {
                            IPHostEntry hostEntry = Dns.GetHostEntry(_host);
                            _hostIsLocalMachine = localEntry.AddressList.Any(x => hostEntry.AddressList.Any(y => x.Equals(y)));
                        }
                    }
                } catch (SocketException e) {
                    // Only an unknown-host failure, matched by its error code, clears the host
                    // to empty. Every other socket error propagates to the caller.
                    if (e.SocketErrorCode == SocketError.HostNotFound) {
                        _host = String.Empty;
                    } else
                        throw e;
                }
            } else if (this is CommsSerialSettings) {
                bool isFound = false;
                string composite = String.Empty;
                Int32 num;
                // A purely numeric host is also tried as 'COM' plus the number. For example, '5'
                // becomes 'COM5' when the system lists that port.
                if (Int32.TryParse(_host, out num)) {
                    composite = "COM" + _host;
                } else {
                    composite = _host;
                }
                foreach (string sPort in CommsSerialSettings.SystemSerialPorts) {
                    // An exact match keeps the host as given; only the composite match rewrites
                    // it.
                    isFound = sPort.Equals(_host);
                    if (!isFound && composite.Length > 0) {
                        isFound = sPort.Equals(composite);
                        if (isFound)
                            _host = composite;
                    }
                    if (isFound)
                        break;
                }
                // An empty host here makes the constructor throw.
                if (!isFound) _host = String.Empty;
            }
        }

        /// <summary>
        /// Returns the bare host; the TCP and UDP overrides append the port.
        /// </summary>
        public override string ToString() {
            if (_host.Length != 0)
                return _host;
            else
                return "CommsSettings (Unassigned host)";

        }
        /// <summary>
        /// Name is compared only after the other fields already match, and only when this object's
        /// criteria include it. CpuMilliseconds, AutoReconnectSeconds and CompareCriteria never
        /// take part.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is CommsSettings) {
                Boolean retval = ((CommsSettings)obj).Host.Equals(_host);
                retval &= _bufferSize.Equals(((CommsSettings)obj).BufferSize);
                retval &= _readTimeout.Equals(((CommsSettings)obj).ReadTimeout);
                retval &= _writeTimeout.Equals(((CommsSettings)obj).WriteTimeout);
                if (retval && _compareCriteria == CommsSettingsCompareCriteria.IncludeName) {
                    retval &= ((CommsSettings)obj).Name.Equals(_name);
                }
                return retval;
            }

            return false;
        }

        public override int GetHashCode() {
            // Leaves out Name and the subclass fields, so objects that Equals treats as equal
            // still produce the same hash.
            return (_host ?? String.Empty).GetHashCode() ^ _bufferSize ^ _readTimeout ^ _writeTimeout;
        }

        [XmlIgnore()]
        public virtual bool IsValid {
            // True once SetHost has produced a non-empty host.
            get { return _host.Length > 0; }
        }

        [XmlIgnore()]
        public bool HostIsLocalMachine {
            get { return _hostIsLocalMachine; }
        }

        [XmlAttribute("bsize")]
        public Int32 BufferSize {
            get { return _bufferSize; }
            // Zero and negative sizes are ignored, and the previous value stays.
            set { if (value != _bufferSize && value > 0) _bufferSize = value; }
        }

        [XmlAttribute("host")]
        public virtual String Host {
            get { return _host; }
            // Runs the full SetHost validation, so an assignment can change the host, the port and
            // HostIsLocalMachine together.
            set { this.SetHost(value); }
        }

        [XmlAttribute("wto")]
        public Int32 WriteTimeout {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        [XmlAttribute("rto")]
        public Int32 ReadTimeout {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        [XmlAttribute("nme")]
        public String Name {
            get { return _name; }
            set { _name = value; }
        }

        [XmlAttribute("cmp")]
        public CommsSettingsCompareCriteria CompareCriteria {
            get { return _compareCriteria; }
            set { _compareCriteria = value; }
        }

        /// <summary>
        /// See remarks for the InternalTimeSpan class
        /// </summary>
        [XmlAttribute("cpu")]
        public UInt32 CpuMilliseconds {
            get { return _cpuMilliseconds; }
            // Zero is ignored, so this property keeps the value at least 1.
            set { if (value != _cpuMilliseconds && value > 0) _cpuMilliseconds = value; }
        }

        [XmlAttribute("cpug2")]
        public UInt32 CpuMilliseconds2 {
            // Reads and writes the same field as CpuMilliseconds but accepts zero. Both are
            // serialized under separate attributes, so deserialization writes the field through
            // each of them.
            get { return this._cpuMilliseconds; }
            set {
                if (value != this._cpuMilliseconds) {
                    this._cpuMilliseconds = value;
                }
            }
        }

        [XmlAttribute("recon")]
        public UInt32 AutoReconnectSeconds {
            // Not used by Equals or GetHashCode.
            get { return this._autoReconnectSeconds; }
            set { this._autoReconnectSeconds = value; }
        }
    }

    /// <summary>
    /// Adds line parameters to the base settings; by default these are 9600 baud, eight data bits
    /// and one stop bit.
    /// </summary>
    public class CommsSerialSettings : CommsSettings {
        private Parity _parity;
        private Handshake _handShake;
        private StopBits _stopBits = StopBits.One;
        private DataBit _dataBits = DataBit.Eight;
        private int _baudrate = 9600;

        public CommsSerialSettings()
            : base() {
        }

        public CommsSerialSettings(String host_)
            : base(host_) {
        }

        /// <summary>
        /// Requires both the base match and the same serial type, then compares all five line
        /// parameters.
        /// </summary>
        public override bool Equals(Object obj) {
            if (base.Equals(obj)) {
                if (obj is CommsSerialSettings) {
                    bool retval = ((CommsSerialSettings)obj).Baudrate.Equals(_baudrate);
                    retval &= ((CommsSerialSettings)obj).DataBits.Equals(_dataBits);
                    retval &= ((CommsSerialSettings)obj).HandShake.Equals(_handShake);
                    retval &= ((CommsSerialSettings)obj).Parity.Equals(_parity);
                    retval &= ((CommsSerialSettings)obj).StopBits.Equals(_stopBits);
                    return retval;
                }
            }

            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        [XmlAttribute("host")]
        public override string Host {
            get {
                return base.Host;
            }
            set {
                // Matches the value case-insensitively against system port names and stores the
                // system's spelling. For example, 'com3' becomes 'COM3' when COM3 exists. A value
                // that matches no port, including a bare number, leaves the host unchanged. Unlike
                // the constructor path, this setter never expands a numeric host to a 'COM' name.
                foreach (string portName in SystemSerialPorts) {
                    if (portName.ToLower().Equals(value.ToLower())) {
                        base.Host = portName;
                        return;
                    }
                }
            }
        }

        [XmlAttribute("pty")]
        public Parity Parity {
            get { return _parity; }
            set { _parity = value; }
        }

        [XmlAttribute("sb")]
        public StopBits StopBits {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        [XmlAttribute("db")]
        public DataBit DataBits {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        [XmlAttribute("br")]
        public Int32 Baudrate {
            get { return _baudrate; }
            set { _baudrate = value; }
        }

        [XmlAttribute("hs")]
        public Handshake HandShake {
            get { return _handShake; }
            set { _handShake = value; }
        }

        [XmlIgnore()]
        public static Int32 NextFreeSerialPortIndex {
            get {
                // Counts positions in the GetPortNames result, so the index refers to that array,
                // not to a port number. For example, with COM1 busy and COM3 free, it returns 1.
                int i = -1;
                foreach (string portName in SerialPort.GetPortNames()) {
                    i++;
                    try {
                        SerialPort sp = new SerialPort(portName);
                        // A port counts as free only if it can actually be opened; any exception
                        // marks it busy.
                        sp.Open();
                        sp.Close();
                        return i;
                    } catch (Exception) {
                        continue;
                    }
                }

                // No port could be opened.
                return -1;
            }
        }

        [XmlIgnore()]
        public static System.Collections.Generic.List<String> AvailableSerialPorts {
            get {
                List<String> PortNameList = new System.Collections.Generic.List<string>();
                // Filters by a trial open just like NextFreeSerialPortIndex, but collects every
                // port that opens.
                foreach (string portName in SerialPort.GetPortNames()) {
                    try {
                        SerialPort sp = new SerialPort(portName);
                        sp.Open();
                        sp.Close();
                        PortNameList.Add(portName);
                    } catch (Exception) {
                        continue;
                    }
                }

                return PortNameList;
            }
        }

        [XmlIgnore()]
        public static System.Collections.Generic.List<String> SystemSerialPorts {
            get {
                // Builds a new list of every reported name on each call, without opening any port.
                List<String> PortNameList = new System.Collections.Generic.List<string>();
                foreach (string name in SerialPort.GetPortNames())
                    PortNameList.Add(name);

                return PortNameList;
            }
        }
    }

    /// <summary>
    /// Adds a port and a Nagle flag to the network host handling in the base class; the Nagle flag
    /// defaults to true.
    /// </summary>
    public class CommsTCPSettings : CommsSettings {
        private Int32 _port;
        private Boolean _useNagleAlgorithim = true;

        public CommsTCPSettings()
            : base() {
        }

        /// <summary>
        /// Chains to the parameterless base constructor, so the host stays empty and IsValid is
        /// false until Host is set.
        /// </summary>
        public CommsTCPSettings(UInt32 autoRecconectSeconds_) {
            _autoReconnectSeconds = autoRecconectSeconds_;
        }

        public CommsTCPSettings(String host_)
            : base(host_) {
        }

        public CommsTCPSettings(String host_, Int32 port_)
            : base(host_) {
            _port = port_;
        }

        public CommsTCPSettings(String host_, Int32 port_, UInt32 autoRecconectSeconds_)
            : base(host_) {
            _port = port_;
            _autoReconnectSeconds = autoRecconectSeconds_;
        }

        public CommsTCPSettings(String host_, Int32 port_, UInt32 autoRecconectSeconds_, Boolean useNagleAlgorithim_)
            : base(host_) {
            _port = port_;
            _autoReconnectSeconds = autoRecconectSeconds_;
            _useNagleAlgorithim = useNagleAlgorithim_;
        }

        public override String ToString() {
            String retval = base.ToString();
            // A port of zero or less is left out of the text.
            if (_port > 0) retval += ":" + _port.ToString();

            return retval;
        }

        public override bool Equals(Object obj) {
            if (base.Equals(obj)) {
                if (obj is CommsTCPSettings) {
                    // An object of another settings type, such as UDP, never equals TCP settings
                    // even with the same host and port.
                    return ((CommsTCPSettings)obj).Port.Equals(_port);
                }
            }

            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        [XmlAttribute("host")]
        public override String Host {
            get {
                return base.Host;
            }
            set {
                // A value that fails the check is dropped silently, and the previous host is kept.
                if (CommsUtils.IsValidIPAddress(value)) {
                    base.Host = value;
                }
            }
        }

        [XmlIgnore()]
        public override bool IsValid {
            // The host alone is not enough; a positive port is also required.
            get { return base.IsValid && _port > 0; }
        }

        [XmlAttribute("port")]
        public Int32 Port {
            get { return _port; }
            set { _port = value; }
        }

        [XmlAttribute("nagle")]
        public Boolean UseNagleAlgorithim {
            get { return _useNagleAlgorithim; }
            set { _useNagleAlgorithim = value; }
        }
    }

    /// <summary>
    /// Network settings that also carry the address family and socket type; these are not part of
    /// equality.
    /// </summary>
    public class CommsUDPSettings : CommsSettings {
        private Int32 _port;
        private AddressFamily _addressFamily = AddressFamily.InterNetwork;
        private SocketType _socketType = SocketType.Dgram;

        public CommsUDPSettings()
            : base() {
        }

        /// <summary>
        /// Leaves the host empty, like the matching TCP constructor.
        /// </summary>
        public CommsUDPSettings(UInt32 autoRecconectSeconds_) {
            _autoReconnectSeconds = autoRecconectSeconds_;
        }

        public CommsUDPSettings(String host_)
            : base(host_) {
        }

        public CommsUDPSettings(String host_, Int32 port_)
            : base(host_) {
            _port = port_;
        }

        public CommsUDPSettings(String host_, Int32 port_, UInt32 autoRecconectSeconds_)
            : base(host_) {
            _port = port_;
            _autoReconnectSeconds = autoRecconectSeconds_;
        }

        public CommsUDPSettings(String host_, Int32 port_, UInt32 autoRecconectSeconds_, AddressFamily addressFamily_, SocketType socketType_)
            : base(host_) {
            _port = port_;
            _autoReconnectSeconds = autoRecconectSeconds_;
            _addressFamily = addressFamily_;
            _socketType = socketType_;
        }

        public override String ToString() {
            String retval = base.ToString();
            if (_port > 0) retval += ":" + _port.ToString();

            return retval;
        }

        public override bool Equals(Object obj) {
            if (base.Equals(obj)) {
                if (obj is CommsUDPSettings) {
                    // Only the port is compared beyond the base fields; address family and socket
                    // type are ignored.
                    return ((CommsUDPSettings)obj).Port.Equals(_port);
                }
            }

            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        [XmlAttribute("host")]
        public override String Host {
            get {
                return base.Host;
            }
            set {
                // As with TCP, a value that fails the check leaves the current host in place.
                if (CommsUtils.IsValidIPAddress(value)) {
                    base.Host = value;
                }
            }
        }

        [XmlIgnore()]
        public override bool IsValid {
            // Valid only with a non-empty host and a positive port.
            get { return base.IsValid && _port > 0; }
        }

        [XmlAttribute("port")]
        public Int32 Port {
            get { return _port; }
            set { _port = value; }
        }

        [XmlAttribute("stype")]
        public SocketType SocketType {
            get { return _socketType; }
            set { _socketType = value; }
        }

        [XmlAttribute("afam")]
        public AddressFamily AddressFamily {
            get { return _addressFamily; }
            set { _addressFamily = value; }
        }
    }
}
