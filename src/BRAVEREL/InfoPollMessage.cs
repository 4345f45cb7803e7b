/*
 * Represents an Info Poll command, short name IP, over a range of slots. QueryPollMessage sends
 * the first and last slot, giving text such as "IP 1 10 20 3".
 */
namespace BRAVEREL
{
    public class InfoPollMessage : QueryPollMessage
    {
        public InfoPollMessage(uint deviceNumber_,
                               uint startSlot_,
                               uint endSlot_,
                               uint workstationNumber_)
            : base("Info Poll", 
                   "IP", 
                   deviceNumber_,
                   startSlot_,
                   endSlot_,
                   workstationNumber_)
        {
            _type = NetworkMessageType.InfoPoll;
        }
    }
}
