namespace Braverel.Comms
{
    /// <summary>
    /// Anchored patterns for the date and time tokens of connection log lines.
    /// </summary>
    public static class RegexStore
    {
        /// <summary>DD/MM/YYYY</summary>
        public static string GetNumberedDate()
        {
            return @"^\d{1,2}/\d{1,2}/\d{4}$";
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

        /// <summary>D Month YYYY, the month in full</summary>
        public static string GetTextDate()
        {
            return @"^\d{1,2} (January|February|March|April|May|June|July|August|September|October|November|December) \d{4}$";
        }
    }
}
