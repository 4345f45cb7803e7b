using System;
using System.Collections.Generic;

namespace BRAVEREL
{
    /// <summary>
    /// Slot range of one device: an ordered list of parameter-to-slot entries plus an offset added
    /// to every stored slot to give the literal slot number. Entries are kept in insertion order,
    /// so first and last are only lowest and highest if callers add slots in ascending order.
    /// </summary>
    public class BRAVERELIdSlotRange : IComparable
    {
        private int _deviceNumber;
        private int _slotOffset;
        private List<BRAVERELIdSlotRangeItem> _idSlots = new List<BRAVERELIdSlotRangeItem>();

        public BRAVERELIdSlotRange(int deviceNumber_, int slotOffset_) 
        {
            _deviceNumber = deviceNumber_;
			_slotOffset = slotOffset_;
		}

		/// <summary>
		/// Returns a human readable text of slot limits for this instance if it has slots associated with it.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			string returnValue = _deviceNumber.ToString();
			// The closing bracket is appended unconditionally at the end, so a range with no slots
			// and no offset still prints an unmatched ")".
			if (_idSlots.Count > 0)
				returnValue += " (" + _idSlots[0].ToString() + "-" + _idSlots[_idSlots.Count - 1].ToString();
			if (_slotOffset > 0)
				returnValue += " +" + _slotOffset.ToString();
			return returnValue + ")";
		}

		public override bool Equals(object object_)
		{
			if (object_ is BRAVERELIdSlotRange)
			{
                BRAVERELIdSlotRange other = (BRAVERELIdSlotRange)object_;
				// Compares stored (unoffset) bounds, entry count and device number only; the slot
				// offset and the individual parameters are not compared.
				return (other.Lowest == this.Lowest
				        && other.Highest == this.Highest
				        && _idSlots.Count == other._idSlots.Count
				        && _deviceNumber == other.DeviceNumber);
			}
			return false;
		}

        /// <summary>
        /// Base hash is reference based, so two ranges that are Equals can hash differently; avoid
        /// using them as dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region IComparable Members

        /// <summary>
        /// Orders by literal lowest slot, the order BRAVERELIdSlotMap relies on after each sort. Empty
        /// ranges report -1 and so sort first.
        /// </summary>
        public int CompareTo(object object_)
		{
			if (object_ is BRAVERELIdSlotRange)
			{
				if (this.LiteralLowest < ((BRAVERELIdSlotRange)object_).LiteralLowest)
					return -1;
				else if (this.LiteralLowest == ((BRAVERELIdSlotRange)object_).LiteralLowest)
					return 0;
				return 1;
			}
			// Passing null reaches this line and throws NullReferenceException from GetType rather
			// than the cast exception.
			throw new InvalidCastException("Expected type IDSlotRange, received type " + object_.GetType().ToString() + ".");
		}

		#endregion IComparable Members

		#region Public methods

