/*
 * Builds and parses the space-separated text commands sent over the network. Each concrete message
 * stores its own fields and passes them in order to the protected AssembleCommand, which joins the
 * command name, the device number, those fields and the workstation number. StringToMessage goes
 * the other way. It splits a text command and finds the NetworkMessageType from the short name.
 * AreValidParameters then checks the arguments against the pattern from GetParams, and the
 * matching subclass is constructed. GetNWMType and GetFriendlyPropertyNames map description
 * strings to types and types to display labels.
 */
using System;
using System.Linq;

namespace BRAVEREL
{
    /// <summary>
    /// Subclasses pass a description and a short command name to the base constructor and set _type
    /// themselves.
    /// </summary>
    public abstract class BraverelNetworkMessage
    {
        private string _description = string.Empty;
        private string _commandName = string.Empty;
        /// <summary>
        /// _type keeps this InfoWrite default unless a derived constructor assigns it; both Type
        /// and the instance GetParams read it.
        /// </summary>
        protected NetworkMessageType _type = NetworkMessageType.InfoWrite;
        private uint _deviceNumber;
        private uint _workstationNumber;
        private GarlaTix.BRAVEREL.HostDriverType _hostDriverType;
        /// <summary>
        /// _networkMessage is null until AssembleCommand first runs, and each call overwrites it
        /// with the newest text.
        /// </summary>
        private string _networkMessage;

        /// <summary>
        /// These arrays hold the same description strings that GetNWMType accepts, grouped by the
        /// first letter that the constructor maps to a host driver type.
        /// </summary>
        public static string[] IDCommands = { "Info Write", "Info Poll", "Info Query", "Info Lock" };
        public static string[] GRDCommands = { "Router Modify", "Router Crosspoint", "Router Poll", "Router Query", "Router Lock" };
        public static string[] GPICommands = { "GPI Set", "GPI Poll", "GPI Query", "GPI Lock" };

        public abstract string AssembleCommand();

        public BraverelNetworkMessage(string description_, 
                                  string commandName_,
                                  uint deviceNumber_,
                                  uint workstationNumber_)
        {
            _description       = description_;
            _commandName       = commandName_;
            _deviceNumber      = deviceNumber_;
            _workstationNumber = workstationNumber_;

            // The host driver type comes only from the first letter of the description. "GPI Set"
            // gives Gpid, "Router Poll" gives Grd and "Info Query" gives Id. Any other first
            // letter leaves the enum default, and an empty description throws
            // IndexOutOfRangeException.
            switch (description_[0])
            {
                case 'I': _hostDriverType = GarlaTix.BRAVEREL.HostDriverType.Id;  break;
                case 'G': _hostDriverType = GarlaTix.BRAVEREL.HostDriverType.Gpid; break;
                case 'R': _hostDriverType = GarlaTix.BRAVEREL.HostDriverType.Grd;  break;
            }
        }

