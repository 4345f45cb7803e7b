/*
 * Checks BRAVERELIdSlotMap, which places each unit's parameters in one slot numbering by offset,
 * answers lookups both ways and trims ranges that overlap, and checks the parsing of
 * BRAVERELInstanceReference. Range builds a BRAVERELIdSlotRange for one unit whose parameters
 * first to last map to the same numbers before the offset is added, and At shows a slot's owner as
 * unit.parameter or "none".
 */
using BRAVEREL;
using Xunit;

namespace Braverel.Tests
{
    public class SlotMapTests
    {
        private static BRAVERELIdSlotRange Range(int device_, int offset_, int first_, int last_)
        {
            BRAVERELIdSlotRange range = new BRAVERELIdSlotRange(device_, offset_);
            for (int slot = first_; slot <= last_; slot++)
            {
                range.SetSlot(slot, slot);
            }
            return range;
        }

        private static string At(BRAVERELIdSlotMap map_, int slot_)
        {
            UnitParameterAddress address = map_.SlotToDeviceParameter(slot_);
            return address == null ? "none" : address.UnitNumber + "." + address.ParameterNumber;
        }

        [Fact]
        public void MapsDeviceParametersToSlots()
        {
            BRAVERELIdSlotMap map = new BRAVERELIdSlotMap(1, 100);
            map.Add(Range(1, 0, 1, 10));
            map.Add(Range(2, 20, 1, 5));
            map.Add(Range(3, 95, 1, 10));
            map.Add(Range(4, 0, 8, 12));

            // Unit 2's parameters 1 to 5 sit at offset 20, in slots 21 to 25, so parameter 3 is
            // slot 23, parameter 9 gives -1 and slot 26 has no owner.
            Assert.Equal(23, map.GetSlot(2, 3));
            Assert.Equal(-1, map.GetSlot(2, 9));
            Assert.Equal(0, map.GetSlot(3, 1));
            // Unit 4's range 8 to 12 overlaps unit 1's 1 to 10: slot 7 stays with unit 1 while
            // slot 8 goes to unit 4.
            Assert.Equal(new[] { "2.3", "none", "1.7", "4.8" }, new[] { At(map, 23), At(map, 26), At(map, 7), At(map, 8) });
            Assert.True(map.ContainsParameter(2, 5) && !map.ContainsParameter(2, 6));
            Assert.Equal(2, map.ErrorMessages.Count);
            Assert.Empty(map.ErrorMessages);

            BRAVERELInstanceReference reference = new BRAVERELInstanceReference("Device=4,offset=100");
            Assert.True(reference.IsValid);
            // ToString writes the keys in lower case; an offset that is not a number makes the
            // reference invalid.
            Assert.Equal("device=4,offset=100", reference.ToString());
            Assert.False(new BRAVERELInstanceReference("device=4,offset=x").IsValid);
        }

        [Fact]
        public void OverlapsAreTrimmedByLiteralSlotAndReportedForTheReducedRange()
        {
            BRAVERELIdSlotMap map = new BRAVERELIdSlotMap(1, 4096);
            map.Add(Range(1, 0, 1, 10));
            map.Add(Range(2, 5, 1, 10));
            // Unit 2 at offset 5 claims slots 6 to 15, so unit 1 keeps slots 1 to 5 and the single
            // warning names that reduced range.
            Assert.Equal(new[] { "1.5", "2.1" }, new[] { At(map, 5), At(map, 6) });
            Assert.Equal("Slot overlap warning: Unit #1 reduced slot range to 1-5", Assert.Single(map.ErrorMessages));

            map.Clear();
            map.Add(Range(1, 100, 1, 10));
            map.Add(Range(2, 0, 105, 120));
            // Unit 1 at offset 100 holds slots 101 to 110 and unit 2 at offset 0 claims slots 105
            // to 120, so slot 104 is still unit 1's parameter 4 and from 105 the slots belong to
            // unit 2.
            Assert.Equal(new[] { "1.4", "2.105", "2.106" }, new[] { At(map, 104), At(map, 105), At(map, 106) });
        }
    }
}
