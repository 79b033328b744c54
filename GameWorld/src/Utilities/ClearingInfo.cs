/*
 * Unpacks a 64-bit result mask from a round into the full-hand type, the type and weight of the
 * head, middle and foot combos, and per-player grand-slam flags.
 */
using System.Collections.Generic;
using GameCommon.Common;

namespace GameWorld.Utilities
{
    public struct ClearingInfo
    {
        public FullCardType fullType;

        public ComboCardType headType;
        public int headWeight;

        public ComboCardType middleType;
        public int middleWeight;

        public ComboCardType footType;
        public int footWeight;

        public bool allGrandSlam;
        public Dictionary<int, bool> grandSlamDict;

        /// <summary>
        /// Reads 4-bit fields at bits 0, 4, 8, 12, 16, 20 and 24, so each type or weight is 0 to
        /// 15. Bit 28 is the all-grand-slam flag, and player i's flag is bit 33+i, because + binds
        /// tighter than &gt;&gt;. For mask 0x200000321 the fields are fullType 1, headType 2 and
        /// headWeight 3, and player 0's flag is true. Bit 32 is not read. A playerCount of 0 gives
        /// an empty dictionary.
        /// </summary>
        public static ClearingInfo Form(long mask, int playerCount)
        {
            ClearingInfo ret = new ClearingInfo();

            ret.fullType = (FullCardType)(int)((mask >> 00) & 0xf);

            ret.headType = (ComboCardType)(int)((mask >> 04) & 0xf);
            ret.headWeight = (int)((mask >> 08) & 0xf);

            ret.middleType = (ComboCardType)(int)((mask >> 12) & 0xf);
            ret.middleWeight = (int)((mask >> 16) & 0xf);

            ret.footType = (ComboCardType)(int)((mask >> 20) & 0xf);
            ret.footWeight = (int)((mask >> 24) & 0xf);

            ret.allGrandSlam = ((mask >> 28) & 0x1) != 0;

            ret.grandSlamDict = new Dictionary<int, bool>();
            for (int i = 0; i < playerCount; ++i)
            {
                ret.grandSlamDict.Add(i, ((mask >> 32 + i + 1) & 0x1) != 0);
            }

            return ret;
        }
    }
}
