/*
 * Runs the app lifecycle on top of a Launcher. Prepare and Initialize are coroutines that run the
 * subclass hooks and then let static event handlers veto the step. The frame methods forward to
 * hooks and events only while initialized, and Quit leads to Shutdown. The isInitialized flag is
 * set only by a one-shot Launcher.Initialized handler and cleared by Shutdown, which also drops
 * every static event subscriber.
 */
using UnityEngine;
using System;

namespace CoreFoundation
{
    public abstract class App : Singleton<App>
    {
        /// <summary>
        /// Static shortcuts to the Launcher's GameObject and Transform.
        /// </summary>
        public static GameObject gameObject
        {
            get { return Launcher.Instance.gameObject; }
        }

        public static Transform transform
        {
            get { return Launcher.Instance.transform; }
        }

        /// <summary>
        /// Gives false before the singleton exists, so it can be polled during startup.
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                if (App.Instance == null)
                    return false;
                return App.Instance.isInitialized;
            }
        }

        public static string GetAppArg(string key)
        {
            return Launcher.Platform.GetAppArg(key);
        }

        /// <summary>
        /// Returns true when there is nothing to stop (not initialized, or a shutdown already
        /// running) or when the quit went ahead. Returns false only when QuitGuard vetoed it.
        /// </summary>
        public static bool Quit()
        {
            if (!App.Instance.isInitialized || App.Instance.isShuttingdown) return true;

            // quit guard
            if (App.QuitGuard != null)
            {
                // All handlers share one Whether that starts at true in And mode; if Value reads
                // false after they run, Shutdown never starts.
                var result = new Whether(Whether.Mode.And, true);
                App.QuitGuard.Invoke(result);
                if (!result.Value)
                    return false;
            }

            // shutdown
            Singleton<App>.Instance.Shutdown();

            // quit to operating system
            Helpers.CoreUtility.Quit();

            return true;
        }

        public void Shutdown()
        {
            if (!isInitialized || isShuttingdown)
                return;

            // One snapshot serves both broadcast passes, so objects created by OnShutdown get no
            // OnDidDestroy.
            GameObject[] gameObjects = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];
            for (int i = 0; i < gameObjects.Length; i++)
            {
                GameObject go = gameObjects[i];
                // BroadcastMessage already reaches every descendant, so only roots are messaged;
                // otherwise a child would get the message again for each ancestor level.
                if (go.transform.parent != null)
                    continue;
                go.BroadcastMessage("OnWillDestroy", SendMessageOptions.DontRequireReceiver);
            }

            // Held true around OnShutdown so that a Quit or Shutdown called from inside the hook
            // returns early instead of recursing.
            isShuttingdown = true;

            OnShutdown();

            isShuttingdown = false;

            for (int i = 0; i < gameObjects.Length; i++)
            {
                GameObject go = gameObjects[i];
                if (go.transform.parent != null)
                    continue;
                go.BroadcastMessage("OnDidDestroy", SendMessageOptions.DontRequireReceiver);
            }

            if (App.Shuttingdown != null) App.Shuttingdown();

            // shutdown managers
            Managers.SceneManager.Shutdown();

            // finalize
            isInitialized = false;
            // Every static event is emptied so subscribers from this run cannot fire in a later
            // one; the Launcher is told last.
            App.Preparing = null;
            App.Initializing = null;
            App.Initialized = null;
            App.Updating = null;
            App.LateUpdating = null;
            App.FixedUpdating = null;
            App.Shuttingdown = null;
            App.AppPaused = null;
            App.QuitGuard = null;
            Launcher.Instance.OnShutdown();
        }

        public static Coroutine StartCoroutine(Func<System.Collections.IEnumerator> callback)
        {
            if (callback == null) return null;
            return StartCoroutine(callback());
        }

        public static Coroutine StartCoroutine<T>(Func<T, System.Collections.IEnumerator> callback, T arg)
        {
            if (callback == null) return null;
            return StartCoroutine(callback(arg));
        }

        /// <summary>
        /// Runs on the Launcher, wrapped so that a yielded CoroutineState.Failed ends the routine.
        /// Logs and returns null when there is no Launcher.
        /// </summary>
        public static Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (Launcher.Instance == null)
            {
                Debug.LogError("Launcher instance is null.");
                return null;
            }
            return Launcher.Instance.StartCoroutine(coroutineWrapper(routine));
        }

        public static void StopCoroutine(Coroutine coroutine)
        {
            if (Launcher.Instance == null)
            {
                Debug.LogError("Launcher instance is null.");
                return;
            }
            Launcher.Instance.StopCoroutine(coroutine);
        }

        public static void StopCoroutine(System.Collections.IEnumerator iter)
        {
            if (Launcher.Instance == null)
            {
                Debug.LogError("Launcher instance is null.");
                return;
            }
            Launcher.Instance.StopCoroutine(iter);
        }

        /// <summary>
        /// Steps iter by hand and passes each value on until one equals state; that value is
        /// swallowed and the loop ends. With state Failed, yields null, null, Failed, x come out as
        /// null, null, and x is never reached.
        /// </summary>
        public static System.Collections.IEnumerator BreakCoroutine(System.Collections.IEnumerator iter, CoroutineState state)
        {
            while (iter.MoveNext())
            {
                var result = iter.Current;
                if (result != null && result is CoroutineState && (CoroutineState)result == state)
                    break;
                yield return iter.Current;
            }
        }

        /// <summary>
        /// A bool yielded by OnPreparing is a verdict: true ends the hook loop as success, false
        /// emits CoroutineState.Failed; other values pass through. The Preparing handlers then vote
        /// on one Whether, and a false Value emits Failed.
        /// </summary>
        internal System.Collections.IEnumerator Prepare()
        {
            if (isInitialized)
                yield return true;

            var iter = OnPreparing();
            while (iter.MoveNext())
            {
                var result = iter.Current;
                if (result != null && result is bool)
                {
                    if ((bool)result) break;

                    // failed
                    yield return CoroutineState.Failed;
                }

                yield return iter.Current;
            }

            if (App.Preparing != null)
            {
                var result = new Whether(Whether.Mode.And, true);
                App.Preparing(result);
                if (!result.Value)
                    yield return CoroutineState.Failed;
            }
        }

        /// <summary>
        /// Order: scene manager init, OnInitializing (same bool rule as Prepare), the Initializing
        /// vote, then a check that CameraManager.Main is set. isInitialized becomes true only when
        /// the Launcher raises Initialized.
        /// </summary>
        internal System.Collections.IEnumerator Initialize()
        {
            if (isInitialized)
                yield return true;

            // Declared first so the lambda can unsubscribe itself and fire only once.
            Action<Launcher> initializedCallback = null;
            initializedCallback = (Launcher instance) =>
            {
                Launcher.Initialized -= initializedCallback;
                isInitialized = true;

                OnInitialized();

                // Rechecked because OnInitialized may call Shutdown, which clears the flag and
                // this event.
                if (isInitialized && Initialized != null)
                {
                    Initialized();
                }
            };
            Launcher.Initialized += initializedCallback;

            // init managers 
            var iter = Managers.SceneManager.Initialize();
            while (iter.MoveNext())
                yield return iter.Current;

            iter = OnInitializing();
            while (iter.MoveNext())
            {
                var result = iter.Current;
                if (result != null && result is bool)
                {
                    if ((bool)result) break;

                    // failed
                    yield return CoroutineState.Failed;
                }

                yield return iter.Current;
            }

            if (App.Initializing != null)
            {
                var result = new Whether(Whether.Mode.And, true);
                App.Initializing(result);
                if (!result.Value)
                    yield return CoroutineState.Failed;
            }

            // assert
            if (Managers.CameraManager.Main == null)
            {
                Debug.LogError("The main camera is not set.\nThe main camera can be set up by the CameraManager component.");
                yield return CoroutineState.Failed;
            }
        }

        /// <summary>
        /// Per frame: atom manager, input manager, OnUpdate, Updating handlers, then scene manager.
        /// </summary>
        internal void Update()
        {
            if (!isInitialized)
                return;

            Atomic.AtomManager.Update();
            Inputs.InputManager.Update();

            OnUpdate();

            if (App.Updating != null)
                App.Updating();

            // update managers
            Managers.SceneManager.Update();
        }

        internal void LateUpdate()
        {
            if (!isInitialized)
                return;
            OnLateUpdate();
            if (App.LateUpdating != null)
                App.LateUpdating();
        }

        internal void FixedUpdate()
        {
            if (!isInitialized)
                return;
            OnFixedUpdate();
            if (App.FixedUpdating != null)
                App.FixedUpdating();
        }

        /// <summary>
        /// Unlike the frame methods, not gated on isInitialized.
        /// </summary>
        internal void Pause(bool paused)
        {
            OnPause(paused);
            if (App.AppPaused != null)
                App.AppPaused(paused);
        }

        /// <summary>
        /// The default hooks yield a single null, which carries no verdict, so the step passes.
        /// </summary>
        protected virtual System.Collections.IEnumerator OnPreparing()
        {
            yield return null;
        }

        protected virtual System.Collections.IEnumerator OnInitializing()
        {
            yield return null;
        }

        protected virtual void OnInitialized()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnLateUpdate()
        {
        }

        protected virtual void OnFixedUpdate()
        {
        }

        protected virtual void OnPause(bool paused)
        {
        }

        protected virtual void OnShutdown()
        {
        }

        private static System.Func<System.Collections.IEnumerator, System.Collections.IEnumerator> coroutineWrapper =
            new Func<System.Collections.IEnumerator, System.Collections.IEnumerator>(CoroutineWrapper);

        private static System.Collections.IEnumerator CoroutineWrapper(System.Collections.IEnumerator routine)
        {
            var iter = BreakCoroutine(routine, CoroutineState.Failed);
            while (iter.MoveNext())
                yield return iter.Current;
        }

        /// <summary>
        /// Static events, all nine set to null by Shutdown. For those taking a Whether, a false
        /// Value after the handlers run fails the step.
        /// </summary>
        public static event Action<Whether> Preparing;
        public static event Action<Whether> Initializing;
        public static event Action Initialized;
        public static event Action Updating;
        public static event Action LateUpdating;
        public static event Action FixedUpdating;
        public static event Action Shuttingdown;
        public static event Action<bool> AppPaused;
        public static event Action<Whether> QuitGuard;

        private bool isInitialized = false;
        private bool isShuttingdown = false;
    }
}
