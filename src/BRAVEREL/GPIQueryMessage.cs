namespace BRAVEREL
{
    /// <summary>
    /// GQ command for a range of GPIs.
    /// </summary>
    public class GPIQueryMessage : QueryPollMessage
    {
        public GPIQueryMessage(uint device_, uint first_, uint last_, uint workstation_)
            : base("GPI Query", "GQ", device_, first_, last_, workstation_)
        {
            _type = NetworkMessageType.GPIQuery;
        }
    }
}