        /// <summary>
        /// Checks a parsed command in which element 0 is the short name string and element 1 is the
        /// device number as a uint. It returns the pattern from GetParams when the count and the
        /// types of the remaining elements fit that pattern, and InvalidRequest otherwise.
        /// includesWorkstation_ reports whether one extra trailing element is present to be read as
        /// the workstation number.
        /// </summary>
        private static NetworkCommandParams AreValidParameters(NetworkMessageType type_, out bool includesWorkstation_, params object[] parameters_)
        {
            includesWorkstation_ = false;

            // Must have at least two parameters, since we know the rest are in pairs there must be an odd number
            if (parameters_.Length > 2 && (parameters_[0] is string && parameters_[1] is uint))
            {
                NetworkCommandParams commandParams_ = GetParams(type_);

                // Do quick check to see if number of params matches
                int numParamsRequired = commandParams_.ToString().Length + 2;
                // numParamsRequired is the length of the pattern's enum name plus two, for the
                // short name and the device number. So su needs 4 elements, uub 5 and uusb 6, and
                // exactly one more element means the last one is the workstation. InvalidRequest
                // has no switch case, so it stays invalid whatever the count.
                includesWorkstation_ = parameters_.Length == (numParamsRequired + 1);

                // uuS is also accepted with four elements, which is a crosspoint with neither mask
                // nor workstation.
                if (parameters_.Length == numParamsRequired ||
                    parameters_.Length == numParamsRequired + 1 ||
                    (4 == parameters_.Length && commandParams_ == NetworkCommandParams.uuS))
                {
                    switch (commandParams_)
                    {
                        case NetworkCommandParams.su:
                            if ((parameters_[2] is string && parameters_[3] is uint)) return commandParams_;
                            break;

                        // The 0-or-1 checks in ub, uub and uusb are there because StringToMessage
                        // compares that value with 1 to get the constructor's bool. Any other
                        // number is refused here rather than read as false.
                        case NetworkCommandParams.ub:
                            if ((parameters_[2] is uint && parameters_[3] is uint))
                            {
                                // Must be 1 or 0 to toggle the boolean
                                if ((uint)parameters_[3] == 0 || (uint)parameters_[3] == 1) return commandParams_;
                            }
                            break;

                        case NetworkCommandParams.uusb:
                            if ((parameters_[2] is uint && parameters_[3] is uint && parameters_[4] is string && parameters_[5] is uint))
                            {
                                // Must be 1 or 0 to toggle the boolean
                                if ((uint)parameters_[5] == 0 || (uint)parameters_[5] == 1) return commandParams_;
                            }
                            break;

                        case NetworkCommandParams.uu:
                            if ((parameters_[2] is uint && parameters_[3] is uint)) return commandParams_;
                            break;

                        case NetworkCommandParams.uub:
                            if ((parameters_[2] is uint && parameters_[3] is uint && parameters_[4] is uint))
                            {
                                // Must be 1 or 0 to toggle the boolean
                                if ((uint)parameters_[4] == 0 || (uint)parameters_[4] == 1) return commandParams_;
                            }
                            break;

                        // With five elements, the fifth is either a string mask or a uint
                        // workstation. With six, includesWorkstation_ is already true from the
                        // count, and a string fifth element is the mask. Example: "RC 1 2 3 7" has
                        // four uints after the name, so 7 is taken as the workstation.
                        case NetworkCommandParams.uuS:
                            if ((parameters_[2] is uint && parameters_[3] is uint))
                            {
                                if (parameters_.Length > 4)
                                {
                                    if (parameters_[4] is string) return commandParams_;
                                    if (parameters_[4] is uint)
                                    {
                                        includesWorkstation_ = true;
                                        return commandParams_;
                                    }
                                }
                                else
                                {
                                    return commandParams_;
                                }
                            }
                            break;
                    }
                }
            }

            return NetworkCommandParams.InvalidRequest;
        }

        /// <summary>
        /// Builds the wire text and also stores it in _networkMessage. Bools become 1 or 0, strings
        /// are wrapped in single quotes unless already wrapped, and any other value uses ToString.
        /// Example: GpiSetMessage(3, 5, true, 2) gives "GS 3 5 1 2", and InfoWriteMessage(1,
        /// "hello", 4, 7) gives "IW 1 'hello' 4 7".
        /// </summary>
        protected string AssembleCommand(params object[] parameters_)
        {
            _networkMessage = _commandName + " " + _deviceNumber.ToString();

            // boolValue holds a converted bool for the current element only. It is cleared once
            // appended, so the next element takes the non-bool path.
            int? boolValue = null; // - nullable type

            foreach (object element in parameters_)
            {
                // Convert true or false to 1 or 0
                if (element is bool) boolValue = ((bool)element) ? 1 : 0;

                if (!boolValue.HasValue)
                {
                    string parameter = string.Empty;

                    // Quote the string
                    if (element is string)
                    {
                        parameter = (string)element;

                        // Ensure parameter starts with a ' and ends with a ' (it might already)
                        if (!parameter.StartsWith("'"))
                            parameter = "'" + parameter;

                        // A lone "'" both starts and ends with a quote, so the length check adds
                        // the closing quote and yields "''". An empty string also ends up as "''".
                        if (!parameter.EndsWith("'") || (parameter.Length == 1))
                            parameter = parameter + "'";
                    }
                    else
                    {
                        parameter = element.ToString();
                    }

                    _networkMessage = _networkMessage + " " + parameter;
                }
                else
                {
                    _networkMessage = _networkMessage + " " + boolValue.ToString();
                    boolValue = null;
                }
            }

            // The workstation number always comes last, which is where StringToMessage looks for
            // it when one extra element is present.
            _networkMessage = _networkMessage + " " + _workstationNumber.ToString();

            return _networkMessage;
        }

