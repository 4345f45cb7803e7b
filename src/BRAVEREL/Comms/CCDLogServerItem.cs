using System;
using System.Linq;

using Braverel.SysUtils;

/// <summary>
/// Value indicating the data source of a Comm Data Item
/// </summary>
public enum LogServerItemType { Cn, Dc, Rx, Tx, Ln };

namespace Braverel.Comms
{
    /// <summary>
    /// One log-server entry: a TX/RX message read from a log header, or a connect/disconnect
    /// converted from ConnectionDataItem. It can be stored in CCDLogServerItemCollection.
    /// </summary>
    public class CCDLogServerItem
    {
        /***** Variables *****/
        #region variables
        private LogServerItemType _itemType;
        private bool _isValidItem;
        private byte[] _message;
        private DateTime? _timeStamp = null;
        #endregion

        /***** Constructors *****/
        #region constructors
        public CCDLogServerItem()
        {
        }
        /// <summary>
        /// Create a data item from a braverel.log file
        /// </summary>
        /// <param name="header_">Line containing header</param>
        /// <param name="lastMsMinute_">if incomming time (HH:mm.mm) is later than MS</param>
        /// <param name="lastMs_"></param>
        internal CCDLogServerItem(string header_ , int lastMsMinute_ , int lastMs_)
        {
            // A header with neither prefix keeps the default type, Cn, and still has its first
            // five characters removed.
            if (header_.StartsWith("TX - "))
            {
                _itemType = LogServerItemType.Tx;
            }
            else if (header_.StartsWith("RX - "))
            {
                _itemType = LogServerItemType.Rx;
            }
            // Remove the TX/RX part (mf)
            header_ = header_.Substring(5);

            // Interpret - dd mmm yyyy hh:mm:ss.mmm, without the line's LF or CR LF
            string[] tokens = header_.TrimEnd('\r', '\n').Split(' ');
            // Expects exactly "dd Month yyyy time". Extra or doubled spaces change the token count
            // and leave the item invalid.
            if (4 == tokens.Length)
            {
                // The time token must be 12 or 8 characters long. The switch below accepts only
                // seconds of length 2 or 6, so the accepted shapes depend on the hour and minute
                // widths.
                if (12 == tokens[3].Length || 8 == tokens[3].Length) // hh:mm:ss.mmm or hh:mm:ss
                {
                    int intDay = 0;
                    int intYear = 0;
                    int intMonth = 0;
                    //is day a number?
                    if (int.TryParse(tokens[0], out intDay) && int.TryParse(tokens[2], out intYear))
                    {
                        // Convert literal month to number
                        string[] months = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                        for (int monthIndex = 0; monthIndex < months.Length; monthIndex++)
                        {
                            if (months[monthIndex].Equals(tokens[1]))
                            {
                                intMonth = monthIndex + 1;
                                break;
                            }
                        }
                        if (intMonth > 0)
                        { // We have date values

                            // Strip out date
                            header_ = tokens[3];
                            // Split remainder up
                            tokens = header_.Split(':');
                            int hh = 0;
                            int mm = 0;
                            if (3 == tokens.Length && int.TryParse(tokens[0], out hh) && int.TryParse(tokens[1], out mm))
                            {
                                // Define placeholder values
                                int ss = 0;
                                int mmm = -1; // Not set
                                switch (tokens[2].Length)
                                {
                                    // A two-character seconds field such as "24" or "04" is
                                    // parsed as whole seconds with zero milliseconds.
                                    case 2:
                                        if (!int.TryParse(tokens[2], out ss))
                                        {
                                            break;
                                        }
                                        mmm = 0;
                                        // Values out of range throw here and do not leave the item
                                        // invalid. When a DateTime is built, HasValue is always
                                        // true.
                                        _timeStamp = new DateTime(intYear, intMonth, intDay, hh, mm, ss, mmm);
                                        _isValidItem = _timeStamp.HasValue;
                                        break;
                                    // Example: "24.500" gives the dot at index 2, ss = 24 and mmm
                                    // = 500. Any other field length leaves the item invalid with
                                    // no timestamp.
                                    case 6: // Can be interpreted as a hours/minute/ss.mmm value
                                        int dotIndex = tokens[2].IndexOf('.');
                                        if (2 == dotIndex)
                                        { // Properly formatted ss.mmm
                                            // Get ss value
                                            header_ = tokens[2].Substring(0, 2);
                                            if (int.TryParse(header_, out ss))
                                            {
                                                // Get mmm value
                                                header_ = tokens[2].Substring(3);
                                                if (int.TryParse(header_, out mmm))
                                                {
                                                    _timeStamp = new DateTime(intYear, intMonth, intDay, hh, mm, ss, mmm);
                                                    _isValidItem = _timeStamp.HasValue;
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Create a data item from connection data
        /// </summary>
        /// <param name="connectionDataItem_">Object to be converetd</param>
        internal CCDLogServerItem(ConnectionDataItem connectionDataItem_)
        {
            // A ConnectionDataItem with an unparsed timestamp throws on TimeStamp here, because
            // its status is always either Connected or Disconnected.
            switch (connectionDataItem_.Status)
            {
                case ConnectionStatus.Connected:
                    _itemType = LogServerItemType.Cn;
                    _isValidItem = true;
                    break;
                case ConnectionStatus.Disconnected:
                    _itemType = LogServerItemType.Dc;
                    _isValidItem = true;
                    break;
            }
            if (_isValidItem)
            {
                _timeStamp = connectionDataItem_.TimeStamp;
                _message = new DataBuffer(connectionDataItem_.Message).Buffer;
            }
        }
        #endregion

        /***** Methods *****/
        /// <summary>
        /// Append message binary content
        /// </summary>
        /// <param name="buffer_">Binary content to be appended</param>
        internal void AppendToMessage(byte[] buffer_)
        {
            if (_message == null)
            {
                _message = buffer_;
            }
            else
            { // Extend array by length of buffer
                byte[] newMessage = new byte[buffer_.Length + _message.Length];
                int index = -1;
                foreach (byte messageByte in _message)
                {
                    newMessage[++index] = messageByte;
                }
                foreach (byte messageByte in buffer_)
                {
                    newMessage[++index] = messageByte;
                }
                _message = newMessage;
            }
        }

        #region ToString
        /// <summary>
        /// Override ToString
        /// </summary>
        public override string ToString()
        {
            // Throws if the message is still null or no timestamp was set.
            return "(" + _itemType.ToString() + ") L:" + _message.Length.ToString() + " MS:" + _timeStamp.Value.ToShortDateString() + " " + _timeStamp.Value.ToLongTimeString();
        }
        #endregion

        /***** Properties *****/
        #region properties
        internal bool IsValidItem { get { return _isValidItem; } }
        [System.Xml.Serialization.XmlAttribute("typ")]
        public LogServerItemType ItemType { get { return _itemType; } set { _itemType = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime TimeStamp { get { return _timeStamp.Value; } set { _timeStamp = value; } }
        [System.Xml.Serialization.XmlElement("stmp")]
        public string TimeStampString { get { return TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"); } set { TimeStamp = DateTime.Parse(value); } }
        [System.Xml.Serialization.XmlElement("msg")]
        public byte[] Message { get { return _message; } set { _message = value; } }
        #endregion
    }
}
