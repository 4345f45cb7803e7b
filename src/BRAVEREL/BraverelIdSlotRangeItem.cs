/*
 * Pairs a parameter number with a slot number; ToString returns only the slot, so a list showing
 * these items displays slot numbers.
 */
namespace BRAVEREL
{
    public class BRAVERELIdSlotRangeItem
    {
        private int _parameter = -1;
        private int _slot = -1;

        public BRAVERELIdSlotRangeItem(int parameter_, int slot_)
        {
            _parameter = parameter_;
            _slot = slot_;
        }

        public override string ToString()
        {
            return _slot.ToString();
        }

        public int Parameter { get { return _parameter; } }
        public int Slot { get { return _slot; } }
    }
}
