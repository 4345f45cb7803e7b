/*
 * Represents a Router Modify command, short name RM. It sends a database number, an index, a
 * quoted name and a tally-dump flag as 1 or 0.
 */
namespace BRAVEREL
{
    public class RouterModifyMessage : BraverelNetworkMessage
    {
        private uint _database;
        private uint _index;
        private bool _tallyDump;
        private string _name = string.Empty;

        public RouterModifyMessage(uint deviceNumber_,
                                   uint database_,
                                   uint index_,
                                   string name_,
                                   bool tallyDump_,
                                   uint workstationNumber_)
            : base("Router Modify", "RM", deviceNumber_, workstationNumber_)
        {
            _database = database_;
            _index = index_;
            _name = name_;
            _tallyDump = tallyDump_;
            _type = NetworkMessageType.RouterModify;
        }

        public override string AssembleCommand()
        {
            // This order matches the uusb check in AreValidParameters, so StringToMessage can
            // rebuild the message from text such as "RM 1 2 5 'Cam' 0".
            return AssembleCommand(_database, _index, _name, (_tallyDump ? 1 : 0));
        }
    }
}