		/// <summary>
		/// Shrinks the top of the range by 1.
		/// </summary>
		/// <returns>False if there are no slots to shrink.</returns>
		public bool Shrink()
		{
			// Removes the last added entry, which is the highest slot only when entries were added
			// in ascending order.
			int count = _idSlots.Count;
			if (count > 0)
			{
				_idSlots.RemoveAt(count - 1);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns -1 if no entry is stored for parameter_ for this instance
		/// </summary>
		/// <param name="parameter_"></param>
		/// <returns></returns>
		public int GetSlot(int parameter_)
		{
            // Linear search; the first entry with this parameter wins if a parameter was added
            // twice.
            foreach (BRAVERELIdSlotRangeItem parameterSlot in _idSlots)
			{
				if (parameter_ == parameterSlot.Parameter)
					return parameterSlot.Slot + _slotOffset;
			}
			return -1;
		}

		/// <summary>
		/// Returns null if the supplied slot_ is not in range.
		/// </summary>
		/// <param name="slot_">Base 1 slot number.</param>
		/// <returns></returns>
		public UnitParameterAddress GetUnitParameterAddress(int slot_)
		{
            foreach (BRAVERELIdSlotRangeItem parameterSlot in _idSlots)
			{
				// slot_ is matched against the literal slot, so offset 100 and stored slot 3 match
				// slot_ 103.
				if (slot_  == parameterSlot.Slot + _slotOffset)
					return new UnitParameterAddress() { UnitNumber = _deviceNumber, ParameterNumber = parameterSlot.Parameter };
			}
			return null;
		}

		/// <summary>
		/// Adds an entry for parameter_ and slot_. 
		/// </summary>
		/// <param name="parameter_"></param>
		/// <param name="slot_"></param>
		public BRAVERELIdSlotRangeItem SetSlot(int parameter_, int slot_)
		{
			// No duplicate or ordering check is made here.
			BRAVERELIdSlotRangeItem item = new BRAVERELIdSlotRangeItem(parameter_, slot_);
            _idSlots.Add(item);
            return item;
		}

		/// <summary>
		/// True if the supplied parameter is in range.
		/// </summary>
		/// <param name="parameterNumber_"></param>
		/// <returns></returns>
		public bool ContainsParameter(int parameterNumber_)
		{
            foreach (BRAVERELIdSlotRangeItem slotRangeItem in _idSlots)
			{
				if (slotRangeItem.Parameter == parameterNumber_)
					return true;
			}
			return false;
		}

		#endregion Public methods

		#region Properties

		/// <summary>
		/// Literal bounds include the offset; Lowest and Highest below do not.
		/// </summary>
		public int LiteralLowest
		{
			get
			{
				if (_idSlots.Count > 0)
                    return _idSlots[0].Slot + _slotOffset;
				return -1;
			}
		}

		public int LiteralHighest
		{
			get
			{
				if (_idSlots.Count > 0)
                    return _idSlots[_idSlots.Count - 1].Slot + _slotOffset;
				return -1;
			}
		}

		/// <summary>
		/// Returns -1 if no slots defined.
		/// </summary>
		public int Lowest
		{
			get
			{
				if (_idSlots.Count > 0)
                    return _idSlots[0].Slot;
				return -1;
			}
		}

		/// <summary>
		/// Returns -1 if no slots defined.
		/// </summary>
		public int Highest
		{
			get
			{
				if (_idSlots.Count > 0)
                    return _idSlots[_idSlots.Count - 1].Slot;
				return -1;
			}
		}

		public int DeviceNumber
		{
			get { return _deviceNumber; }
		}

		public int SlotOffset
		{
			get { return _slotOffset; }
        }

        #endregion Properties
    }

    /// <summary>
    /// Holds non-overlapping device slot ranges sorted by literal lowest slot, confined to the
    /// usable limits, with warnings queued for any range trimmed or dropped.
    /// </summary>
    public class BRAVERELIdSlotMap 
    {

        private List<BRAVERELIdSlotRange> _ranges = new List<BRAVERELIdSlotRange>();
        private List<string> _errorMessages = new List<string>();

        /// <summary>
        /// Defaults are replaced by the constructor, which is the only way to build the map.
        /// </summary>
        private UInt32 _lowestUseableSlot = 1;
		private UInt32 _highestUseableSlot = 4096;

        public BRAVERELIdSlotMap(UInt32 lowestUseableSlot_, UInt32 highestUseableSlot_)
        {
            // Unsigned, so "<= 0" only rejects 0. Accepted limits are 1..4096 with lower not above
            // upper.
            if (lowestUseableSlot_ <= 0 ||
                highestUseableSlot_ >= 4097 ||
                highestUseableSlot_ < lowestUseableSlot_)
            {
                throw new System.ArgumentOutOfRangeException("The supplied parameters violate InfoDriver bounds or lower limit exceeds upper limit.");
            }

            _lowestUseableSlot = lowestUseableSlot_;
            _highestUseableSlot = highestUseableSlot_;
        }

        /// <summary>
        /// Returns true if the lowest literal slot for the range at the given index is 
        /// lower than the highest slot in the range directly before it.
        /// </summary>
        /// <param name="index_"> The index of the slot range </param>
        /// <returns></returns>
        private bool IsOverlapped(int index_)
        {
            // A new range is only checked against the one before it; a range that reaches into the
            // one after it is not detected here.
            if (_ranges.Count == 0)
                return false;

            if (index_ == 0)
                return false;

            // Compares literal bounds, e.g. previous 1-10 with offset 0 and new 5-8 with offset 0
            // overlap because 10 >= 5.
            return (_ranges[index_ - 1].Highest + _ranges[index_ - 1].SlotOffset) >= (_ranges[index_].Lowest + _ranges[index_].SlotOffset);
        }

        /// <summary>
        /// Decreases the range starting at index_ until it is in range of the range at index_ + 1.
        /// </summary>
        /// <param name="index_"> Index into the _ranges </param>
        /// <returns></returns>
        private bool DiminishRange(int index_)
        {
            // Compares literal slots, as IsOverlapped does.
            while (_ranges[index_].LiteralHighest >= _ranges[index_ + 1].LiteralLowest)
            {
                // Shrink fails only when the range is empty, which ends the loop instead of
                // spinning forever.
                if (_ranges[index_].Shrink())
                {
					// When the range has been diminished to the point where the high side dips below the low side,
					// false is returned so that the slot map entry is cancelled and the error gets logged.
					if (_ranges[index_].Highest < _ranges[index_].Lowest)
                        return false;
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the instance to the _ranges collection and sorts it.
        /// </summary>
        /// <param name="range_"></param>
        private int AddToList(BRAVERELIdSlotRange range_)
        {
            // An empty range reports -1 for both literal bounds and is therefore rejected as out
            // of range.
            if (range_.LiteralLowest >= _lowestUseableSlot &&
                range_.LiteralHighest <= _highestUseableSlot)
            {
                _ranges.Add(range_);
                // Sorting after each add keeps the list ordered by literal lowest slot, which
                // IsOverlapped and DiminishRange depend on.
                _ranges.Sort();
                // IndexOf uses Equals, so an earlier equal range may be found instead of the one
                // just added.
                return _ranges.IndexOf(range_);
            }
            return -1;
        }

		#region Public methods

		/// <summary>
		/// Adds the supplied range to the ranges, resizing or removing ranges to accomodate the addition. Any
		/// error messages concerning this operation may be retrieved from the ErrorMessages property. 
		/// </summary>
		/// <param name="range_"></param>
		public void Add(BRAVERELIdSlotRange range_)
		{
            int indexOfAdded = AddToList(range_);

            if (indexOfAdded > -1)
            {
                if (IsOverlapped(indexOfAdded))
                {
                    // The earlier, already present range is shrunk to make room for the new one;
                    // the new range keeps all its slots.
                    if (DiminishRange(indexOfAdded - 1))
                    {
                        // The message names the range before the new one, which was reduced.
                        _errorMessages.Add("Slot overlap warning: Unit #" + _ranges[indexOfAdded - 1].DeviceNumber.ToString() + " reduced slot range to " + _ranges[indexOfAdded - 1].Lowest.ToString() + "-" + _ranges[indexOfAdded - 1].Highest.ToString());
                    }
                    else
                    {
                        // On failure the new range is removed, while the earlier range stays
                        // shrunk, possibly down to nothing.
                        _errorMessages.Add("Slot overlap warning: Unit #" + _ranges[indexOfAdded].DeviceNumber.ToString() + " removed.");
                        _ranges.RemoveAt(indexOfAdded);
                    }
                }
            }
            else
            {
                _errorMessages.Add("Slot out of range warning: Unit #" + range_.DeviceNumber.ToString() + " slot range violates reserved slots for system use and has not been added (only slots " + _lowestUseableSlot.ToString() + "-" + _highestUseableSlot.ToString() + " are available for device useage).");
            }
		}

		/// <summary>
		/// Clears all ranges and error messages.
		/// </summary>
		public void Clear()
		{
            _ranges.Clear();
            _errorMessages.Clear();
		}

		/// <summary>
		/// Returns 0 if the deviceNumber_ is not in range and -1 if the parameterNumber_ is not in range for that device. 
		/// </summary>
		/// <param name="deviceNumber_"></param>
		/// <param name="parameterNumber_"></param>
		/// <returns></returns>
		public int GetSlot(int deviceNumber_, int parameterNumber_)
		{
            foreach (BRAVERELIdSlotRange range in _ranges)
			{
				if (range.DeviceNumber == deviceNumber_)
				{
					return range.GetSlot(parameterNumber_);
				}
			}
            // 0 means device not found, distinct from -1 returned by the range when the parameter
            // is missing.
            return 0;
		}

		/// <summary>
		/// Returns null if the supplied slot_ is not in range.
		/// </summary>
		/// <param name="slot_">Base 1 slot number.</param>
		/// <returns></returns>
		public UnitParameterAddress SlotToDeviceParameter(int slot_)
		{
            UnitParameterAddress result;
            // Ranges are searched in sorted order; the first matching literal slot wins.
            foreach (BRAVERELIdSlotRange range in _ranges)
			{
				result = range.GetUnitParameterAddress(slot_);
                if (result != null)
                {
                    return result;
                }
			}
            return null;
		}

		/// <summary>
		/// True if the supplied device and parameter are in range.
		/// </summary>
		/// <param name="deviceNumber_"></param>
		/// <param name="parameterNumber_"></param>
		/// <returns></returns>
		public bool ContainsParameter(int deviceNumber_, int parameterNumber_)
		{
            foreach (BRAVERELIdSlotRange range in _ranges)
			{
				if (range.DeviceNumber == deviceNumber_ && range.ContainsParameter(parameterNumber_) == true)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns all error messages concerning the InfoDriver operation and clears them.
		/// </summary>
		public List<string> ErrorMessages
		{
			// Reading this property drains the queue: a second read returns an empty list until
			// new warnings arrive.
			get
			{
				List<string> messages = new List<string>();
				foreach (string message in _errorMessages)
					messages.Add(message);
				_errorMessages.Clear();
				return messages;
			}
		}

		public List<BRAVERELIdSlotRange> Ranges
		{
			// Returns the live list; changes made by callers bypass the range limits and overlap
			// checks.
			get { return _ranges; }
		}

		#endregion Public methods
    }


	/// <summary>
	/// Object used for the storage and retrieval of all slot information for an info driver
	/// device format.
	/// </summary>
	public class PseudoSlot
	{
		private UInt32 _deviceNumber;
		private UInt32 _literalSlotNumber;
		private string _name = string.Empty;
        private string _value = string.Empty;
        private List<BRAVERELDeviceTypeParameterState> _states = new List<BRAVERELDeviceTypeParameterState>();

		/// <summary>
		/// Used for all slots with a no useful states or a desire to not to link states with this pseudo slot.
		/// </summary>
		/// <param name="name_"></param>
		/// <param name="deviceNumber_"></param>
		/// <param name="literalSlotNumber_"></param>
		public PseudoSlot(string name_, UInt32 deviceNumber_, UInt32 literalSlotNumber_)
		{
			_name = name_;
			_deviceNumber = deviceNumber_;
			_literalSlotNumber = literalSlotNumber_;
            // States stay null here, so GetStateValueByStateMsg always returns null for such
            // slots.
            _states = null;
		}

		/// <summary>
		/// Use this when you want to automatically manage the "text" value of this pseudo slot given a version of GetStateValueByStateMsg
		/// </summary>
		/// <param name="name_"></param>
		/// <param name="deviceNumber_"></param>
		/// <param name="literalSlotNumber_"></param>
		/// <param name="states_"></param>
		public PseudoSlot(string name_, UInt32 deviceNumber_, UInt32 literalSlotNumber_, List<BRAVERELDeviceTypeParameterState> states_)
		{
			_name = name_;
			_deviceNumber = deviceNumber_;
			_literalSlotNumber = literalSlotNumber_;
            _states = states_;
		}

		#region Public methods

		public override string ToString()
		{
            return _name + " [" + _deviceNumber.ToString() + "." + _literalSlotNumber.ToString() + "]";
		}

		public override bool Equals(object obj)
		{
			// Equality is by device and literal slot only; name, value and states are ignored.
			if (obj is PseudoSlot && 
                ((PseudoSlot)obj).DeviceNumber == _deviceNumber &&
                ((PseudoSlot)obj).LiteralSlotNumber == _literalSlotNumber)
				return true;
			return false;
		}

		/// <summary>
		/// Reference hash does not follow Equals; equal slots may hash differently.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		/// <summary>
		/// Returns null if no value for matching msg_
		/// </summary>
		/// <param name="msg_"></param>
		/// <returns></returns>
        public string GetStateValueByStateMsg(string msg_)
		{
            if (_states != null)
            {
                foreach (BRAVERELDeviceTypeParameterState state in _states)
                {
                    // Throws if msg_ is null while states exist.
                    if (msg_.Equals(state.Msg))
                    {
                        return state.Value;
                    }
                }
            }
			return null;
		}

		#endregion Public methods

		#region Properties

		public string Name
		{
			get { return _name; }
		}

		public UInt32 DeviceNumber
		{
			get { return _deviceNumber; }
		}

		public UInt32 LiteralSlotNumber
		{
			get { return _literalSlotNumber; }
		}

		public List<BRAVERELDeviceTypeParameterState> States
		{
			get { return _states; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		#endregion Properties
	}

	/// <summary>
	/// Used to describe a pair of integer coordinates for the purpose of generalising the InfoDriver idslot range mechanism.
	/// Simply used to abstract the interpretation of a literal ID 
    /// </summary>
	public class UnitParameterAddress
	{
		public bool IsUserSlot
		{
			// ParameterNumber -1 is the marker for a user slot; a default-built address therefore
			// reports true.
			get { return -1 == ParameterNumber; }
		}

		public int UnitNumber = -1;
		public int ParameterNumber = -1;

		public UnitParameterAddress()
		{
		}
    }

    public class BRAVERELInstanceReference
    {
        public override string ToString()
        {
            return "device=" + _deviceNumber.ToString() + ",offset=" + _slotOffset.ToString();
        }

        /// <summary>
        /// Parses "device=N,offset=M" case-insensitively. Any malformed part leaves a -1 value so
        /// IsValid reports false; extra spaces or a third field fail the whole parse.
        /// </summary>
        public BRAVERELInstanceReference(string reference_)
        {
            string[] argsReference = reference_.ToLower().Split(new System.Char[] { ',' });
            if (2 == argsReference.Length)
            {
                if (argsReference[0].StartsWith("device=") && argsReference[1].StartsWith("offset="))
                {
                    string deviceNumber = string.Empty;
                    string slotOffset = string.Empty;

                    int endOfEquals = argsReference[0].IndexOf('=');
                    if (endOfEquals > 0)
                    {
                        deviceNumber = argsReference[0].Substring(endOfEquals + 1);

                        endOfEquals = argsReference[1].IndexOf('=');
                        if (endOfEquals > 0)
                        {
                            slotOffset = argsReference[1].Substring(endOfEquals + 1);
                            if (int.TryParse(deviceNumber, out _deviceNumber))
                            {
                                // A bad offset invalidates the device number as well, so both read
                                // -1.
                                if (!int.TryParse(slotOffset, out _slotOffset))
                                {
                                    _slotOffset = -1;
                                    _deviceNumber = -1;
                                }
                            }
                            else
                            {
                                _deviceNumber = -1;
                            }
                        }
                    }
                }
            }
        }

        public BRAVERELInstanceReference(int deviceNumber_, int slotOffset_)
        {
            _deviceNumber = deviceNumber_;
            _slotOffset = slotOffset_;
        }

        public bool IsValid
        {
            get { return _deviceNumber > -1 && _slotOffset > -1; }
        }

        private int _deviceNumber = -1;
        public int DeviceNumber
        {
            get { return _deviceNumber; }
        }

        private int _slotOffset = -1;
        public int SlotOffset
        {
            get { return _slotOffset; }
        }
    }

    public class BRAVERELCompositeInstanceGroupItem
    {
        public override string ToString()
        {
            if (this.IsValid)
                return _id + " - " + _instance;
            else
                return "Invalid instance of " + base.ToString();
        }
        private string _id = string.Empty;
        private string _instance = string.Empty;

        public BRAVERELCompositeInstanceGroupItem(string id_, string instance_)
        {
            _id = id_;
            _instance = instance_;
        }

        public bool IsValid
        {
            // Throws if either value is null, since only non-empty strings are valid.
            get { return _id.Length > 0 && _instance.Length > 0; }
        }

        public string Id
        {
            get { return _id; }
        }

        public string Instance
        {
            get { return _instance; }
        }
    }

    public class BRAVERELDeviceInstance
    {
        /// <summary>
        /// Constructor designed to support serialisation/deserialisation.
        /// </summary>
        /// <param name="attributes_"></param>
        /// <param name="nodes_"></param>
        public BRAVERELDeviceInstance(System.Xml.XmlAttributeCollection attributes_, System.Xml.XmlNodeList nodes_)
        {
            // Attributes not named here are kept in the extra-attribute dictionary; a repeated
            // name throws from Dictionary.Add.
            foreach (System.Xml.XmlAttribute attribute in attributes_)
            {
                switch (attribute.Name)
                {
                    case "composite":
                        // Any value other than yes/no leaves composite unknown (null), which makes
                        // the instance invalid.
                        switch (attribute.Value.ToLower())
                        {
                            case "yes":
                                _composite = true;
                                break;

                            case "no":
                                _composite = false;
                                break;

                            default:
                                _composite = null;
                                break;
                        }
                        break;

                    case "id":
                        _id = attribute.Value;
                        break;

                    case "type":
                        _deviceTypeName = attribute.Value;
                        break;

                    case "location":
                        _location = attribute.Value;
                        break;

                    case "ref":
                        _reference = new BRAVERELInstanceReference(attribute.Value);
                        break;

                    case "alt_id":
                        _altID = attribute.Value;
                        break;

                    default:
                        _extraAttributes.Add(attribute.Name, attribute.Value);
                        break;
                }
            }

            #region Collect groups for composite instances, if any to collect... (e.g. elements)
            // Groups are read only for composite instances; a group needs at least two attributes
            // and both id and instance non-empty to be kept.
            if (_composite == true && nodes_ != null)
            {
                foreach (System.Xml.XmlNode node in nodes_)
                {
                    if (node.Name.Equals("group") && node.Attributes != null && node.Attributes.Count > 1)
                    {
                        string groupId = string.Empty;
                        string groupInstance = string.Empty;
                        foreach (System.Xml.XmlAttribute attribute in node.Attributes)
                        {
                            if (attribute.Name.Equals("id"))
                                groupId = attribute.Value;
                            else if (attribute.Name.Equals("instance"))
                                groupInstance = attribute.Value;
                        }

                        BRAVERELCompositeInstanceGroupItem item = new BRAVERELCompositeInstanceGroupItem(groupId, groupInstance);
                        if (item.IsValid)
                            _groupItems.Add(item);
                    }
                }
            }
            #endregion Collect groups for composite instances, if any to collect... (e.g. elements)
        }

        /// <summary>
        /// Constructor designed to allow prepopulation of instances with default values for the purpose of creating
        /// new instances.
        /// </summary>
        /// <param name="composite_"></param>
        /// <param name="id_"></param>
        /// <param name="deviceTypeName_"></param>
        /// <param name="location_"></param>
        public BRAVERELDeviceInstance(bool? composite_, string id_, string deviceTypeName_, string location_, BRAVERELInstanceReference reference_, string altID_)
        {
            _composite = composite_;
            _id = id_;
            _deviceTypeName = deviceTypeName_;
            _location = location_;
            _reference = reference_;
            _altID = altID_;
        }

        public BRAVERELDeviceInstance(string deviceTypeName_, int infoDriverDeviceNumber_)
        {
            _deviceTypeName = deviceTypeName_;
            // Composite stays null, so an instance built this way reports IsValid false until
            // Composite is set.
            _reference = new BRAVERELInstanceReference(infoDriverDeviceNumber_, 0);
        }

        #region Public methods

        public override string ToString()
        {
            // Throws if _id or _altID was set to null through the constructor or setters.
            string result = _id;
            if (result.Length == 0)
                result = _altID;
            else if (_altID.Length > 0)
                result += " (" + _altID + ")";
            return result.Length > 0 ? result : "Anonymous!";
        }

        public override bool Equals(object obj)
        {
            // Instances are equal by id alone, so two anonymous instances with empty id compare
            // equal.
            return (obj is BRAVERELDeviceInstance && _id.Equals(((BRAVERELDeviceInstance)obj).Id));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string SeekExtraAttribute(string attributeName_)
        {
            if (_extraAttributes.ContainsKey(attributeName_))
                return _extraAttributes[attributeName_];
            return null;
        }

        #endregion Public methods

        #region Properties

        public bool IsValid
        {
            get
            {
                if (_composite != null)
                {
                    // Needs an id or alt id; non-composite instances also need a type name and a
                    // valid reference.
                    bool result = _id.Length + _altID.Length > 0;
                    if (result == true && _composite == false)
                        result = _deviceTypeName.Length > 0 && _reference != null && _reference.IsValid;
                    return result;
                }
                return false;
            }
        }

        public List<BRAVERELCompositeInstanceGroupItem> GroupItems
        {
            get { return _groupItems; }
        }

        public Dictionary<string, string> ExtraAttributes
        {
            get { return _extraAttributes; }
        }

        public int UnitNumber
        {
            get { return _unitNumber; }
            set { _unitNumber = value; }
        }

        public BRAVERELDeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public bool? Composite
        {
            get { return _composite; }
            set { _composite = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string AltID
        {
            get { return _altID; }
            set { _altID = value; }
        }

        public string DeviceTypeName
        {
            get { return _deviceTypeName; }
            set { _deviceTypeName = value; }
        }

        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public BRAVERELInstanceReference Reference
        {
            get { return _reference; }
            set { _reference = value; }
        }

        #endregion Properties

        #region Private members

        private BRAVERELInstanceReference _reference = null;
        private BRAVERELDeviceType _deviceType = null;
        private string _altID = string.Empty;
        private string _location = string.Empty;
        private string _deviceTypeName = string.Empty;
        private string _id = string.Empty;
        private bool? _composite = null;
        private int _unitNumber = -1;
        private List<BRAVERELCompositeInstanceGroupItem> _groupItems = new List<BRAVERELCompositeInstanceGroupItem>();
        private Dictionary<string, string> _extraAttributes = new Dictionary<string, string>();

        #endregion Private members
    }
}
