/*
 * Holds one log message and its metadata. The five-argument constructor stamps the local time at
 * creation, while the six-argument one takes the time explicitly, for example for replayed
 * entries. ToString gives a display line that shows only the time of day.
 */
using System;

namespace GarlaTix.Logging
{
    /// <summary>
    /// This class holds the details of a single log message.
    /// </summary>
    public class LogItem
    {
        public DateTime Time
        {
            get;
            set;
        }

        public string Section
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public int LogLevel
        {
            get;
            set;
        }

        public int Colour
        {
            get;
            set;
        }

        public int ModuleID
        {
            get;
            set;
        }

        public LogItem(int moduleID, string section, String logmsg, int loglevel, int logcolour)
        {
            ModuleID = moduleID;
            Section = section;
            Message = logmsg;
            LogLevel = loglevel;
            Colour = logcolour;
            // Uses the local clock at the moment the item is built, not when it is displayed.
            Time = DateTime.Now;
        }


        public LogItem(int moduleID, string section, String logmsg, int loglevel, int logcolour, DateTime logTime)
        {
            ModuleID = moduleID;
            Section = section;
            Message = logmsg;
            LogLevel = loglevel;
            Colour = logcolour;
            Time = logTime;
        }

        /// <summary>
        /// Uses 24-hour time with milliseconds. A message "Ready" in section "Main" logged at
        /// 9:05:03.007 becomes "09:05:03-007 [Main] Ready".
        /// </summary>
        public override string ToString()
        {
            return Time.ToString("HH:mm:ss-fff") + " [" + Section + "] " + Message;
        }
    }
}
