/*
 * Parses one connection-log line into a connection status, a timestamp and the rest of the line as
 * message text, and holds them in a form XmlSerializer can write and read. The parsing constructor
 * first picks the status from a " disconnect" or " connect" substring. It then accepts either a
 * slash-separated numeric date or a three-token text date, each followed by a time, and sets
 * IsValid only when every part parses. Instances made by the parameterless constructor are filled
 * through the property setters and always report IsValid as false. CCDLogServerItem copies Status,
 * TimeStamp and Message from a valid item.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Comm connection status
/// </summary>
public enum ConnectionStatus { Connected, Disconnected };

namespace Braverel.Comms
{
    public class ConnectionDataItem
    {
        /***** VARIABLES *****/
        #region varaibles
        private ConnectionStatus _status;
        /// <summary>
        /// Set only by the parsing constructor; there is no setter, so deserialised instances keep
        /// false.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// Starts empty so the parsing constructor can append words to it directly.
        /// </summary>
        private string _message = string.Empty;
        /// <summary>
        /// Stays null unless parsing succeeds or TimeStamp is set; reading TimeStamp or
        /// TimeStampString while it is null throws InvalidOperationException.
        /// </summary>
        private DateTime? _timeStamp = null;
        #endregion

        /***** Construction / Destruction *****/
        #region ConnectionDataItem
        /// <summary>
        /// Initialises a new instance of the ConnectionDataItem class
        /// </summary>
        public ConnectionDataItem() { }
        /// <summary>
        /// Initialises a new instance of the ConnectionDataItem class
        /// </summary>
        /// <param name="line_">String containing the line from the connection text containing the disconnect or reconnect</param>
        internal ConnectionDataItem(string line_)
        {
            // Format literal string representation
            // Standard: "11 Apr 13 11:10:24 event connect: the connection has been established with 172.21.2.31:10011" (33+n)
            // Alt 1: "11 Apr 2013 11:10:24 event connect: the connection has been established with 172.21.2.31:10011" (33+n)
            // Alt 2: "2013/04/11 11:10:24 event connect: the connection has been established with 172.21.2.31:10011" (33+n)
            if (line_.Length > 17)
            {
                // Each entry's position counts down to its status: the loop decrements statusIndex
                // from 2 before testing, so " disconnect" maps to 1 (Disconnected) and " connect"
                // to 0 (Connected), which depends on the enum's member order. The match runs
                // against the lower-cased line, so "Connect" also counts, and the first entry
                // found wins.
                string[] substrings = new string[] { " disconnect", " connect" };
                string lowerLine = line_.ToLower();
                int statusIndex = substrings.Length;
                foreach (string substring in substrings)
                {
                    statusIndex--;
                    if (lowerLine.Contains(substring))
                    {
                        _isValid = true;
                        _status = (ConnectionStatus)statusIndex;
                        break;
                    }
                }
                if (_isValid)
                {
                    _isValid = false; // Until proven otherwise

                    string[] lineParts = line_.Split(' ');
                    // The value is also the number of leading tokens that hold the date and time,
                    // and is reused below as the index where the message begins.
                    int formatType = 0; // 0 = no recognised date, 2 = n/n/n HH:mm:ss.fff, 4 = n ttt yyyy HH:mm:ss.fff
                    // With fewer than three tokens formatType stays 0 and the item stays invalid.
                    if (lineParts.Length > 2)
                    {
                        // The numeric form needs the whole date in the first token and the time in
                        // the second, checked against the RegexStore patterns.
                        if (Regex.IsMatch(lineParts[0], RegexStore.GetNumberedDate()))
                        {
                            if (Regex.IsMatch(lineParts[1], RegexStore.GetTimeToSecond()) || Regex.IsMatch(lineParts[1], RegexStore.GetTimeToMillisecond()))
                            {
                                formatType = 2;
                            }
                        }
                        // The text form is tried only if the numeric one failed, and needs at
                        // least five tokens: three for the date, one for the time and at least one
                        // of message.
                        if (0 == formatType && lineParts.Length > 4)
                        {
                            // Rejoins the first three tokens with single spaces, e.g. "11 Apr
                            // 2013", so the text-date pattern sees them as one string.
                            string testTextDate = string.Empty;
                            for (int textParts = 0; textParts < 3; textParts++)
                            {
                                if (testTextDate.Length > 0)
                                {
                                    testTextDate += " "; // Don't add for first character
                                }
                                testTextDate += lineParts[textParts];
                            }
                            if (Regex.IsMatch(testTextDate, RegexStore.GetTextDate()))
                            {
                                if (Regex.IsMatch(lineParts[3], RegexStore.GetTimeToSecond()) || Regex.IsMatch(lineParts[3], RegexStore.GetTimeToMillisecond()))
                                {
                                    formatType = 4;
                                }
                            }
                        }
                        if (formatType > 0)
                        { // Have a recognised date / time
                            string timeString = string.Empty;
                            string dateString = lineParts[0];
                            if (4 == formatType)
                            { // Change date to recogisable pattern
                                for (int datePart = 1; datePart < 3; datePart++)
                                {
                                    dateString += " " + lineParts[datePart];
                                }
                                timeString = lineParts[3];
                            }
                            else
                            { // Assume 2
                                timeString = lineParts[1];
                            }
                            // For "11 Apr 13 11:10:24 event connect: ..." formatType is 4, so the
                            // tokens from index 4 on rebuild "event connect: ..." with single
                            // spaces, and Trim drops the trailing space.
                            for (int messagePart = formatType; messagePart < lineParts.Length; messagePart++)
                            {
                                _message += lineParts[messagePart] + " ";
                            }
                            _message = _message.Trim();

                            _isValid = true;

                            // Validate timestamp format
                            string[] timeParts = timeString.Split(':');
                            // "2013/04/11" splits into three numbers and "11 Apr 13" into day,
                            // month name and year; both must give exactly three parts, as must the
                            // time split on ':'.
                            string[] dateParts = new string[0];
                            switch (formatType)
                            {
                                case 2:
                                    dateParts = dateString.Split('/');
                                    break;
                                case 4:
                                    dateParts = dateString.Split(' ');
                                    break;
                            }
                            _isValid = (3 == timeParts.Length) && (3 == dateParts.Length);
                            if (_isValid)
                            {
                                int intYear = 0;
                                int intMonth = 0;
                                int intDay = 0;
                                int intHour = 0;
                                int intMinute = 0;
                                int intSecond = 0;
                                int intMillis = 0;
                                // Day is dateParts[0] and year dateParts[2], unless dateParts[0] holds a four-digit
                                // year as in "2013/04/11"; then the two swap places. A two-digit
                                // year such as "13" is widened below, to 2013.
                                int yearIndex = (4 == dateParts[0].Length) ? 0 : 2;
                                // Hour and minute are parsed here; seconds wait until any
                                // fractional part is split off below.
                                _isValid = int.TryParse(dateParts[2 - yearIndex], out intDay) && int.TryParse(dateParts[yearIndex], out intYear) && int.TryParse(timeParts[0], out intHour) && int.TryParse(timeParts[1], out intMinute);
                                // Only the numeric form has a numeric month, taken from the middle
                                // part; text months are resolved further down.
                                if (2 == formatType) { _isValid = int.TryParse(dateParts[1], out intMonth); }
                                if (_isValid)
                                {
                                    // A seconds part such as "24.123" holds milliseconds; the
                                    // digits after the dot are read as a whole number, giving 24 s
                                    // and 123 ms.
                                    int millisecondIndex = timeParts[2].IndexOf('.');
                                    if (millisecondIndex > -1)
                                    {
                                        timeParts = timeParts[2].Split('.');
                                        // Exactly one dot is allowed, so "24.1.2" fails.
                                        _isValid = (2 == timeParts.Length);
                                        if (_isValid)
                                        {
                                            _isValid = int.TryParse(timeParts[0], out intSecond) && int.TryParse(timeParts[1], out intMillis);
                                        }
                                    }
                                    else
                                    {
                                        // Without a dot the whole part is seconds and milliseconds
                                        // are zero.
                                        intMillis = 0;
                                        _isValid = int.TryParse(timeParts[2], out intSecond);
                                    }
                                    if (_isValid)
                                    {
                                        if (4 == formatType)
                                        { // Convert text month
                                            _isValid = false;
                                            // Get the month number
                                            string[] months = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                                            int monthIndex = 0;
                                            intMonth = 0;
                                            foreach (string month in months)
                                            {
                                                monthIndex++;
                                                // The comparison is case-sensitive and accepts the
                                                // full name or its first three letters, so "Apr" and
                                                // "April" both give 4 while "apr" fails; monthIndex
                                                // is incremented first, so months count from 1.
                                                if (month.Equals(dateParts[1]) || month.Substring(0, 3).Equals(dateParts[1]))
                                                {
                                                    intMonth = monthIndex;
                                                    break;
                                                }
                                            }
                                            _isValid = (intMonth > 0);
                                        }
                                        if (_isValid)
                                        {
                                            // The DateTime constructor throws
                                            // ArgumentOutOfRangeException for values outside their
                                            // ranges, such as 31 April or hour 25, and nothing
                                            // here catches it, so the exception leaves the
                                            // constructor.
                                            _timeStamp = new DateTime(System.Globalization.CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(intYear), intMonth, intDay, intHour, intMinute, intSecond, intMillis);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /***** Methods *****/
        #region ToString
        public override string ToString()
        {
            // A valid item always has a timestamp, because every path that leaves _isValid true
            // passes the assignment in the constructor; invalid items fall back to the type name.
            if (_isValid)
            {
                // ToLongTimeString uses the current culture's long time pattern, so this text can
                // differ between machines.
                return _timeStamp.Value.ToLongTimeString() + " [" + _status.ToString() + "] " + _message;
            }
            else
            {
                return base.ToString();
            }
        }
        #endregion

        /***** Properties *****/
        #region public properties
        /// <summary>
        /// Gets whether the item is valid
        /// </summary>
        public bool IsValid { get { return _isValid; } }
        /// <summary>
        /// Written as the msg attribute of the item's element.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("msg")]
        /// <summary>
        /// Message to be stored
        /// </summary>
        public string Message { get { return _message; } set { _message = value; } }
        /// <summary>
        /// Always written with millisecond precision, e.g. "2013-04-11 11:10:24.000"; reading it
        /// back uses DateTime.Parse with the current culture.
        /// </summary>
        [System.Xml.Serialization.XmlElement("stmp")] // For serialization
        /// <summary>
        /// Gets or sets the time stamp as a formatted string - BEWARE of slow formatting
        /// </summary>
        public string TimeStampString { get { return TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"); } set { TimeStamp = DateTime.Parse(value); } }
        /// <summary>
        /// Kept out of the XML so the timestamp travels only as the stmp string.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        /// <summary>
        /// Gets or sets the time stamp oject
        /// </summary>
        public DateTime TimeStamp { get { return _timeStamp.Value; } set { _timeStamp = value; } }
        /// <summary>
        /// The enum is written by name, e.g. sta="Disconnected".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("sta")]
        /// <summary>
        /// Gets or sets the connection status
        /// </summary>
        public ConnectionStatus Status { get { return _status; } set { _status = value; } }
        #endregion
    }
}
