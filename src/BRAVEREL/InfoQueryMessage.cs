/*
 * Represents an Info Query command, short name IQ, for a slot range. The shared QueryPollMessage
 * layout produces "IQ device first last workstation".
 */
namespace BRAVEREL
{
    public class InfoQueryMessage : QueryPollMessage
    {
        public InfoQueryMessage(uint deviceNumber_,
                                uint startSlot_,
                                uint endSlot_,
                                uint workstationNumber_)
            : base("Info Query",
                   "IQ",
                   deviceNumber_,
                   startSlot_,
                   endSlot_,
                   workstationNumber_)
        {
            _type = NetworkMessageType.InfoQuery;
        }
    }
}
