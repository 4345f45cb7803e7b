namespace BRAVEREL
{
    /// <summary>
    /// RL command locking or unlocking a range of router destinations.
    /// </summary>
    public class RouterLockMessage : LockMessage
    {
        public RouterLockMessage(uint device_, uint start_, uint end_, bool isLocked_, uint workstation_)
            : base("Router Lock", "RL", device_, start_, end_, isLocked_, workstation_)
        {
            _type = NetworkMessageType.RouterLock;
        }
    }
}
