using System;
using System.Runtime.InteropServices;
using Braverel.Comms;

namespace Braverel.Debug
{
    /// <summary>
    /// One comms message as the Tx/Rx log display reads it from memory: a sequential block with
    /// in-line strings, so it can be copied with Marshal.StructureToPtr.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TxRxDebugData
    {
        /// <summary>
        /// 0 when the direction is unknown, 1 for transmit and 2 for receive.
        /// </summary>
        private int _direction;
        /// <summary>
        /// The message time in ticks (DateTime.Ticks).
        /// </summary>
        public long TimeStamp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ApplicationName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
        public string Message;

        public TxRxDebugData(OnTxRxDebugEventArgs args_)
        {
            _direction = 0;
            TimeStamp = args_.TimeStamp.Ticks;
            ApplicationName = string.Empty;
            Message = args_.Message;
            IsTx = args_.IsTx;
        }

        public bool? IsTx
        {
            get { return 0 == _direction ? (bool?)null : 1 == _direction; }
            set { _direction = !value.HasValue ? 0 : value.Value ? 1 : 2; }
        }
    }
}
