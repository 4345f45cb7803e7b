namespace GarlaTix.Logging
{
    /// <summary>
    /// Log debug messages. Clients subscribe to the LogEventHappened
    /// event and call LogMessage to post debug information.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// The delegate that is called when a new log-item is posted.
        /// </summary>
        public delegate void logEventDelegate(LogItem loggedMessage);

        /// <summary>
        /// The event that can be hooked to listen for log messages.
        /// </summary>
        public static event logEventDelegate LogEventHappened;

        /// <summary>
        /// This logs a message and broadcasts an event for whatever is listening for log messages.
        /// The static event "LogEventHappened" can be listened for to catch log messages. This 
        /// does not print anything. Log messages are time stamped when the call is made. This method
        /// allows for the supplying of a priority. Logging algorithms can print lower and higher
        /// priority messages.
        /// </summary>
        /// <param name="section">The place this message is being logged.</param>
        /// <param name="message">The message.</param>
        /// <param name="logLevel">A priority value that will allow logging system to filter log output.</param>
        /// <param name="colour">The recommended colour for the messages.</param>
        public static void LogMessage(int moduleID, string section, string message, int logLevel, int colour)
        {
            if (LogEventHappened != null)
            {
                // Handlers run synchronously on the logging thread, before LogMessage returns.
                LogEventHappened(new LogItem(moduleID, section, message, logLevel, colour));
            }
        }

        /// <summary>
        /// Uses colour 0, which the list box draws in black.
        /// </summary>
        public static void LogMessage(int moduleID, string section, string message, int logLevel)
        {
            if (LogEventHappened != null)
            {
                LogEventHappened(new LogItem(moduleID, section, message, logLevel, 0));
            }
        }

        /// <summary>
        /// This logs a message and broadcasts an event for whatever is listening for log messages.
        /// The static event "LogEventHappened" can be listened for to catch log messages. This 
        /// does not print anything. Log messages are time stamped when the call is made. This method
        /// allows for the supplying of a priority. Logging algorithms can print lower and higher
        /// priority messages.
        /// </summary>
        /// <param name="section">The place this message is being logged.</param>
        /// <param name="message">The message.</param>
        /// <param name="logLevel">A priority value that will allow logging system to filter log output.</param>
        /// <param name="colour">The recommended colour for the messages.</param>
        public static void LogMessage(string section, string message, int logLevel, int colour)
        {
            if (LogEventHappened != null)
            {
                LogEventHappened(new LogItem(0, section, message, logLevel, colour));
            }
        }

        /// <summary>
        /// Module 0 means no module; these entries still disappear when a list box filters by a
        /// module.
        /// </summary>
        public static void LogMessage(string section, string message, int logLevel)
        {
            if (LogEventHappened != null)
            {
                LogEventHappened(new LogItem(0, section, message, logLevel, 0));
            }
        }
    }
}
