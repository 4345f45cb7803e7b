/*
 * Reports the result of opening a log file. The single-argument constructor marks success. The
 * two-argument constructor marks failure and stores the error text.
 */
using System;

namespace GarlaTix.Logging
{
    public class LogFileOpenedEventArgs : EventArgs
    {
        private string openedFile;
        private string error;
        private bool success = true;

        public LogFileOpenedEventArgs(string File)
        {
            openedFile = File;
            success = true;
        }

        /// <summary>
        /// Used on failure. Success is false and Error carries the message.
        /// </summary>
        public LogFileOpenedEventArgs(string File, string ErrorMessage)
        {
            openedFile = File;
            error = ErrorMessage;
            success = false;
        }

        public string FileOpened
        {
            get { return openedFile; }
        }

        public string Error
        {
            get { return error; }
        }

        public bool Success
        {
            get { return success; }
        }
    }
}
