using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation.Helpers {
    /// <summary>
    /// Process-wide helpers: quitting, garbage collection and building dictionaries.
    /// </summary>
    public static class CoreUtility {
        /// <summary>
        /// Ends the player as Application.Quit does; the launcher then shuts the app down.
        /// </summary>
        public static void Quit() {
            Application.Quit();
        }

        /// <summary>
        /// Deep mode also runs pending finalizers and collects what they released.
        /// </summary>
        public static void GCCollect(bool deepMode) {
            GC.Collect();
            if (deepMode) {
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Pairs keys and values by index into a new dictionary; surplus entries of the longer list
        /// are ignored and a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<TKey, TValue> MakeDictionary<TKey, TValue>(IList<TKey> keys, IList<TValue> values) {
            var result = new Dictionary<TKey, TValue>();
            int count = Math.Min(keys.Count, values.Count);
            for (int i = 0; i < count; ++i) {
                result[keys[i]] = values[i];
            }
            return result;
        }
    }
}