        /// <summary>
        /// Example: an Info Poll message shows as "Info Poll Command".
        /// </summary>
        public override string ToString()
        {
            return _description + " Command";
        }

        #region Static Functions...
        /// <summary>
        /// Reads the _type set by the subclass constructor.
        /// </summary>
        public NetworkCommandParams GetParams()
        {
            return GetParams(_type);
        }

        /// <summary>
        /// Every type not listed, including the poll and query kinds, gets uu. The three lock types
        /// share uub.
        /// </summary>
        public static NetworkCommandParams GetParams(NetworkMessageType type_)
        {
            switch (type_)
            {
                case NetworkMessageType.Unknown:            return NetworkCommandParams.InvalidRequest;

                case NetworkMessageType.InfoLock:
                case NetworkMessageType.RouterLock:
                case NetworkMessageType.GPILock:            return NetworkCommandParams.uub;

                case NetworkMessageType.GPISet:             return NetworkCommandParams.ub;

                case NetworkMessageType.InfoWrite:          return NetworkCommandParams.su;

                case NetworkMessageType.RouterCrosspoint:   return NetworkCommandParams.uuS;

                case NetworkMessageType.RouterModify:       return NetworkCommandParams.uusb;

                default:                                    return NetworkCommandParams.uu;
            }
        }

        /// <summary>
        /// Accepts the description strings held in IDCommands, GRDCommands and GPICommands.
        /// Matching is exact and case-sensitive, and anything else, null included, gives Unknown.
        /// </summary>
        public static NetworkMessageType GetNWMType(string command_)
        {
            switch (command_)
            {
                case "Info Write":      return NetworkMessageType.InfoWrite;
                case "Info Poll":       return NetworkMessageType.InfoPoll;
                case "Info Query":      return NetworkMessageType.InfoQuery;
                case "Info Lock":       return NetworkMessageType.InfoLock;

                case "Router Modify":   return NetworkMessageType.RouterModify;
                case "Router Crosspoint": return NetworkMessageType.RouterCrosspoint;
                case "Router Poll":     return NetworkMessageType.RouterPoll;
                case "Router Query":    return NetworkMessageType.RouterQuery;
                case "Router Lock":     return NetworkMessageType.RouterLock;

                case "GPI Set":         return NetworkMessageType.GPISet;
                case "GPI Poll":        return NetworkMessageType.GPIPoll;
                case "GPI Query":       return NetworkMessageType.GPIQuery;
                case "GPI Lock":        return NetworkMessageType.GPILock;

                default:                return NetworkMessageType.Unknown;
            }
        }

