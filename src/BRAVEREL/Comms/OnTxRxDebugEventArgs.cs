using System;

namespace Braverel.Comms
{
    /// <summary>
    /// Carries one transmitted or received comms message for debugging: its direction, text and time.
    /// </summary>
    public class OnTxRxDebugEventArgs : EventArgs
    {
        /// <summary>
        /// True when transmitted, false when received, null when the direction is unknown.
        /// </summary>
        public bool? IsTx;
        public string Message = string.Empty;
        public DateTime TimeStamp = DateTime.Now;
    }
}
