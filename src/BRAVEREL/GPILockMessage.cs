namespace BRAVEREL
{
    /// <summary>
    /// GL command locking or unlocking a range of GPIs.
    /// </summary>
    public class GPILockMessage : LockMessage
    {
        public GPILockMessage(uint device_, uint start_, uint end_, bool isLocked_, uint workstation_)
            : base("GPI Lock", "GL", device_, start_, end_, isLocked_, workstation_)
        {
            _type = NetworkMessageType.GPILock;
        }
    }
}
