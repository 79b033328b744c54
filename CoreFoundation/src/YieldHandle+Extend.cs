/*
 * Supplies ready-made YieldHandle variants: a plain handle finished only by Complete, one whose
 * progress is set by hand, one that sums weighted child handles, and one that runs child handles
 * as consecutive segments of the 0 to 1 range. Every mutator first calls CheckCompleted, so a
 * finished handle refuses further changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// 默认句柄
    /// </summary>
    public class DefaultHandle : YieldHandle
    {
    }

    /// <summary>
    /// 进度句柄，手动控制进度
    /// </summary>
    public class ProgressHandle : YieldHandle
    {
        public override float Progress { get { return progress; } }
        private float progress = 0f;

        public ProgressHandle()
        {
            progress = 0f;
        }

        public ProgressHandle(float progress)
        {
            this.progress = progress;
        }

        public void SetProgress(float progress)
        {
            // CheckCompleted is false once the handle is finished, so progress freezes at its last
            // value after Complete.
            if (!CheckCompleted()) return;

            this.progress = progress;
        }
    }

    /// <summary>
    /// 并行句柄，可添加多个不同权重的子句柄
    /// </summary>
    public class ParallelHandle : YieldHandle
    {
        private Dictionary<YieldHandle, float> handleMap = new Dictionary<YieldHandle, float>();

        public override float Progress
        {
            get
            {
                var progress = 0f;
                var iter = handleMap.GetEnumerator();
                while (iter.MoveNext())
                {
                    // Each child contributes its own progress times its weight; with halves on
                    // children at 1 and 0.4 the result is 0.7.
                    progress += iter.Current.Key.Progress * iter.Current.Value;
                }

                return progress;
            }
        }

        public override bool IsCompleted
        {
            get
            {
                var iter = handleMap.GetEnumerator();
                while (iter.MoveNext())
                {
                    if (!iter.Current.Key.IsCompleted)
                    {
                        return false;
                    }
                }

                // All children being done is not enough: the handle's own Complete must also have
                // run.
                return base.IsCompleted;
            }
        }

        public ParallelHandle(params YieldHandle[] handles)
        {
            if (handles == null || handles.Length == 0) return;

            // Children share the range equally, so four handles get 0.25 each; Dictionary.Add
            // throws if the same handle is passed twice.
            float length = 1f / handles.Length;
            for (var i = 0; i < handles.Length; i++)
            {
                handleMap.Add(handles[i], length);
            }
        }

        public void Add(YieldHandle handle, float length)
        {
            if (!CheckCompleted()) return;

            if (handle == null || length <= 0f)
            {
                Debug.LogException(new System.ArgumentException("Invalid argument."));
                return;
            }

            float total = 0f;
            var iter = handleMap.GetEnumerator();
            while (iter.MoveNext())
            {
                total += iter.Current.Value;
            }

            if (total >= 1f)
            {
                Debug.LogWarning("Total progress is out of range.");
            }
            else
            {
                // The new weight is clamped to what remains: with 0.75 already assigned, a request
                // of 0.5 becomes 0.25.
                length = Mathf.Min(1f - total, length);
                handleMap.Add(handle, length);
            }
        }
    }

    /// <summary>
    /// 连续句柄，后面的句柄需要在前面的句柄执行完毕才执行。
    /// </summary>
    public class StepHandle : YieldHandle
    {
        private YieldHandle handle = null;
        private float progress = 0f;
        private float length = 0f;

        public override float Progress
        {
            get
            {
                if (handle == null) return progress;
                return progress + handle.Progress * length;
            }
        }

        public StepHandle(YieldHandle handle, float length)
        {
            NextStep(handle, length);
        }

        public void NextStep(YieldHandle handle, float length)
        {
            if (!CheckCompleted()) return;

            if (handle == null || length <= 0f)
            {
                Debug.LogException(new System.ArgumentException("Invalid argument."));
                return;
            }

            if (progress + this.length >= 1f)
            {
                Debug.LogWarning("Progress is out of range.");
                return;
            }

            // The previous step's share is folded into the fixed base. Example: after
            // StepHandle(a, 0.4), NextStep(b, 0.8) gives base 0.4 and length min(0.6, 0.8) = 0.6,
            // so Progress is 0.4 + b.Progress * 0.6.
            progress += this.length;
            this.handle = handle;
            this.length = Mathf.Min(1f - progress, length);
        }
    }
}
