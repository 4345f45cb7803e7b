/*
 * Shared base for poll and query commands that address a first-to-last range. Both values are sent
 * in order after the device number, as in "RP 2 1 16 4".
 */
namespace BRAVEREL
{
    /// <summary>
    /// Like LockMessage, it leaves _type to derived constructors.
    /// </summary>
    public abstract class QueryPollMessage : BraverelNetworkMessage
    {
        private uint _first;
        private uint _last;

        public QueryPollMessage(string description_,
                                string commandName_,
                                uint deviceNumber_,
                                uint first_,
                                uint last_,
                                uint workstationNumber_)
            : base(description_, commandName_, deviceNumber_, workstationNumber_)
        {
            _first = first_;
            _last = last_;
        }

        public override string AssembleCommand()
        {
            return base.AssembleCommand(_first, _last);
        }
    }
}
