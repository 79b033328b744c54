/*
 * Base loader that keeps a weak-reference cache of loaded assets keyed by AssetManager.AssetId and
 * schedules asynchronous loads under a concurrency limit. LoadAsync does one of four things: it
 * defers cache hits to the next Update, attaches repeat requests to the handle already pending for
 * that id, starts a coroutine for LoadAsyncImpl, or queues the id on standbyList. Update prunes
 * dead cache entries, completes deferred hits and promotes standby ids while loadingList stays
 * below AssetManager.LoadConcurrency. When a started load finishes, AssetHandleCallback clears its
 * bookkeeping and caches the result. Subclasses supply the actual loading through the abstract
 * Impl methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

using CoreFoundation.Helpers;

namespace CoreFoundation.Assets
{
    public abstract class AssetLoader
    {
        public static int Concurrency = 10;

        #region predefine
        // when a asset has been loaded completely, remove it and add asset to asset-map
        private static Action<AssetHandle, object[]> handleCallback = AssetHandleCallback;

        // the cached weakreferences will be removed if it's invalid
        private List<int> invalidAssetList = new List<int>();

        // the best way for notify caller of completion is in next frame
        private List<TPair<AssetHandle, Object>> waitForCompleteList = new List<TPair<AssetHandle, Object>>();

        // the standby assets-list, waiting for a free loading slot
        private List<int> standbyList = new List<int>();

        // the loading assets-list, the handles are stored in handle-map
        private List<int> loadingList = new List<int>();
        /// <summary>
        /// Holds one handle per id that is either on standby or loading. Completion of that handle
        /// removes the id from these collections.
        /// </summary>
        private Dictionary<int, AssetHandle> handleMap = new Dictionary<int, AssetHandle>();

        // all loaded assets, held by weak references
        private Dictionary<int, WeakReference> assetMap = new Dictionary<int, WeakReference>();
        #endregion

        #region public methods
        public virtual IEnumerator Initialize()
        {
            yield return null;
        }

        /// <summary>
        /// The order matters: dead entries are dropped first, then deferred cache hits are
        /// completed, and only then are standby loads started.
        /// </summary>
        public virtual void Update()
        {
            // remove invalid assets
            invalidAssetList.Clear();
            var iter = assetMap.GetEnumerator();
            while (iter.MoveNext())
            {
                var value = iter.Current.Value;
                if (!value.IsAlive)
                {
                    invalidAssetList.Add(iter.Current.Key);
                }
            }
            for (var i = 0; i < invalidAssetList.Count; ++i)
            {
                assetMap.Remove(invalidAssetList[i]);
            }

            // complete loads
            for (var i = 0; i < waitForCompleteList.Count; ++i)
            {
                var pair = waitForCompleteList[i];
                pair.Key.Complete(pair.Value);
            }
            waitForCompleteList.Clear();

            // invoke loads
            for (var i = 0; i < standbyList.Count; ++i)
            {
                // Stops promoting once the limit is reached. With a limit of 10 and 8 loads
                // running, only the first two standby ids start in this pass.
                if (loadingList.Count >= AssetManager.LoadConcurrency)
                {
                    break;
                }

                var id = standbyList[i];
                var handle = handleMap[id];

                loadingList.Add(id);
                // Decrementing i after RemoveAt keeps the loop on the element that shifted into
                // this index.
                standbyList.RemoveAt(i--);

                var coroutine = StartCoroutine(RequestLoadAsync, handle);
                handle.Depend(coroutine);
                // Passes the loader itself as user data, so the static callback knows which
                // instance's lists to update.
                handle.Listen(handleCallback, this);
            }
        }

        /// <summary>
        /// Interrupts only in-flight handles that are not yet complete. Standby handles are dropped
        /// from the lists without interruption, and the weak cache and the deferred completions are
        /// left untouched.
        /// </summary>
        public virtual void Shutdown()
        {
            // stop all loading handles
            for (var i = 0; i < loadingList.Count; ++i)
            {
                var id = loadingList[i];
                var handle = handleMap[id];
                if (!handle.IsCompleted)
                {
                    handle.Interrupt(false);
                }
            }

            loadingList.Clear();
            standbyList.Clear();
            handleMap.Clear();
        }

        /// <summary>
        /// Returns a live cached instance when there is one. Otherwise it loads synchronously
        /// through LoadImpl and caches a non-null result, overwriting any dead entry for the id.
        /// </summary>
        public Object Load(string name, Type type)
        {
            var id = AssetManager.AssetId(name);
            WeakReference wr = null;
            Object assetObj = null;
            if (assetMap.TryGetValue(id, out wr))
            {
                assetObj = wr.Target as Object;
                if (wr.IsAlive && assetObj != null)
                {
                    return assetObj;
                }
            }

            assetObj = LoadImpl(name, type);
            if (assetObj != null)
            {
                assetMap[id] = new WeakReference(assetObj);
            }
            return assetObj;
        }

        /// <summary>
        /// Returns a new handle on every call, even when the same asset is already loading.
        /// </summary>
        public AssetHandle LoadAsync(string name, Type type)
        {
            var id = AssetManager.AssetId(name);
            var handle = new AssetHandle(name, type);

            WeakReference wr = null;
            if (assetMap.TryGetValue(id, out wr))
            {
                var assetObj = wr.Target as Object;
                if (wr.IsAlive && assetObj != null)
                {
                    // Cache hits are not completed here; Update completes them on its next pass.
                    waitForCompleteList.Add(new TPair<AssetHandle, Object>(handle, assetObj));
                    return handle;
                }
                // Drops a dead or destroyed entry so the id can be loaded again.
                assetMap.Remove(id);
            }

            // Instead of starting a second load, the new handle is registered through Listen on
            // the handle already stored for this id. The new handle itself is not added to
            // handleMap.
            if (handleMap.ContainsKey(id))
            {
                handleMap[id].Listen(handle);
            }
            else if (loadingList.Count >= AssetManager.LoadConcurrency)
            {
                // When every slot is taken, the id waits on standbyList until Update starts it.
                standbyList.Add(id);
                handleMap.Add(id, handle);
            }
            else
            {
                loadingList.Add(id);
                handleMap.Add(id, handle);

                var coroutine = StartCoroutine(RequestLoadAsync, handle);
                handle.Depend(coroutine);

                handle.Listen(handleCallback, this);
            }

            return handle;
        }

        /// <summary>
        /// UnloadImpl runs before the cache entry is removed because it finds the instance through
        /// that entry. A cached id returns true at once. Otherwise a standby or loading id has its
        /// handle interrupted and removed, and an unknown id returns false.
        /// </summary>
        public bool Unload(string name)
        {
            UnloadImpl(name);

            var id = AssetManager.AssetId(name);
            if (assetMap.Remove(id))
            {
                return true;
            }

            if (standbyList.Remove(id))
            {
                handleMap[id].Interrupt(false);
                handleMap.Remove(id);
            }
            else if (loadingList.Remove(id))
            {
                handleMap[id].Interrupt(false);
                handleMap.Remove(id);
            }
            else
            {
                return false;
            }
            return true;
        }

        public AssetSceneHandle LoadSceneAsync(string name)
        {
            var handle = new AssetSceneHandle(name);
            var coroutine = StartCoroutine(RequestLoadSceneAsync, handle);
            handle.Depend(coroutine);
            return handle;
        }
        
        public AssetSceneHandle UnloadSceneAsync(string name)
        {
            var handle = new AssetSceneHandle(name);
            var coroutine = StartCoroutine(RequestUnloadSceneAsync, handle);
            handle.Depend(coroutine);
            return handle;
        }

        /// <summary>
        /// Runs RefreshAsyncImpl inside RequestRefreshAsync, which completes the returned handle
        /// once the cleanup enumerator finishes.
        /// </summary>
        public YieldHandle Refresh(bool deepMode)
        {
            var handle = new DefaultHandle();
            var coroutine = App.StartCoroutine(RequestRefreshAsync(handle, deepMode));
            handle.Depend(coroutine);
            return handle;
        }

        /// <summary>
        /// Waits for Resources.UnloadUnusedAssets, then runs garbage collection, passing deepMode
        /// on to CoreUtility.GCCollect.
        /// </summary>
        protected virtual IEnumerator RefreshAsyncImpl(YieldHandle handle, bool deepMode)
        {
            var ao = Resources.UnloadUnusedAssets();
            var unloadUnusedAssetsAOHandle = new AsyncOperationHandle(ao);
            handle.Depend(unloadUnusedAssetsAOHandle);
            yield return ao;
            CoreUtility.GCCollect(deepMode);
        }

        private IEnumerator RequestRefreshAsync(DefaultHandle handle, bool deepMode)
        {
            var iter = RefreshAsyncImpl(handle, deepMode);
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }

            handle.Complete();
        }

        protected abstract Object LoadImpl(string name, Type type);
        protected abstract IEnumerator LoadAsyncImpl(AssetHandle context);
        protected abstract void UnloadImpl(string name);
        #endregion

        /// <summary>
        /// Returns null for an unknown id, and also for a known id whose object has been collected.
        /// </summary>
        protected Object GetCacheAsset(int id)
        {
            WeakReference wr = null;
            if (!assetMap.TryGetValue(id, out wr))
            {
                return null;
            }

            return wr.Target as Object;
        }

        private IEnumerator RequestLoadAsync(AssetHandle param)
        {
            var iter = LoadAsyncImpl(param);
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }

        public abstract bool LoadScene(string name);
        public abstract bool UnloadScene(string name);

        private IEnumerator RequestLoadSceneAsync(AssetSceneHandle param)
        {
            var iter = LoadSceneAsyncImpl(param);
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }
        private IEnumerator RequestUnloadSceneAsync(AssetSceneHandle param)
        {
            var iter = UnloadSceneAsyncImpl(param);
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }

        protected abstract IEnumerator LoadSceneAsyncImpl(AssetSceneHandle context);
        protected abstract IEnumerator UnloadSceneAsyncImpl(AssetSceneHandle context);
        
        /// <summary>
        /// A null callback starts nothing and returns null. Otherwise the enumerator is created at
        /// call time and run through App.StartCoroutine.
        /// </summary>
        protected Coroutine StartCoroutine(Func<IEnumerator> callback)
        {
            if (callback == null)
            {
                return null;
            }

            return App.StartCoroutine(callback());
        }

        protected Coroutine StartCoroutine<T>(Func<T, IEnumerator> callback, T param)
        {
            if (callback == null)
            {
                return null;
            }

            return App.StartCoroutine(callback(param));
        }

        /// <summary>
        /// Runs when a started load's handle completes. The id is removed from loadingList and
        /// handleMap whether or not the load succeeded, and only a non-null asset is cached. If the
        /// id is already cached, an error is logged and the existing weak reference is kept.
        /// </summary>
        private static void AssetHandleCallback(AssetHandle handle, object[] userDatas)
        {
            var id = AssetManager.AssetId(handle.Name);

            var assetLoader = userDatas[0] as AssetLoader;
            assetLoader.loadingList.Remove(id);
            assetLoader.handleMap.Remove(id);

            if(handle.Asset == null)
            {
                return;
            }

            if (assetLoader.assetMap.ContainsKey(id))
            {
                Debug.LogErrorFormat("The asset already exists in the loaded cache list: {0}", handle.Name);
            }
            else
                assetLoader.assetMap.Add(id, new WeakReference(handle.Asset));
        }
    }
}
