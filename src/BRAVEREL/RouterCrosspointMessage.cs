/*
 * Represents a Router Crosspoint command, short name RC, that routes a source to a destination
 * with an optional quoted mask. The stored mask always starts with a quote followed by a comma.
 */
using System;

namespace BRAVEREL
{
    public class RouterCrosspointMessage : BraverelNetworkMessage
    {
        private uint _source;
        private uint _destination;
        private string _mask = string.Empty;

        public RouterCrosspointMessage(uint deviceNumber_,
                                       uint source_,
                                       uint destination_,
                                       string mask_,
                                       uint workstationNumber_)
            : base("Router Crosspoint", "RC", deviceNumber_, workstationNumber_)
        {
            _source = source_;
            _destination = destination_;

            // Example: a mask of "abc" or ",abc" becomes "',abc'". A null mask throws here.
            if (!mask_.StartsWith("',")) _mask = mask_.StartsWith(",") ? "'" : "',";
            _mask+= mask_;
            // A mask that already ends in a quote gets none added, so "',abc'" passes through
            // unchanged.
            if (!mask_.EndsWith("'")) _mask+= "'";

            _type = NetworkMessageType.RouterCrosspoint;
        }

        public RouterCrosspointMessage(uint deviceNumber_,
                                       uint source_,
                                       uint destination_,
                                       uint workstationNumber_)
            : base("Router Crosspoint", "RC", deviceNumber_, workstationNumber_)
        {
            _source = source_;
            _destination = destination_;
            // Without a mask, the default "','" already starts and ends with a quote.
            // AssembleCommand leaves it as is, giving "RC 1 2 3 ',' 5".
            _mask = "','";

            _type = NetworkMessageType.RouterCrosspoint;
        }

        public override string AssembleCommand()
        {
            return AssembleCommand(_source, _destination, _mask);
        }
    }
}
