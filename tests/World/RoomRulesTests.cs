/*
 * Checks that RoomData decodes a room's mode mask into its settings, and that ClearingInfo.Form
 * unpacks a packed long into row types, weights and grand-slam flags.
 */
using GameCommon.Common;
using GameWorld;
using GameWorld.Utilities;
using Xunit;

namespace Tests.World
{
    public class RoomRulesTests
    {
        [Theory]
        [InlineData(0x00100124, 4, 20, true, false, false, false, 62)]
        [InlineData(0x00000833, 3, 30, false, false, false, true, 0)]
        [InlineData(0x00200A02, 2, 0, false, true, false, false, 53)]
        [InlineData(0x00400C02, 2, 0, false, false, true, false, 58)]
        [InlineData(0x00601802, 2, 0, false, false, false, false, 53)]
        public void RoomDataDecodesModeMask(int mask, int people, int rounds, bool aa, bool special, bool headEx, bool joker, int horse)
        {
            var room = new RoomData(7, mask);
            Assert.Equal((people, rounds, aa, special, headEx, joker, (byte)horse),
                (room.PeopleCount, room.RoundCount, room.IsAA, room.SpecialCard, room.HeadEx, room.Joker, room.Horse));
            // MoreColor must match bit 0x1000 of the mask. Only 0x00601802 has that bit set, since
            // 0x1802 & 0x1000 is 0x1000.
            Assert.Equal((mask & 0x1000) != 0, room.MoreColor);
        }

        [Fact]
        public void ClearingInfoUnpacksRowsAndGrandSlams()
        {
            // Bit 34 needs the long literal 1L, because an int shift by 34 is taken mod 32 and
            // would set bit 2 instead. The other terms fit in an int, and the packed 2, 5 and 9
            // come back as the weights checked below.
            long mask = 3 | 1 << 4 | 2 << 8 | 2 << 12 | 5 << 16 | 7 << 20 | 9 << 24 | 1 << 28 | 1L << 34;
            var info = ClearingInfo.Form(mask, 3);
            Assert.Equal(FullCardType.AllPair, info.fullType);
            Assert.Equal((ComboCardType.Pair, 2), (info.headType, info.headWeight));
            Assert.Equal((ComboCardType.TwoPair, 5), (info.middleType, info.middleWeight));
            Assert.Equal((ComboCardType.Quads, 9), (info.footType, info.footWeight));
            Assert.True(info.allGrandSlam);
            Assert.Equal(new[] { false, true, false }, new[] { info.grandSlamDict[0], info.grandSlamDict[1], info.grandSlamDict[2] });
        }
    }
}
