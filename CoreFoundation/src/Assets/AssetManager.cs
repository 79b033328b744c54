/*
 * Static front for the active AssetLoader. Every load, unload, scene and refresh call goes
 * straight to the loader installed by SetLoader, so SetLoader must run before any of them.
 * Initialize runs the loader's initialization as one coroutine. Update ticks the loader and then
 * raises Updating, and Shutdown stops the loader and clears it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using CoreFoundation.Helpers;

namespace CoreFoundation.Assets
{
    public static class AssetManager
    {
        public static int InvalidId
        {
            get { return -1; }
        }

        /// <summary>
        /// Read by AssetLoader as the cap on how many asynchronous loads run at once.
        /// </summary>
        public static int LoadConcurrency
        {
            get;
            internal set;
        }

        public static int BatchConcurrency {
            get;
            internal set;
        }

        public static int CloneConcurrency {
            get;
            internal set;
        }

        public static AssetLoader Loader
        {
            get { return loader; }
        }

        #region Public Methods
        /// <summary>
        /// Every cache and queue in the loaders is keyed by this value, so two names share an entry
        /// exactly when IOHelper.PathHashCode gives them the same hash.
        /// </summary>
        public static int AssetId(string name)
        {
            return IOHelper.PathHashCode(name);
        }

        public static Object Load(string name)
        {
            return loader.Load(name, null);
        }

        public static Object Load(string name, Type type)
        {
            return loader.Load(name, type);
        }

        public static AssetHandle LoadAsync(string name)
        {
            return loader.LoadAsync(name, null);
        }

        public static AssetHandle LoadAsync<T>(string name) where T : Object
        {
            return loader.LoadAsync(name, typeof(T));
        }

        public static AssetHandle LoadAsync(string name, Type type)
        {
            return loader.LoadAsync(name, type);
        }

        public static bool Unload(string name)
        {
            return loader.Unload(name);
        }

        public static YieldHandle RefreshAsync(bool deepMode)
        {
            return loader.Refresh(deepMode);
        }

        internal static void SetLoader(AssetLoader assetLoader)
        {
            loader = assetLoader;
        }

        internal static IEnumerator Initialize()
        {
            var iter = loader.Initialize();
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }

        /// <summary>
        /// Does nothing when no loader is set. Afterwards, calls that reach the loader need
        /// SetLoader to run again.
        /// </summary>
        internal static void Shutdown()
        {
            if (loader == null)
            {
                return;
            }

            loader.Shutdown();
            loader = null;
        }

        /// <summary>
        /// Updating is raised even when no loader is set.
        /// </summary>
        internal static void Update()
        {
            if (loader != null)
            {
                loader.Update();
            }

            if (Updating != null)
            {
                Updating();
            }
        }

        internal static bool LoadScene(string name) {
            return loader.LoadScene(name);
        }

        internal static bool UnloadScene(string name) {
            return loader.UnloadScene(name);
        }

        internal static YieldHandle LoadSceneAsync(string name) {
            return loader.LoadSceneAsync(name);
        }

        internal static YieldHandle UnloadSceneAsync(string name) {
            return loader.UnloadSceneAsync(name);
        }
        #endregion

        #region Event Spec
        internal static event Action Updating = null;
        #endregion

        private static AssetLoader loader = null;
    }
}
