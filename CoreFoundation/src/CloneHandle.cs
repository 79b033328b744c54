using System;
using UnityEngine;
using YieldInstruction = UnityEngine.YieldInstruction;

namespace CoreFoundation
{
    /// <summary>
    /// 克隆句柄
    /// </summary>
    public class CloneHandle : ProgressHandle
    {
        /// <summary>
        /// 实例化后的对象
        /// </summary>
        public UnityEngine.Object[] Instances { get; internal set; }
    }
}
