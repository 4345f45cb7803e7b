/*
 * Represents a GPI Set command, short name GS, that turns one GPI on or off. The enabled flag is
 * sent as 1 or 0 after the GPI number, as in "GS 3 5 1 2".
 */
namespace BRAVEREL
{
    public class GpiSetMessage : BraverelNetworkMessage
    {
        private uint _gpiNumber;
        private bool _isEnabled;

        public GpiSetMessage(uint deviceNumber_,
                            uint gpiNumber_,
                            bool isEnabled_,
                            uint workstationNumber_)
            : base("GPI Set", "GS", deviceNumber_, workstationNumber_)
        {
            _gpiNumber = gpiNumber_;
            _isEnabled = isEnabled_;
            _type = NetworkMessageType.GPISet;
        }

        public override string AssembleCommand()
        {
            return base.AssembleCommand(_gpiNumber, _isEnabled);
        }
    }
}
