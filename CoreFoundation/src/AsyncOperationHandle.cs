/*
 * Wraps a Unity AsyncOperation as a YieldHandle, so progress and completion come straight from the
 * operation rather than from Complete calls. Until an operation is assigned it reports 0 progress
 * and never completes, which keeps a yielding coroutine waiting.
 */
using System;
using UnityEngine;
using YieldInstruction = UnityEngine.YieldInstruction;

namespace CoreFoundation
{
    /// <summary>
    /// AsyncOperation句柄
    /// </summary>
    public class AsyncOperationHandle : YieldHandle
    {
        private AsyncOperation asyncOperation = null;
        private bool assigned = false;

        public override float Progress
        {
            get
            {
                if (asyncOperation == null) return 0f;
                return asyncOperation.progress;
            }
        }

        public override bool IsCompleted
        {
            get
            {
                if (asyncOperation == null) return false;
                return asyncOperation.isDone;
            }
        }

        public AsyncOperationHandle()
        {
            asyncOperation = null;
        }

        public AsyncOperationHandle(AsyncOperation asyncOperation)
        {
            Assign(asyncOperation);
        }

        public void Assign(AsyncOperation asyncOperation)
        {
            // Only the first assignment counts, even one passing null from the constructor; later
            // calls log an error and keep the original operation.
            if (assigned)
            {
                Debug.LogError("AsyncOperation can only be assigned once.");
                return;
            }

            assigned = true;
            this.asyncOperation = asyncOperation;
        }
    }
}
