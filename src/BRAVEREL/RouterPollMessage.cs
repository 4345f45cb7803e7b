/*
 * Represents a Router Poll command, short name RP, over a range of destinations. It uses the
 * first-to-last layout of QueryPollMessage, as in "RP 2 1 16 4".
 */
namespace BRAVEREL
{
    public class RouterPollMessage : QueryPollMessage
    {
        public RouterPollMessage(uint deviceNumber_,
                                 uint firstDestination_,
                                 uint lastDestination_,
                                 uint workstationNumber_)
            : base("Router Poll",
                   "RP",
                   deviceNumber_,
                   firstDestination_,
                   lastDestination_,
                   workstationNumber_)
        {
            _type = NetworkMessageType.RouterPoll;
        }
    }
}