        /// <summary>
        /// Parses a command such as "RC 1 2 3 ',abc'" into a message object. It returns null when
        /// the text has fewer than four elements, an unknown short name, arguments rejected by
        /// AreValidParameters, a workstation of 0, or a value of the wrong type for the
        /// constructor. The workstation comes from a trailing extra element or, without one, from
        /// BRAVERELUtilities.GetWorkstation().
        /// </summary>
        public static BraverelNetworkMessage StringToMessage(string command_)
        {
            string innerString_ = string.Empty;

            // Check for strings in message
            if (command_.Contains('\''))
            {
                int firstQuoteIndex_ = command_.IndexOf('\'');
                int lastQuoteIndex_ = command_.LastIndexOf('\'');

                // Everything from the first quote to the last is one string argument, so spaces
                // inside it survive the split below. It is swapped for a fixed marker token before
                // splitting and put back afterwards.
                if (firstQuoteIndex_ > -1 && lastQuoteIndex_ > firstQuoteIndex_)
                {
                    innerString_ = command_.Substring(firstQuoteIndex_);
                    innerString_ = innerString_.Substring(0, innerString_.LastIndexOf('\'') + 1);

                    command_ = command_.Replace(innerString_, "8fa4d6a8-3c82-403c-9ea9-a65877c8b8ca");
                    // The quotes are stripped; the element at the marker's place is the string.
                    innerString_ = innerString_.Trim('\'');
                }
            }

            string[] commandElems_ = command_.Split(' ');

            int index_ = 0;
            int stringIndex_ = -1;

            // Only the first element equal to the marker is replaced. stringIndex_ stays -1 when
            // there is no such element, for example when the quoted part was joined to other text
            // with no space.
            for (index_ = 0; index_ < commandElems_.Length; index_++)
            {
                if (commandElems_[index_].Equals("8fa4d6a8-3c82-403c-9ea9-a65877c8b8ca"))
                {
                    commandElems_[index_] = innerString_;
                    stringIndex_ = index_;
                    break;
                }
            }

            // Four elements are the minimum: the short name, the device number and two arguments.
            if (commandElems_.Length > 3)
            {
                string shortType_ = string.Empty;
                NetworkMessageType nwmType_ = NetworkMessageType.Unknown;

                // Each type's short name is the first letter and the last capital of its enum name.
                // RouterCrosspoint gives RC and GPISet gives GS. This depends on the enum order
                // from InfoWrite to GPILock.
                for (NetworkMessageType nwmType = NetworkMessageType.InfoWrite; nwmType <= NetworkMessageType.GPILock; nwmType = nwmType + 1)
                {
                    shortType_ = nwmType.ToString().Substring(0, 1) + nwmType.ToString().Last(char.IsUpper);

                    if (shortType_.Equals(commandElems_[0]))
                    {
                        nwmType_ = nwmType;
                        break;
                    }
                }

                // This test relies on Unknown having a lower enum value than every type the loop
                // can match. With no match, nwmType_ stays Unknown and null is returned.
                if (nwmType_ > NetworkMessageType.Unknown)
                {
                    // parameters_ mirrors commandElems_ one to one, so element 0 is the short name
                    // and element 1 the device number.
                    object[] parameters_ = new object[commandElems_.Length];

                    index_ = -1;

                    foreach (string elem in commandElems_)
                    {
                        uint value_ = 0;

                        // Check for string
                        if (index_ + 1 == stringIndex_)
                        {
                            // The quoted argument stays a string even when it looks numeric, so a
                            // message of '42' is not parsed as a uint.
                            parameters_[++index_] = elem;
                            continue;
                        }

                        // Other elements become a uint when they parse, or stay strings otherwise,
                        // like the short name at element 0. A negative number stays a string and
                        // then fails the type checks.
                        if (uint.TryParse(elem, out value_))
                        {
                            parameters_[++index_] = value_;
                            continue;
                        }

                        // Just add as-is
                        parameters_[++index_] = elem;
                    }

                    bool includesWorkstation_ = false;

                    NetworkCommandParams paramCheck_ = AreValidParameters(nwmType_, out includesWorkstation_, parameters_);

                    if (paramCheck_ != NetworkCommandParams.InvalidRequest)
                    {
                        uint workstationNumber_ = 0;

                        try
                        {
                            // An InvalidCastException when reading the trailing element leaves
                            // workstationNumber_ at 0. That gives null, just as GetWorkstation
                            // returning 0 does.
                            workstationNumber_ = includesWorkstation_ ? (uint)parameters_[parameters_.Length - 1] : BRAVERELUtilities.GetWorkstation();
                        }
                        catch (InvalidCastException)
                        {
                        }

                        if (workstationNumber_ > 0)
                        {
                            try
                            {
                                // Flag arguments arrive as 0 or 1, already limited by
                                // AreValidParameters, and become true only when equal to 1.
                                // Example: "GS 3 5 1" gives GpiSetMessage(3, 5, true,
                                // workstation). A failed cast is caught and falls through to null.
                                switch (nwmType_)
                                {
                                    case NetworkMessageType.GPILock: return new GPILockMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], 1 == (uint)parameters_[4], workstationNumber_);
                                    case NetworkMessageType.GPIPoll: return new GPIPollMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                    case NetworkMessageType.GPIQuery: return new GPIQueryMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                    case NetworkMessageType.GPISet: return new GpiSetMessage((uint)parameters_[1], (uint)parameters_[2], 1 == (uint)parameters_[3], workstationNumber_);
                                    case NetworkMessageType.InfoLock: return new InfoLockMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], (uint)parameters_[4] == 1, workstationNumber_);
                                    case NetworkMessageType.InfoPoll: return new InfoPollMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                    case NetworkMessageType.InfoQuery: return new InfoQueryMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                    case NetworkMessageType.InfoWrite: return new InfoWriteMessage((uint)parameters_[1], (string)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                    // A string fifth element is the mask; otherwise the
                                    // four-argument constructor supplies its default mask.
                                    // Example: "RC 1 2 3 ',abc'" passes ",abc" here, and the
                                    // constructor turns it back into "',abc'".
                                    case NetworkMessageType.RouterCrosspoint: return (parameters_.Length > 4 && parameters_[4] is string) ? new RouterCrosspointMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], (string)parameters_[4], workstationNumber_) : new RouterCrosspointMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                    case NetworkMessageType.RouterLock: return new RouterLockMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], 1 == (uint)parameters_[4], workstationNumber_);
                                    case NetworkMessageType.RouterModify: return new RouterModifyMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], (string)parameters_[4], 1 == (uint)parameters_[5], workstationNumber_);
                                    case NetworkMessageType.RouterPoll: return new RouterPollMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                    case NetworkMessageType.RouterQuery: return new RouterQueryMessage((uint)parameters_[1], (uint)parameters_[2], (uint)parameters_[3], workstationNumber_);
                                }
                            }

                            catch (InvalidCastException)
                            {
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region Property Functions...

        public string CommandName
        {
            get { return _commandName; }
        }

        public uint DeviceNumber
        {
            get { return _deviceNumber; }
        }

        public uint WorkstationNumber
        {
            get { return _workstationNumber; }
        }

        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Set only in the constructor, from the description's first letter.
        /// </summary>
        public GarlaTix.BRAVEREL.HostDriverType HostDriverType
        {
            get { return _hostDriverType; }
        }

        public string NetworkMessage
        {
            get { return _networkMessage; }
        }

        public NetworkMessageType Type
        {
            get { return _type; }
        }

        #endregion

        /// <summary>
        /// Returns display labels for the fields of each message type. Labels that a type does not
        /// set are left as the new object holds them, and Unknown returns null.
        /// </summary>
        public static BraverelNWMFriendlyPropertyNames GetFriendlyPropertyNames(NetworkMessageType type_)
        {
            BraverelNWMFriendlyPropertyNames names_ = new BraverelNWMFriendlyPropertyNames();

            switch (type_)
            {
                case NetworkMessageType.GPILock:    names_.BooleanFriendlyName = "Lock";
                                                    names_.Uint1FriendlyName     = "First GPI";
                                                    names_.Uint2FriendlyName     = "Last GPI";
                                                    return names_;

                case NetworkMessageType.GPIPoll:
                case NetworkMessageType.GPIQuery:   names_.Uint1FriendlyName     = "First GPI";
                                                    names_.Uint2FriendlyName     = "Last GPI";
                                                    return names_;

                case NetworkMessageType.GPISet:     names_.BooleanFriendlyName = "Enabled";
                                                    names_.Uint1FriendlyName     = "GPI Number";
                                                    return names_;

                case NetworkMessageType.InfoLock:   names_.BooleanFriendlyName = "Lock";
                                                    names_.Uint1FriendlyName     = "First Slot";
                                                    names_.Uint2FriendlyName     = "Last Slot";
                                                    return names_;

                case NetworkMessageType.InfoPoll:
                case NetworkMessageType.InfoQuery:  names_.Uint1FriendlyName     = "First Slot";
                                                    names_.Uint2FriendlyName     = "Last Slot";
                                                    return names_;

                case NetworkMessageType.InfoWrite:  names_.StringFriendlyName  = "Message";
                                                    names_.Uint1FriendlyName     = "Slot";
                                                    return names_;

                // The mask label says optional because both StringToMessage and
                // RouterCrosspointMessage accept a crosspoint without one.
                case NetworkMessageType.RouterCrosspoint: names_.StringFriendlyName = "Mask (optional)";
                                                    names_.Uint1FriendlyName     = "Source";
                                                    names_.Uint2FriendlyName     = "Destination";
                    return names_;

                case NetworkMessageType.RouterLock: names_.BooleanFriendlyName = "Lock";
                                                    names_.Uint1FriendlyName     = "First Destination";
                                                    names_.Uint2FriendlyName     = "Last Destination";
                                                    return names_;

                case NetworkMessageType.RouterModify:names_.BooleanFriendlyName = "Tally Dump";
                                                    names_.StringFriendlyName  = "Name";
                                                    names_.Uint1FriendlyName     = "Database";
                                                    names_.Uint2FriendlyName     = "Index";
                                                    return names_;

                case NetworkMessageType.RouterPoll:
                case NetworkMessageType.RouterQuery:names_.Uint1FriendlyName     = "First Destination";
                                                    names_.Uint2FriendlyName     = "Last Destination";
                                                    return names_;
            }

            return null;
        }
    }
}
