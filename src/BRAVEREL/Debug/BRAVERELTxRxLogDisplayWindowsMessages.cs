/*
 * Registers three fixed strings as window message ids when constructed, giving ids for transmit
 * records, receive records and acknowledgements. Registering the same string yields the same id in
 * every process of the session, so the log display can register the same strings and recognise
 * these messages. RegisterWindowMessage returns zero on failure, and zero is then the stored id.
 */
using Braverel.SysUtils;

namespace Braverel.Debug
{
    public class BRAVERELTxRxLogDisplayWindowsMessages
    {
        private const string BRAVEREL_TX_MESSAGE = @"c3ffdeaa-6634-45d5-b62e-aa8769510329";
        private const string BRAVEREL_RX_MESSAGE = @"d52cec32-d8f4-4453-9468-be373bbc67a7";
        private const string BRAVEREL_LOG_MSG_ACK = @"04c7dc55-4bd5-4d5d-beb4-9332ae8771d8";
        private uint _braverelTxMessage = 0;
        private uint _braverelRxMessage = 0;
        private uint _braverelLogMessageAcknowledgement = 0;

        public BRAVERELTxRxLogDisplayWindowsMessages()
        {
            _braverelTxMessage = WinAPI.RegisterWindowMessage(BRAVEREL_TX_MESSAGE);
            _braverelRxMessage = WinAPI.RegisterWindowMessage(BRAVEREL_RX_MESSAGE);
            _braverelLogMessageAcknowledgement = WinAPI.RegisterWindowMessage(BRAVEREL_LOG_MSG_ACK);
        }

        public uint BraverelTxMessage
        {
            get { return _braverelTxMessage; }
        }
        public uint BraverelRxMessage
        {
            get { return _braverelRxMessage; }
        }
        public uint BraverelLogMessageAcknowledgement
        {
            get { return _braverelLogMessageAcknowledgement; }
        }
    }
}
