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
        public static int InvaildId
        {
            get { return -1; }
        }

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
        public static int AssetId(string name)
        {
            return IOHelper.PathHashCode(name);
        }

        public static Object Load(string name)
        {
            var result = loader.Load(name, null);
            return result;
        }

        public static Object Load(string name, Type type)
        {
            var result = loader.Load(name, type);
            return result;
        }

        public static AssetHandle LoadAsync(string name)
        {
            var result = loader.LoadAsync(name, null);
            return result;
        }

        public static AssetHandle LoadAsync<T>(string name) where T : Object
        {
            var result = loader.LoadAsync(name, typeof(T));
            return result;
        }

        public static AssetHandle LoadAsync(string name, Type type)
        {
            var result = loader.LoadAsync(name, type);
            return result;
        }

        public static bool Unload(string name)
        {
            var result = loader.Unload(name);
            return result;
        }

        public static YieldHandle RefreshAsync(bool deepMode)
        {
            var result = loader.Refresh(deepMode);
            return result;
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

        internal static void Shutdown()
        {
            if (loader == null)
            {
                return;
            }

            loader.Shutdown();
            loader = null;
        }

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
            var result = loader.LoadScene(name);
            return result;
        }

        internal static bool UnloadScene(string name) {
            var result = loader.UnloadScene(name);
            return result;
        }

        internal static YieldHandle LoadSceneAsync(string name) {
            var result = loader.LoadSceneAsync(name);
            return result;
        }

        internal static YieldHandle UnloadSceneAsync(string name) {
            var result = loader.UnloadSceneAsync(name);
            return result;
        }
        #endregion

        #region Event Spec
        internal static event Action Updating = null;
        #endregion

        private static AssetLoader loader = null;
    }
}
