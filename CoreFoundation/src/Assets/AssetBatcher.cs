/*
 * Queues named asset requests, hands back a placeholder handle for each one at once, and later
 * loads them through AssetManager.LoadAsync while capping how many loads run together. Request and
 * Cancel fill and trim the paired handleMap and standbyList. handleMap holds every entry that is
 * queued or loading, and standbyList holds only the queued ones, so their difference is the number
 * of loads in flight. Begin starts one coroutine that drains the queue and points each placeholder
 * at its real load handle. The handle Begin returns reports combined progress and completes once
 * nothing is queued or loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation.Assets {

    public class AssetBatcher {
        /// <summary>
        /// Placeholder returned by Request before any load has started. Until SetProxy links a real
        /// handle, it reports its own name and type, a null asset and zero progress; after that,
        /// every query is forwarded to that handle.
        /// </summary>
        class AssetProxyHandle : AssetHandle {
            AssetHandle proxy = null;

            public override string Name {
                get { return proxy == null ? base.Name : proxy.Name; }
            }

            public override Type Type {
                get { return proxy == null ? base.Type : proxy.Type; }
            }

            public override UnityEngine.Object Asset {
                get { return proxy == null ? null : proxy.Asset; }
            }

            public override float Progress {
                get { return proxy == null ? 0f : proxy.Progress; }
            }

            public override bool IsCompleted {
                get { return proxy == null ? base.IsCompleted : proxy.IsCompleted; }
            }

            public AssetProxyHandle(string name)
                : base(name) {
            }

            public AssetProxyHandle(string name, Type type)
                : base(name, type) {
            }

            public void SetProxy(AssetHandle proxy) {
                if (!CheckCompleted()) {
                    return;
                }
                Depend(proxy);
                proxy.Listen(this);
                this.proxy = proxy;
            }

            public override void Interrupt(bool fireCompletion) {
                // The real handle is the loader's own and may be shared, so it is left to finish.
                Undepend(proxy);
                base.Interrupt(fireCompletion);
            }
        }

        /// <summary>
        /// Handle given out by Begin. Its progress comes from the owning batcher, and interrupting
        /// it first drops the placeholders of loads in flight.
        /// </summary>
        class BatchHandle : YieldHandle {
            AssetBatcher batcher = null;

            public override float Progress {
                get { return batcher.GetProgress(); }
            }

            public BatchHandle(AssetBatcher batcher) {
                this.batcher = batcher;
            }

            public override void Interrupt(bool fireCompletion) {
                batcher.OnInterrupted(fireCompletion);
                base.Interrupt(fireCompletion);
            }
        }

        /// <summary>
        /// Read only by the parameterless constructor, so a change affects batchers created
        /// afterwards; values below 1 are raised to 1.
        /// </summary>
        public static int Concurrency = 5;

        int concurrentCount;
        int totalCount = 0;
        Dictionary<int, AssetProxyHandle> handleMap = new Dictionary<int, AssetProxyHandle>();
        List<int> standbyList = new List<int>();
        BatchHandle batchHandle = null;

        public bool IsCompleted {
            get { return batchHandle == null ? true : batchHandle.IsCompleted; }
        }

        public AssetBatcher() {
            concurrentCount = Mathf.Max(1, Concurrency);
        }

        public AssetBatcher(int concurrentCount) {
            this.concurrentCount = Mathf.Max(1, concurrentCount);
        }

        public AssetHandle Request(string name) {
            return Request(name, null);
        }

        public AssetHandle Request<T>(string name) where T : UnityEngine.Object {
            return Request(name, typeof(T));
        }

        /// <summary>
        /// Requests are keyed by AssetManager.AssetId, so asking twice for the same name returns
        /// the first placeholder and ignores the second type. Only the first request counts toward
        /// totalCount and joins the queue.
        /// </summary>
        public AssetHandle Request(string name, Type type) {
            int assetId = AssetManager.AssetId(name);
            AssetProxyHandle handle = null;
            if (!handleMap.TryGetValue(assetId, out handle)) {
                totalCount += 1;
                handle = new AssetProxyHandle(name, type);
                handleMap[assetId] = handle;
                standbyList.Add(assetId);
            }
            return handle;
        }

        /// <summary>
        /// Handles both queued and loading entries; a loading entry leaves handleMap here, so its
        /// later OnAssetLoaded removal changes nothing. Returns false for a name never requested or
        /// already finished.
        /// </summary>
        public bool Cancel(string name) {
            int assetId = AssetManager.AssetId(name);
            AssetProxyHandle handle = null;
            if (!handleMap.TryGetValue(assetId, out handle)) {
                return false;
            }
            totalCount -= 1;
            standbyList.Remove(assetId);
            handleMap.Remove(assetId);
            handle.Interrupt(false);
            return true;
        }

        public void Reset() {
            totalCount = 0;
            standbyList.Clear();
            foreach (var handle in handleMap.Values) {
                handle.Interrupt(false);
            }
            handleMap.Clear();
            if (batchHandle != null) {
                batchHandle.Interrupt(false);
                batchHandle = null;
            }
        }

        public YieldHandle Begin() {
            if (batchHandle == null) {
                batchHandle = new BatchHandle(this);
                // Calling Begin again while a batch runs returns the same handle instead of
                // starting a second coroutine.
                var coroutine = App.StartCoroutine(LoadAssetImpl);
                batchHandle.Depend(coroutine);
            }
            return batchHandle;
        }

        IEnumerator LoadAssetImpl() {
            // When nothing is queued yet, waiting one frame lets requests made right after Begin
            // in the same frame join this batch.
            if (standbyList.Count == 0) {
                yield return null;
            }
            if (standbyList.Count > 0) {
                while (standbyList.Count > 0 || GetLoadingCount() > 0) {
                    // Example with concurrentCount 5 and seven requests: five passes start loads,
                    // leaving standbyList at 2 and the loading count at 7 - 2 = 5. The loop then
                    // yields until OnAssetLoaded drops a finished entry and the count falls to 4.
                    if (standbyList.Count > 0 && GetLoadingCount() < concurrentCount) {
                        int id = standbyList[0];
                        standbyList.RemoveAt(0);
                        AssetProxyHandle proxyHandle = handleMap[id];
                        AssetHandle assetHandle = AssetManager.LoadAsync(proxyHandle.Name, proxyHandle.Type);
                        assetHandle.Listen<AssetHandle>(OnAssetLoaded, id);
                        proxyHandle.SetProxy(assetHandle);
                    }
                    else {
                        yield return null;
                    }
                }
            }
            totalCount = 0;
            handleMap.Clear();
            // batchHandle is cleared before Complete, so code reacting to completion sees
            // IsCompleted as true and can call Begin for a new batch.
            BatchHandle tempHandle = batchHandle;
            batchHandle = null;
            tempHandle.Complete();
        }

        void OnAssetLoaded(AssetHandle handle, object[] userDatas) {
            int assetId = (int)userDatas[0];
            handleMap.Remove(assetId);
        }

        int GetLoadingCount() {
            return handleMap.Count - standbyList.Count;
        }

        float GetProgress() {
            if (IsCompleted) {
                return 1f;
            }
            // Each request is worth 1/totalCount: finished ones count fully, and remaining ones
            // count by their own progress, with queued ones adding 0. Example: four requests with
            // one done and the others at 0.5, 0 and 0 give 0.25 + 0.125 = 0.375.
            float progress = totalCount - handleMap.Count;
            float part = totalCount == 0 ? 0f : 1f / totalCount;
            progress *= part;
            foreach (var handle in handleMap.Values) {
                progress += handle.Progress * part;
            }
            return progress;
        }

        /// <summary>
        /// Interrupts only the placeholders of loads already in flight. Queued entries stay in standbyList.
        /// </summary>
        void OnInterrupted(bool fireCompletion) {
            var removeList = new List<int>();
            foreach (var key in handleMap.Keys) {
                if (!standbyList.Contains(key)) {
                    removeList.Add(key);
                }
            }
            for (int i = 0; i < removeList.Count; ++i) {
                int key = removeList[i];
                handleMap[key].Interrupt(fireCompletion);
                handleMap.Remove(key);
            }
        }
    }
}
