/*
 * Hands out int ids from an incrementing counter that skips 0. Ids issued before the counter first
 * wraps are not tracked; after the wrap each issued id is kept in idPool and skipped until Collect
 * releases it.
 */
using System;
using System.Collections.Generic;

namespace CoreFoundation
{
    /// <summary>
    /// 唯一id
    /// </summary>
    public sealed class UniqueId
    {
        public const int Invalid = -1;

        private List<int> idPool = new List<int>();
        private int currentId = 0;
        private int loopIndex = 0;

        /// <summary>
        /// 生成唯一Id
        /// </summary>
        /// <returns></returns>
        public int Generate()
        {
            if (loopIndex == 0)
            {
                currentId = GenerateImpl();
            }
            else
            {
                // After a wrap, values still held are passed over: if 5 is held and the last value
                // was 4, the loop discards 5 and returns 6.
                while (idPool.Contains(currentId = GenerateImpl()))
                {
                }

                idPool.Add(currentId);
            }

            return currentId;
        }

        /// <summary>
        /// 回收唯一id
        /// </summary>
        /// <param name="id">唯一Id</param>
        /// <returns>是否回收成功</returns>
        public bool Collect(int id)
        {
            return idPool.Remove(id);
        }

        /// <summary>
        /// 生成基于时间的唯一Id
        /// </summary>
        /// <returns></returns>
        public static long TimeId()
        {
            return DateTime.Now.Ticks;
        }

        /// <summary>
        /// 生成基于计数的唯一Id
        /// </summary>
        /// <returns></returns>
        private int GenerateImpl()
        {
            currentId++;
            // In an unchecked context the counter runs from int.MaxValue through the negative
            // values up to 0, which is skipped and counted as a wrap.
            if (currentId == 0)
            {
                currentId++;
                loopIndex++;
            }

            return currentId;
        }
    }
}
