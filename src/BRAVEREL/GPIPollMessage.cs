namespace BRAVEREL
{
    /// <summary>
    /// GP command for a range of GPIs.
    /// </summary>
    public class GPIPollMessage : QueryPollMessage
    {
        public GPIPollMessage(uint device_, uint first_, uint last_, uint workstation_)
            : base("GPI Poll", "GP", device_, first_, last_, workstation_)
        {
            _type = NetworkMessageType.GPIPoll;
        }
    }
}
