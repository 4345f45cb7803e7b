namespace Braverel.Comms
{
    /// <summary>
    /// Anchored patterns for the date and time tokens of connection log lines.
    /// </summary>
    public static class RegexStore
    {
        /// <summary>DD/MM/YYYY or YYYY/MM/DD</summary>
        public static string GetNumberedDate()
        {
            return @"^(\d{1,2}/\d{1,2}/\d{4}|\d{4}/\d{1,2}/\d{1,2})$";
        }

        /// <summary>HH:mm:ss</summary>
        public static string GetTimeToSecond()
        {
            return @"^\d{2}:\d{2}:\d{2}$";
        }

        /// <summary>HH:mm:ss.fff</summary>
        public static string GetTimeToMillisecond()
        {
            return @"^\d{2}:\d{2}:\d{2}\.\d{3}$";
        }

        /// <summary>D Month YYYY or D Mon YY, the month in full or in three letters</summary>
        public static string GetTextDate()
        {
            return @"^\d{1,2} (Jan(uary)?|Feb(ruary)?|Mar(ch)?|Apr(il)?|May|June?|July?|Aug(ust)?|Sep(tember)?|Oct(ober)?|Nov(ember)?|Dec(ember)?) (\d{2}|\d{4})$";
        }
    }
}
