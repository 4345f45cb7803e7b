namespace BRAVEREL
{
    /// <summary>
    /// RQ command for a range of router destinations.
    /// </summary>
    public class RouterQueryMessage : QueryPollMessage
    {
        public RouterQueryMessage(uint device_, uint first_, uint last_, uint workstation_)
            : base("Router Query", "RQ", device_, first_, last_, workstation_)
        {
            _type = NetworkMessageType.RouterQuery;
        }
    }
}
