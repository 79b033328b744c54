/*
 * Loads card, combo and full-hand sprites from Resources and caches each by name in its own
 * dictionary, so repeated requests skip Resources.Load. Each loader builds a path from its fixed
 * folder prefix and the given name; for example, "A" becomes "Textures/UI/Cards/Card_A".
 */
using GameCommon.Common;
using System.Collections.Generic;
using UnityEngine;

namespace GameWorld.Utilities
{
    public static class CardAssets
    {
        /// <summary>
        /// Each dictionary holds only successful loads. A name whose sprite was not found is loaded
        /// again on every call and returns null each time.
        /// </summary>
        private static Dictionary<string, Sprite> cardDict = new Dictionary<string, Sprite>();
        private static Dictionary<string, Sprite> comboDict = new Dictionary<string, Sprite>();
        private static Dictionary<string, Sprite> fullDict = new Dictionary<string, Sprite>();


        public static Sprite LoadCard(string name)
        {
            Sprite spr = null;
            if (cardDict.TryGetValue(name, out spr))
            {
                return spr;
            }

            // Only reached on a cache miss. The path is relative to a Resources folder and has no
            // file extension.
            spr = Resources.Load<Sprite>(string.Format("Textures/UI/Cards/Card_{0}", name));
            if (spr != null)
            {
                cardDict.Add(name, spr);
            }
            return spr;
        }
        public static Sprite LoadCombo(string name)
        {
            Sprite spr = null;
            if (comboDict.TryGetValue(name, out spr))
            {
                return spr;
            }

            spr = Resources.Load<Sprite>(string.Format("Textures/UI/Room/Room_Combo_{0}", name));
            if (spr != null)
            {
                comboDict.Add(name, spr);
            }
            return spr;
        }
        public static Sprite LoadFull(string name)
        {
            Sprite spr = null;
            if (fullDict.TryGetValue(name, out spr))
            {
                return spr;
            }

            spr = Resources.Load<Sprite>(string.Format("Textures/UI/Room/Room_Full_{0}", name));
            if (spr != null)
            {
                fullDict.Add(name, spr);
            }
            return spr;
        }
    }
}
