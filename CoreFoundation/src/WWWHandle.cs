/*
 * Wraps a WWW request as a YieldHandle: Progress and IsCompleted read the request directly,
 * reporting 0 and not completed until one is assigned.
 */
using UnityEngine;
using YieldInstruction = UnityEngine.YieldInstruction;

namespace CoreFoundation
{
    /// <summary>
    /// WWW句柄
    /// </summary>
    public class WWWHandle : YieldHandle
    {
        private WWW www = null;
        private bool assigned = false;

        public override float Progress
        {
            get
            {
                if (www == null) return 0f;
                return www.progress;
            }
        }

        public override bool IsCompleted
        {
            get
            {
                if (www == null) return false;
                return www.isDone;
            }
        }

        public WWWHandle()
        {
            www = null;
        }

        public WWWHandle(WWW www)
        {
            Assign(www);
        }

        public void Assign(WWW www)
        {
            // The first Assign wins, including a null one from the constructor; any later call
            // logs an error and changes nothing.
            if (assigned)
            {
                Debug.LogError("WWW can only be assigned once in WWWHandle.");
                return;
            }

            assigned = true;
            this.www = www;
        }
    }
}
