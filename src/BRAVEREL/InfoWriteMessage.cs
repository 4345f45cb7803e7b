/*
 * Represents an Info Write command, short name IW, that sends a quoted message and then the slot
 * number.
 */
namespace BRAVEREL
{
    public class InfoWriteMessage : BraverelNetworkMessage
    {
        private uint   _slot;
        private string _message = string.Empty;

        public InfoWriteMessage(uint deviceNumber_,
                                string message_,
                                uint slot_,
                                uint workstationNumber_)
            : base("Info Write", "IW", deviceNumber_, workstationNumber_)
        {
            _message = message_;
            _slot = slot_;
        }

        /// <summary>
        /// _type is not assigned in this class, so it keeps the InfoWrite default from the base
        /// field.
        /// </summary>
        public override string AssembleCommand()
        {
            return AssembleCommand(_message, _slot);
        }
    }
}
