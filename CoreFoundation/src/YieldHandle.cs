/*
 * Base for awaitable handles: keepWaiting is sealed to the negation of IsCompleted, so a coroutine
 * yielding a handle resumes once it is complete. Complete takes effect only after every handle
 * registered with Depend is complete, then runs OnCompleted, the Listen callbacks, and Complete on
 * each listening handle with the same arguments. Interrupt ends the handle early, stopping
 * dependent coroutines and interrupting unfinished dependencies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// 加载句柄
    /// </summary>
    public abstract class YieldHandle : CustomYieldInstruction
    {
        /// <summary>
        /// Stores one of two callback shapes; Invoke prefers the single-argument form and falls
        /// back to the one that also gets the stored user data.
        /// </summary>
        private struct CallbackInfo : ICallbackInfo
        {
            private Action<YieldHandle> simple;
            private Action<YieldHandle, object[]> callback;
            private object[] userDatas;
            public CallbackInfo(Action<YieldHandle> callback)
            {
                simple = callback;
                this.callback = null;
                userDatas = null;
            }
            public CallbackInfo(Action<YieldHandle, object[]> callback, object[] userDatas)
            {
                simple = null;
                this.callback = callback;
                this.userDatas = userDatas;
            }

            public void Invoke(YieldHandle handle)
            {
                if (simple != null)
                {
                    simple(handle);
                }
                else if (callback != null)
                {
                    callback(handle, userDatas);
                }
                else
                {
                    Debug.LogError("YieldHandle listener callback is null.");
                }
            }
        }

        /// <summary>
        /// Typed variant: the handle is passed with an as cast, so a callback for a type this
        /// handle is not receives null.
        /// </summary>
        private struct CallbackInfo<T> : ICallbackInfo where T : YieldHandle
        {
            private Action<T> simple;
            private Action<T, object[]> callback;
            private object[] userDatas;
            public CallbackInfo(Action<T> callback)
            {
                simple = callback;
                this.callback = null;
                userDatas = null;
            }
            public CallbackInfo(Action<T, object[]> callback, object[] userDatas)
            {
                simple = null;
                this.callback = callback;
                this.userDatas = userDatas;
            }

            public void Invoke(YieldHandle handle)
            {
                if (simple != null)
                {
                    simple(handle as T);
                }
                else if (callback != null)
                {
                    callback(handle as T, userDatas);
                }
                else
                {
                    Debug.LogError("YieldHandle listener callback is null.");
                }
            }
        }

        private interface ICallbackInfo
        {
            void Invoke(YieldHandle handle);
        }

        private bool isCompleted = false;
        /// <summary>
        /// Keyed by the delegate itself, so delegates that compare equal, same method and target,
        /// occupy one entry.
        /// </summary>
        private Dictionary<Delegate, ICallbackInfo> listenCallbackMap = new Dictionary<Delegate, ICallbackInfo>();
        /// <summary>
        /// Handles completed in turn, with the same arguments, when this one completes.
        /// </summary>
        private List<YieldHandle> listenHandleList = new List<YieldHandle>();
        /// <summary>
        /// Gates Complete and drives the default Progress.
        /// </summary>
        private List<YieldHandle> dependHandleList = new List<YieldHandle>();
        /// <summary>
        /// Coroutines stopped by Interrupt; they play no part in normal completion.
        /// </summary>
        private List<Coroutine> dependCoroutineList = new List<Coroutine>();

        /// <summary>
        /// 进度
        /// </summary>
        public virtual float Progress
        {
            get
            {
                var progress = 0f;
                // Each dependency gets an equal share: three at 1, 0.5 and 0 give 0.5. With none
                // the division yields infinity but the loop never runs, so progress is 0.
                var subLength = 1f / dependHandleList.Count;
                for (var i = 0; i < dependHandleList.Count; i++)
                {
                    progress += dependHandleList[i].Progress * subLength;
                }

                return progress;
            }
        }

        /// <summary>
        /// 判断Handle是否完成
        /// </summary>
        public virtual bool IsCompleted { get { return isCompleted; } }
        public sealed override bool keepWaiting { get { return !IsCompleted; } }

        public void Listen(Action<YieldHandle> callback)
        {
            if (!CheckCompleted()) return;

            if (callback == null) 
            {
                Debug.LogException(new ArgumentNullException("callback"));
                return;
            }

            // Registering the same plain callback again keeps the first entry.
            if (!listenCallbackMap.ContainsKey(callback))
            {
                listenCallbackMap.Add(callback, new CallbackInfo(callback));
            }
        }

        public void Listen<T>(Action<T> callback) where T : YieldHandle
        {
            if (!CheckCompleted()) return;

            if (callback == null) 
            {
                Debug.LogException(new ArgumentNullException("callback"));
                return;
            }

            if (!listenCallbackMap.ContainsKey(callback))
            {
                listenCallbackMap.Add(callback, new CallbackInfo<T>(callback));
            }
        }

        public void Listen(Action<YieldHandle, object[]> callback, params object[] userDatas)
        {
            if (!CheckCompleted()) return;

            if (callback == null) 
            {
                Debug.LogException(new ArgumentNullException("callback"));
                return;
            }

            // Re-registering a callback with user data replaces the stored data instead of adding
            // a second entry.
            if (listenCallbackMap.ContainsKey(callback))
            {
                listenCallbackMap[callback] = new CallbackInfo(callback, userDatas);
            }
            else
            {
                listenCallbackMap.Add(callback, new CallbackInfo(callback, userDatas));
            }
        }

        public void Listen<T>(Action<T, object[]> callback, params object[] userDatas) where T : YieldHandle
        {
            if (!CheckCompleted()) return;

            if (callback == null) 
            {
                Debug.LogException(new ArgumentNullException("callback"));
                return;
            }

            if (listenCallbackMap.ContainsKey(callback))
            {
                listenCallbackMap[callback] = new CallbackInfo<T>(callback, userDatas);
            }
            else
            {
                listenCallbackMap.Add(callback, new CallbackInfo<T>(callback, userDatas));
            }
        }

        public void Listen(YieldHandle handle)
        {
            if (!CheckCompleted()) return;

            if (handle == null) 
            {
                Debug.LogException(new ArgumentNullException("handle"));
                return;
            }

            // Each listening handle is stored once; it is completed, not just notified, so it goes
            // through its own dependency check.
            if (!listenHandleList.Contains(handle))
            {
                listenHandleList.Add(handle);
            }
        }

        public void Depend(Coroutine coroutine)
        {
            if (!CheckCompleted()) return;

            if (coroutine == null) 
            {
                Debug.LogException(new ArgumentNullException("coroutine"));
                return;
            }

            // Coroutines are kept only so Interrupt can stop them; Complete never waits on them.
            if (!dependCoroutineList.Contains(coroutine))
            {
                dependCoroutineList.Add(coroutine);
            }
        }

        public void Depend(YieldHandle handle)
        {
            if (!CheckCompleted()) return;

            if (handle == null) 
            {
                Debug.LogException(new ArgumentNullException("handle"));
                return;
            }

            // A handle is listed once; adding one makes Complete return early until that handle
            // reports completion.
            if (!dependHandleList.Contains(handle))
            {
                dependHandleList.Add(handle);
            }
        }

        public bool Undepend(Coroutine coroutine)
        {
            // Dependencies can no longer be removed once the handle is complete; false is returned
            // then as well as for null or unknown entries.
            if (!CheckCompleted()) return false;

            if (coroutine == null) return false;

            return dependCoroutineList.Remove(coroutine);
        }

        public bool Undepend(YieldHandle handle)
        {
            if (!CheckCompleted()) return false;

            if (handle == null) return false;

            return dependHandleList.Remove(handle);
        }

        public void Complete(params object[] args)
        {
            if (isCompleted)
            {
                Debug.LogWarning("Repeat submit complete.");
                return;
            }

            // While any dependency is unfinished Complete returns without marking or notifying,
            // and nothing here retries later; the caller calls it again, for instance by having
            // each dependency Listen to this handle so its completion re-runs Complete.
            for (int i = 0; i < dependHandleList.Count; i++)
            {
                if (!dependHandleList[i].IsCompleted)
                {
                    return;
                }
            }

            // The flag is set before any callback runs, so in the base class callbacks already see
            // the handle as complete, their Listen and Depend calls are refused, and a nested
            // Complete only warns.
            isCompleted = true;
            // Subclass work in OnCompleted happens before listeners are notified.
            OnCompleted(args);
            var iter = listenCallbackMap.GetEnumerator();
            while (iter.MoveNext())
            {
                iter.Current.Value.Invoke(this);
            }
            
            for (int i = 0; i < listenHandleList.Count; i++)
            {
                // A listening handle whose own dependencies are unfinished ignores this call and
                // stays open.
                listenHandleList[i].Complete(args);
            }
        }

        public virtual void Interrupt(bool fireCompletion)
        {
            if (!CheckCompleted()) return;

            for (int i = 0; i < dependCoroutineList.Count; i++)
            {
                App.StopCoroutine(dependCoroutineList[i]);
            }

            // Only callbacks fire on interrupt: OnCompleted is not called and listening handles
            // are not completed, and the isCompleted flag is still false while these callbacks
            // run.
            if (fireCompletion)
            {
                var iter = listenCallbackMap.GetEnumerator();
                while (iter.MoveNext())
                {
                    iter.Current.Value.Invoke(this);
                }
            }

            for (int i = 0; i < dependHandleList.Count; i++)
            {
                YieldHandle handle = dependHandleList[i];
                // Unfinished dependencies are interrupted recursively with the same flag, so their
                // callbacks and coroutines follow the same choice.
                if (!handle.IsCompleted)
                {
                    handle.Interrupt(fireCompletion);
                }
            }
            dependHandleList.Clear();
            // Clearing dependencies and setting the flag last leave the handle complete in the
            // base IsCompleted, so keepWaiting turns false for a waiting coroutine.
            isCompleted = true;
        }

        /// <summary>
        /// Hook for subclasses, called once per successful Complete with its arguments.
        /// </summary>
        protected virtual void OnCompleted(object[] args) { }

        /// <summary>
        /// Returns true while the handle is still open, meaning the caller may proceed; it reads
        /// the virtual IsCompleted, so wrapper handles lock as soon as their operation finishes.
        /// </summary>
        protected bool CheckCompleted()
        {
            if (IsCompleted)
            {
                Debug.LogError("The handle has been completed does not support operation.");
                return false;
            }

            return true;
        }
    }
}
