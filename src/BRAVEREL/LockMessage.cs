/*
 * Base for lock commands that apply a lock flag to a numbered range from start to end.
 */
namespace BRAVEREL
{
    /// <summary>
    /// _type is not set here; it stays InfoWrite unless a derived constructor assigns it.
    /// </summary>
    public abstract class LockMessage : BraverelNetworkMessage
    {
        private uint _start;
        private uint _end;
        private bool _isLocked;

        public LockMessage(string description_,
                           string commandName_,
                           uint deviceNumber_,
                           uint start_,
                           uint end_,
                           bool isLocked_,
                           uint workstationNumber_) 
            : base(description_, commandName_, deviceNumber_, workstationNumber_)
        {
            _start = start_;
            _end = end_;
            _isLocked = isLocked_;
        }

        public override string AssembleCommand()
        {
            // The flag is passed as the integer 1 or 0, so it is written as a digit after the
            // range, as in "start end 1".
            return AssembleCommand(_start, _end, (_isLocked ? 1 : 0));
        }
    }
}
