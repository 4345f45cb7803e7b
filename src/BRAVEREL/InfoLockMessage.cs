namespace BRAVEREL
{
    /// <summary>
    /// IL command locking or unlocking a range of info slots.
    /// </summary>
    public class InfoLockMessage : LockMessage
    {
        public InfoLockMessage(uint device_, uint start_, uint end_, bool isLocked_, uint workstation_)
            : base("Info Lock", "IL", device_, start_, end_, isLocked_, workstation_)
        {
            _type = NetworkMessageType.InfoLock;
        }
    }
}
