/*
 * Loads Unity assets out of asset bundles described by a bundle database, either synchronously or
 * as coroutines. Initialize reads the version file, chooses the builtin or external database and
 * gives every bundle entry its URL and path, then loads the basic and preload bundles. An
 * asynchronous request creates a BundleProxy in bundleMap and queues its id in standbyList. Update
 * moves ids whose dependency handles have finished into loadingList, up to
 * AssetManager.LoadConcurrency, and runs LoadBundleAsyncImpl, which frees the slot and hands the
 * AssetBundle to the proxy. Proxies link dependents (parents) to dependencies (children), so use
 * counts and destruction spread through the dependency graph.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace CoreFoundation.Assets.Bundle
{
    using CoreFoundation.Helpers;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    [DisplayName("Bundle Loader")]
    public class BundleLoader : AssetLoader
    {
        /// <summary>
        /// Runs the four setup steps in a fixed order, pumping each iterator by hand so every value
        /// it yields, including CoroutineState.Failed, reaches the caller's coroutine. InitDatabase
        /// reads version.External, and the later steps read the database that InitDatabase sets, so
        /// the steps cannot be reordered.
        /// </summary>
        public override IEnumerator Initialize()
        {
            // version has to exist before InitDatabase checks version.External and before
            // GetBundleInfoAndCheck compares package indexes against version.Package.
            version = new BundleVersion();
            var iter = version.Load("version.txt");
            while (iter.MoveNext()) yield return iter.Current;

            iter = InitDatabase();
            while (iter.MoveNext()) yield return iter.Current;

            iter = InitBasics();
            while (iter.MoveNext()) yield return iter.Current;

            iter = InitPreloads();
            while (iter.MoveNext()) yield return iter.Current;
        }

        public override void Update()
        {
            base.Update();

            // Walks the standby queue while loading slots are free. Example with concurrency 2, an
            // empty loadingList and standbyList [5,7,9], where only 5 and 9 are ready: 5 moves (i
            // goes back to 0), 7 is skipped, 9 moves, and the loop stops with standbyList [7] and
            // loadingList [5,9].
            for(int i = 0; i < standbyList.Count && loadingList.Count < AssetManager.LoadConcurrency; ++i)
            {
                int bundleId = standbyList[i];
                var bundle = bundleMap[bundleId];
                BundleHandle handle = bundle.Handle;
                // A bundle waits until every dependency handle it registered has completed, so its
                // dependencies are loaded before it.
                if(!handle.DependencyHasCompleted)
                    continue;                

                // Decrementing i after RemoveAt keeps the index on the element that just shifted
                // into this position.
                standbyList.RemoveAt(i--);
                loadingList.Add(bundleId);

                var coroutine = StartCoroutine(LoadBundleAsyncImpl, bundle);
                handle.Depend(coroutine);
            }
        }

        public override void Shutdown()
        {
            // Copies the proxies first because Destroy removes entries from bundleMap, which would
            // break a live enumeration of the dictionary. A proxy already destroyed through a
            // parent's cascade has a null loader, so calling Destroy on it again does nothing.
            var bundles = new List<BundleProxy>();
            bundles.AddRange(bundleMap.Values);

            for(int i = 0; i < bundles.Count; ++i)
                bundles[i].Destroy();

            loadingList.Clear();
            standbyList.Clear();
            bundleMap.Clear();

            base.Shutdown();
        }

        public override bool LoadScene(string name)
        {
            // Loads the scene bundle synchronously so SceneManager can find the scene by the file
            // name without its extension.
            Load(name, null);

            string sceneName = IOHelper.GetFileNameWithoutExt(name);
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);

            var scene = SceneManager.GetSceneByName(sceneName);
            return scene.IsValid();
        }

        public override bool UnloadScene(string name)
        {
            // Starts the asynchronous scene unload only when the scene is present, then releases
            // the bundle's asset entry through the base Unload, whose result is returned.
            string sceneName = IOHelper.GetFileNameWithoutExt(name);

            var scene = SceneManager.GetSceneByName(sceneName);
            if(scene.IsValid())
                SceneManager.UnloadSceneAsync(sceneName);

            return Unload(name);
        }

        /// <summary>
        /// Synchronous path. Loads each dependency bundle first and returns null if any of them
        /// fails. It then loads the owning bundle, resolves the asset path through GetRealAssetPath
        /// and GetFullAssetPath, and brackets the lookup with BeginLoad/EndLoad.
        /// </summary>
        protected override UnityEngine.Object LoadImpl(string name, Type type)
        {
            type = type ?? typeof(UnityEngine.Object);

            var bundleInfo = GetBundleInfoAndCheck(name);
            if(bundleInfo == null)
                return null;

            // load dependency assets
            var dependencies = bundleInfo.Dependencies;
            for(int i = 0; i < dependencies.Length; ++i)
            {
                var dependency = dependencies[i];
                var depBundle = LoadBundleImpl(dependency);
                if(depBundle == null)
                {
                    Debug.LogErrorFormat("Failed to load dependency asset: {0}", dependency.Name);
                    return null;
                }
            }

            var bundle = LoadBundleImpl(bundleInfo);
            if(bundle == null)
            {
                Debug.LogError("Failed to load asset file: " + name);
                return null;
            }

            bundle.BeginLoad();

            string assetPath = bundleInfo.GetRealAssetPath(name);
            assetPath = database.GetFullAssetPath(assetPath);
            var asset = bundle.Load(assetPath, type);
            if(asset == null)
            {
                // Scene bundles have no loadable assets and Load returns null for them, so a null
                // result is only reported as an error for ordinary bundles.
                if(!bundle.IsScene)
                    Debug.LogError("Failed to load asset: " + assetPath);
            }
            else if(bundleInfo.Processor != null)
            {
                // The bundle's processor may substitute the object that is returned.
                asset = bundleInfo.Processor.ProcessAsset(assetPath, asset);
            }

            bundle.EndLoad();
            return asset;
        }

        /// <summary>
        /// Coroutine counterpart of LoadImpl. It gets or queues the bundle, waits for its handle,
        /// loads the asset, processes it, and completes the context with the result. On the failure
        /// branches it yields once before Complete, so the context never completes on the same step
        /// it was requested.
        /// </summary>
        protected override IEnumerator LoadAsyncImpl(AssetHandle context)
        {
            var bundleInfo = GetBundleInfoAndCheck(context.Name);
            if(bundleInfo == null)
            {
                yield return null;

                context.Complete(); 

                yield return CoroutineState.Failed;
            }

            // load dependency assets
            var bundle = RequestLoadBundleAsyncImpl(bundleInfo);
            if(bundle == null)
            {
                yield return null;

                context.Complete(); 

                yield return CoroutineState.Failed;
            }

            // Raising the use count on this bundle and its dependency children keeps IsAlive true
            // for the whole wait, so a refresh cannot destroy them mid-load. EndLoad at the end of
            // the method balances it.
            bundle.BeginLoad();
            int yieldCount = 0;

            // A non-null handle means the bundle has not finished loading, because OnLoaded clears
            // it. The context depends on the handle and the coroutine waits on it.
            if(bundle.Handle != null)
            {
                context.Depend(bundle.Handle);
                ++yieldCount;
                yield return bundle.Handle;
            }

            UnityEngine.Object asset = null;

            string assetPath = bundleInfo.GetRealAssetPath(context.Name);
            assetPath = database.GetFullAssetPath(assetPath);
            var iter = bundle.LoadAsync(assetPath, context.Type);
            // Stops at the first UnityEngine.Object the proxy yields and passes any other value
            // through as a wait step. yieldCount records whether anything was yielded.
            while(iter.MoveNext())
            {
                asset = iter.Current as UnityEngine.Object;
                if(asset != null)
                    break;
                else
                {
                    ++yieldCount;
                    yield return iter.Current;
                }
            }

            if(asset == null)
            {
                if(!bundle.IsScene)
                    Debug.LogError("Failed to load asset: " + assetPath);
            }
            else if(bundleInfo.Processor != null)
            {
                asset = bundleInfo.Processor.ProcessAsset(assetPath, asset);
            }

            // When the bundle was already loaded and the asset came back at once, nothing has been
            // yielded yet. This extra yield keeps completion off the same step as the request.
            if(yieldCount == 0)
                yield return null;

            context.Complete(asset);

            bundle.EndLoad();
        }

        /// <summary>
        /// Looks the name up directly in the database, so an unknown name returns silently, without
        /// the error that GetBundleInfoAndCheck would log.
        /// </summary>
        protected override void UnloadImpl(string name)
        {
            int assetId = AssetManager.AssetId(name);
            var bundleInfo = database.GetByAssetId(assetId);
            if(bundleInfo == null)
                return;

            BundleProxy bundle = null;
            if(!bundleMap.TryGetValue(bundleInfo.Id, out bundle))
                return;

            string assetPath = bundleInfo.GetRealAssetPath(name);
            assetPath = database.GetFullAssetPath(assetPath);

            // Drops this asset's entry from the proxy. The proxy destroys itself once it is
            // neither persistent, holding entries, nor in use.
            bundle.Unload(assetPath);
            if(!bundle.IsAlive)
            {
                standbyList.Remove(bundleInfo.Id);

                if(loadingList.Remove(bundleInfo.Id))
                    bundle.Handle.Interrupt(false);
            }
        }

        /// <summary>
        /// Waits for the bundle through LoadAsync, then finds its proxy in bundleMap. If there is
        /// no proxy, the context completes without a result. Otherwise the scene loads additively
        /// while BeginLoad keeps the bundle and its dependencies alive.
        /// </summary>
        protected override IEnumerator LoadSceneAsyncImpl(AssetSceneHandle context)
        {
            // load raw asset
            var handle = LoadAsync(context.Name, null);
            context.Depend(handle);
            yield return handle;

            // get bundle
            BundleProxy bundle = null;

            var bundleInfo = GetBundleInfoAndCheck(context.Name);
            if(bundleInfo != null)
                bundleMap.TryGetValue(bundleInfo.Id, out bundle);

            if(bundle == null)
            {
                context.Complete();
                yield return CoroutineState.Failed;
            }

            bundle.BeginLoad();

            // get scene
            string sceneName = IOHelper.GetFileNameWithoutExt(context.Name);

            var operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            context.Depend(new AsyncOperationHandle(operation));
            yield return operation;

            context.Complete();

            bundle.EndLoad();
        }

        /// <summary>
        /// When the scene is not loaded, it yields one step instead of waiting on an operation. In
        /// both cases the bundle is released through Unload only after the scene has gone.
        /// </summary>
        protected override IEnumerator UnloadSceneAsyncImpl(AssetSceneHandle context)
        {
            // unload scene asset
            string sceneName = IOHelper.GetFileNameWithoutExt(context.Name);

            var scene = SceneManager.GetSceneByName(sceneName);
            if(scene.IsValid())
            {
                var handle = SceneManager.UnloadSceneAsync(sceneName);
                context.Depend(new AsyncOperationHandle(handle));
                yield return handle;
            }
            else
            {
                yield return null;
            }

            // unload bundle
            Unload(context.Name);

            context.Complete();
        }

        protected override IEnumerator RefreshAsyncImpl(YieldHandle handle, bool deepMode)
        {
            // Start time and bundle count are captured before any work so the log can report
            // elapsed time and the count before and after.
            float beginTime = Time.realtimeSinceStartup;

            var lastCount = bundleMap.Count;

            // The unload handle is attached to the caller's handle before the base refresh runs
            // and only receives its operation afterwards.
            var unloadHandle = new AsyncOperationHandle();
            handle.Depend(unloadHandle);

            var iter = base.RefreshAsyncImpl(handle, deepMode);
            while(iter.MoveNext()) yield return iter.Current;

            // Destroying unused proxies first calls AssetBundle.Unload(false), which frees the
            // bundles but leaves their loaded objects. Resources.UnloadUnusedAssets can then
            // reclaim the objects that nothing references.
            UnloadUnusedBundles();

            unloadHandle.Assign(Resources.UnloadUnusedAssets());
            yield return unloadHandle;

            // gc
            CoreUtility.GCCollect(deepMode);

            // output log
            float usedTime = Time.realtimeSinceStartup - beginTime;
            // Elapsed seconds are shown in milliseconds. For example, 0.01234 s becomes 12.34 with
            // the "#.##" format.
            string valueFormatStr = "<color=#FFA500>{0}</color>";

            Debug.LogFormat("<color=#7FFFD4>[GCAsset]:</color> Mode={0} Time={1}ms Count={2}/{3}",
                string.Format(valueFormatStr, deepMode ? "Deep" : "Normal"),
                string.Format(valueFormatStr, (usedTime * 1000).ToString("#.##")),
                string.Format(valueFormatStr, bundleMap.Count),
                string.Format(valueFormatStr, lastCount));
        }

        /// <summary>
        /// Loads the builtin "database" asset from database.bundle and prepares it. When the
        /// version marks external content, it also loads the external database, which becomes the
        /// active one. Each entry's AbsoluteUrl and AbsolutePath are set here, and every later
        /// bundle load reads them.
        /// </summary>
        IEnumerator InitDatabase()
        {
            string builtinDatabaseUrl = IOHelper.BuiltinUrl("database.bundle");
            {
                var www = new WWW(builtinDatabaseUrl);
                yield return www;

                // The bundle is read before Dispose, which releases the request.
                var builtinDBBundle = www.assetBundle;
                www.Dispose();
                if(builtinDBBundle == null)
                {
                    Debug.LogErrorFormat("Failed to load database file: {0}", builtinDatabaseUrl);
                    yield return CoroutineState.Failed;
                }

                var builtinDBRequest = builtinDBBundle.LoadAssetAsync<BundleDatabase>("database");
                yield return builtinDBRequest;

                var builtinDatabase = builtinDBRequest.asset as BundleDatabase;
                if(builtinDatabase != null)
                {
                    builtinDatabase.Prepare();
                    builtinDatabase.Initialize();
                }
                // Unload(false) frees the database bundle but keeps the already loaded
                // BundleDatabase object usable.
                builtinDBBundle.Unload(false);

                if(builtinDatabase == null)
                {
                    Debug.LogErrorFormat("Failed to load database: {0}", builtinDatabaseUrl);
                    yield return CoroutineState.Failed;
                }
                
                if(version.External)
                {
                    var externalDatabaseUrl = IOHelper.ExternalUrl("database.bundle");
                    www = new WWW(externalDatabaseUrl);
                    yield return www;

                    var externalDBBundle = www.assetBundle;
                    www.Dispose();

                    if(externalDBBundle == null)
                    {
                        Debug.LogErrorFormat("Failed to load database file: {0}", externalDatabaseUrl);
                        yield return CoroutineState.Failed;
                    }

                    var externalDBRequest = externalDBBundle.LoadAssetAsync<BundleDatabase>("database");
                    yield return externalDBRequest;

                    var externalDatabase = externalDBRequest.asset as BundleDatabase;
                    if(externalDatabase != null)
                    {
                        externalDatabase.Prepare();
                        externalDatabase.Initialize();
                    }
                    externalDBBundle.Unload(false);

                    if(externalDatabase == null)
                    {
                        Debug.LogErrorFormat("Failed to load database: {0}",externalDatabaseUrl);
                        yield return CoroutineState.Failed;
                    }

                    var builtinBundleInfos = builtinDatabase.BundleInfos;
                    var bundleInfos = externalDatabase.BundleInfos;
                    for(int i = 0; i < bundleInfos.Length; ++i)
                    {
                        var bundleInfo = bundleInfos[i];
                        var builtinBundleInfo = builtinDatabase.GetByBundleId(bundleInfo.Id);
                        // An entry is read from the external location when the builtin database
                        // lacks its id or has a different version. For example, external id 12 at
                        // version 3 with builtin version 2 uses the external file, while builtin
                        // version 3 uses the builtin file.
                        if(builtinBundleInfo == null || builtinBundleInfo.Version != bundleInfo.Version)
                        {
                            string bundleName = bundleInfo.Name + ".bundle";
                            bundleInfo.AbsoluteUrl = IOHelper.ExternalUrl(bundleName);
                            bundleInfo.AbsolutePath = IOHelper.ExternalPath(bundleName);
                        }
                        else
                        {
                            // The builtin file is named after the builtin entry with the same id.
                            string bundleName = builtinBundleInfo.Name + ".bundle";
                            bundleInfo.AbsoluteUrl = IOHelper.BuiltinUrl(bundleName);
                            bundleInfo.AbsolutePath = IOHelper.BuiltinPath(bundleName);
                        }
                    }

                    // From here on, every lookup goes through the external database, whose entries
                    // now point at either location.
                    database = externalDatabase;
                }
                else
                {
                    var bundleInfos = builtinDatabase.BundleInfos;
                    for(int i = 0; i < bundleInfos.Length; ++i)
                    {
                        var bundleInfo = bundleInfos[i];
                        string bundleName = bundleInfo.Name + ".bundle";
                        bundleInfo.AbsoluteUrl = IOHelper.BuiltinUrl(bundleName);
                        bundleInfo.AbsolutePath = IOHelper.BuiltinPath(bundleName);
                    }

                    database = builtinDatabase;
                }
            }

            Debug.LogFormat("<color=#7FFFD4>[Bundle]</color> Count: {0}", database.BundleInfos.Length);
        }

        IEnumerator InitBasics()
        {
            // Requests every basic bundle before waiting on any of them, so Update can load them
            // side by side up to the concurrency limit instead of one after another.
            var basicsList = new List<TPair<string, BundleHandle>>();

            var basics = database.Basics;
            for(int i = 0; i < basics.Length; ++i)
            {
                var bundleInfo = database.GetByBundleId(basics[i]);
                if(bundleInfo == null)
                {
                    Debug.LogErrorFormat("Cannot find this basic asset from the database: {0}", basics[i]);
                    yield return CoroutineState.Failed;
                }

                var bundle = RequestLoadBundleAsyncImpl(bundleInfo);
                var bundlePair = new TPair<string, BundleHandle>(bundleInfo.Name, bundle.Handle);
                basicsList.Add(bundlePair);
            }

            // Waits on each handle in turn. Because all of them are already queued, the total wait
            // is set by the slowest bundle rather than the sum of all loads.
            for(int i = 0; i < basicsList.Count; ++i)
                yield return basicsList[i].Value;

            for(int i = 0; i < basicsList.Count; ++i)
            {
                var bundlePair = basicsList[i];
                // Result is true only when OnLoaded completed the handle with a non-null
                // AssetBundle. Any basic bundle that failed aborts initialization.
                if(!bundlePair.Value.Result)
                {
                    Debug.LogErrorFormat("Failed to load basic asset: {0}", bundlePair.Key);
                    yield return CoroutineState.Failed;
                }
            }

            Debug.LogFormat("<color=#7FFFD4>[Bundle]</color> Basis Count: {0}", basicsList.Count);
        }

        /// <summary>
        /// Same request-all, wait-all, check-all sequence as InitBasics, applied to the database's
        /// preload ids.
        /// </summary>
        IEnumerator InitPreloads()
        {
            var preloadsList = new List<TPair<string, BundleHandle>>();

            var preloads = database.Preloads;
            for(int i = 0; i < preloads.Length; ++i)
            {
                var bundleInfo = database.GetByBundleId(preloads[i]);
                if(bundleInfo == null)
                {
                    Debug.LogErrorFormat("Cannot find this preload asset from the database: {0}", preloads[i]);
                    yield return CoroutineState.Failed;
                }

                // Preloads go through the same queue as any other request, so ones that share
                // dependencies with the shared packages reuse those proxies; one already loaded
                // has dropped its handle and is skipped.
                var bundle = RequestLoadBundleAsyncImpl(bundleInfo);
                if(bundle.Handle == null)
                    continue;
                var bundlePair = new TPair<string, BundleHandle>(bundleInfo.Name, bundle.Handle);
                preloadsList.Add(bundlePair);
            }
            
            for(int i = 0; i < preloadsList.Count; ++i)
                yield return preloadsList[i].Value;

            for(int i = 0; i < preloadsList.Count; ++i)
            {
                var bundlePair = preloadsList[i];
                if(!bundlePair.Value.Result)
                {
                    Debug.LogErrorFormat("Failed to load preload asset: {0}", bundlePair.Key);
                    yield return CoroutineState.Failed;
                }
            }

            Debug.LogFormat("<color=#7FFFD4>[Bundle]</color> Preload Count: {0}", preloadsList.Count);
        }

        /// <summary>
        /// Returns the proxy already in bundleMap, whatever its state. Otherwise it creates a proxy
        /// with a fresh handle and recursively requests each dependency. It then queues its own id
        /// after theirs: for A→B→C, standbyList becomes [C, B, A].
        /// </summary>
        BundleProxy RequestLoadBundleAsyncImpl(BundleInfo bundleInfo)
        {
            BundleProxy bundle = null;

            // try get bundle
            bundleMap.TryGetValue(bundleInfo.Id, out bundle);
            if(bundle != null)
                return bundle;

            // create bundle
            var handle = new BundleHandle();
            bundle = new BundleProxy(this, bundleInfo, handle);

            // The proxy is registered before the dependency recursion, so a dependency reached a
            // second time through another path finds this proxy instead of creating a new one.
            bundleMap.Add(bundleInfo.Id, bundle);

            // load dependency assets
            var dependencies = bundleInfo.Dependencies;
            for(int i = 0; i < dependencies.Length; ++i)
            {
                var dependency = dependencies[i];
                var depBundle = RequestLoadBundleAsyncImpl(dependency);

                // Only dependencies still loading contribute a handle to wait on. A loaded one has
                // a null handle and is only linked as a child.
                if(depBundle.Handle != null)
                    handle.AddDependency(depBundle.Handle);

                depBundle.AddReferenced(bundle);
            }

            standbyList.Add(bundleInfo.Id);

            return bundle;
        }

        /// <summary>
        /// Loads one queued bundle with the method its entry selects. While a request runs, it is
        /// attached to the bundle's handle. Afterwards the id leaves loadingList, which frees a
        /// slot for Update, and OnLoaded completes the handle. A null bundle there makes Result
        /// false.
        /// </summary>
        IEnumerator LoadBundleAsyncImpl(BundleProxy bundle)
        {
            var handle = bundle.Handle;
            AssetBundle assetBundle = null;
            var bundleInfo = bundle.Info;

            switch(bundleInfo.LoadMethod)
            {
                case BundleLoadMethod.Default:
                {
                    var www = new WWW(bundleInfo.AbsoluteUrl);
                    var wwwHandle = new WWWHandle(www);
                    handle.Depend(wwwHandle);
                    yield return www;

                    if(string.IsNullOrEmpty(www.error))
                        assetBundle = www.assetBundle;
                    else
                        Debug.LogError(www.error);

                    handle.Undepend(wwwHandle);

                    www.Dispose();
                    www = null;
                    break;
                }

                case BundleLoadMethod.FromCache:
                {
                    // Unity's cache is keyed by the URL together with the entry's Version, and the
                    // CRC is checked when the bundle is loaded.
                    var www = WWW.LoadFromCacheOrDownload(bundleInfo.AbsoluteUrl, bundleInfo.Version, bundleInfo.CRC);
                    var wwwHandle = new WWWHandle(www);
                    handle.Depend(wwwHandle);
                    yield return www;

                    if(string.IsNullOrEmpty(www.error))
                        assetBundle = www.assetBundle;
                    else
                        Debug.LogError(www.error);

                    handle.Undepend(wwwHandle);

                    www.Dispose();
                    www = null;
                    break;
                }

                case BundleLoadMethod.FromFile:
                {
                    // Reads the bundle straight from AbsolutePath, not the URL, with a CRC check.
                    var request = AssetBundle.LoadFromFileAsync(bundleInfo.AbsolutePath, bundleInfo.CRC);

                    handle.Depend(new AsyncOperationHandle(request));
                    yield return request;

                    assetBundle = request.assetBundle;
                    break;
                }

                case BundleLoadMethod.FromMemory:
                {
                    var www = new WWW(bundleInfo.AbsoluteUrl);
                    var wwwHandle = new WWWHandle(www);
                    handle.Depend(wwwHandle);
                    yield return www;

                    // The bytes are copied out before Dispose releases the request. A failed or
                    // empty download gives a null bundle without LoadFromMemoryAsync being called.
                    byte[] bytes = null;
                    if(string.IsNullOrEmpty(www.error))
                        bytes = www.bytes;
                    else
                        Debug.LogError(www.error);

                    handle.Undepend(wwwHandle);

                    www.Dispose();
                    www = null;

                    if(bytes == null || bytes.Length == 0)
                    {
                        assetBundle = null;
                        break;
                    }

                    // Decryption, when configured, runs on the downloaded bytes before Unity
                    // parses them.
                    if(bundleInfo.Decryptor != null)
                        bytes = bundleInfo.Decryptor.Decrypt(bytes);

                    var request = AssetBundle.LoadFromMemoryAsync(bytes, bundleInfo.CRC);
                    handle.Depend(new AsyncOperationHandle(request));
                    yield return request;

                    assetBundle = request.assetBundle;
                    break;
                }
            }

            // A load method not handled above reaches this point with a null bundle and is
            // reported as a failure.
            loadingList.Remove(bundleInfo.Id);

            if(assetBundle == null)
            {
                Debug.LogError("Failed to load asset file: " + bundleInfo.AbsoluteUrl);
            }
            else
            {
                if(bundleInfo.Processor != null)
                    bundleInfo.Processor.ProcessBundle(assetBundle);
            }

            bundle.OnLoaded(assetBundle);
        }

        /// <summary>
        /// Synchronous bundle load. Only FromFile and FromMemory are supported. The new proxy has
        /// no handle and is entered in bundleMap before loading. A map entry whose value is null is
        /// removed and replaced.
        /// </summary>
        BundleProxy LoadBundleImpl(BundleInfo bundleInfo)
        {
            BundleProxy bundle = null;
            if(bundleMap.TryGetValue(bundleInfo.Id, out bundle))
            {
                if(bundle == null)
                    bundleMap.Remove(bundleInfo.Id);
                else
                    return bundle;
            }

            bundle = new BundleProxy(this, bundleInfo, null);
            bundleMap.Add(bundleInfo.Id, bundle);

            if(bundleInfo.LoadMethod == BundleLoadMethod.FromFile)
            {
                var assetBundle = AssetBundle.LoadFromFile(bundleInfo.AbsolutePath, bundleInfo.CRC);

                if(assetBundle != null)
                {
                    if(bundleInfo.Processor != null)
                        bundleInfo.Processor.ProcessBundle(assetBundle);
                }

                bundle.OnLoaded(assetBundle);

                return bundle;
            }
            else if(bundleInfo.LoadMethod == BundleLoadMethod.FromMemory)
            {
                // Unlike the asynchronous FromMemory path, this one reads the bytes from the local
                // AbsolutePath rather than downloading them from AbsoluteUrl.
                var bytes = IOHelper.ReadAllBytes(bundleInfo.AbsolutePath);
                if(bytes == null || bytes.Length == 0)
                {
                    bundle.OnLoaded(null);
                    return null;
                }

                if(bundleInfo.Decryptor != null)
                    bytes = bundleInfo.Decryptor.Decrypt(bytes);

                var assetBundle = AssetBundle.LoadFromMemory(bytes, bundleInfo.CRC);

                if(assetBundle != null)
                {
                    if(bundleInfo.Processor != null)
                        bundleInfo.Processor.ProcessBundle(assetBundle);
                }

                bundle.OnLoaded(assetBundle);

                return bundle;
            }
            else
            {
                Debug.LogErrorFormat("The asset does not support synchronous loading method: {0}", bundleInfo.Name);
                return null;
            }
        }

        /// <summary>
        /// Resolves the entry that owns an asset name and rejects entries from content packages the
        /// client lacks. For example, with version.Package 1, an entry with PackageIndex 2 is
        /// refused and one with PackageIndex 1 is accepted.
        /// </summary>
        BundleInfo GetBundleInfoAndCheck(string name)
        {
            int assetId = AssetManager.AssetId(name);
            var bundleInfo = database.GetByAssetId(assetId);
            if(bundleInfo == null)
            {
                Debug.LogErrorFormat("Failed to find asset from asset database: {0}", name);
                return null;
            }

            if(bundleInfo.PackageIndex > version.Package)
            {
                Debug.LogErrorFormat("{0} the client does not contain the index {1} asset package.",
                    "Failed to load asset file,",
                    bundleInfo.PackageIndex);
                return null;
            }

            return bundleInfo;
        }

        /// <summary>
        /// Checks only root proxies, those that no loaded bundle depends on. Dependencies are
        /// destroyed through OnParentDestroy when their last parent goes. Proxies are collected
        /// first because Destroy removes entries from bundleMap.
        /// </summary>
        void UnloadUnusedBundles()
        {
            var invalidList = new List<BundleProxy>();
            var enumerator = bundleMap.GetEnumerator();
            while(enumerator.MoveNext())
            {
                var bundle = enumerator.Current.Value;
                if(bundle.HasParent)
                    continue;

                bundle.ClearInvalidAssets();
                if(!bundle.IsAlive)
                    invalidList.Add(bundle);
            }

            for(int i = 0; i < invalidList.Count; ++i)
                invalidList[i].Destroy();
        }
        
        /// <summary>
        /// Wraps one AssetBundle. parentList holds the bundles that depend on it and childList
        /// holds its own dependencies. assetMap caches loaded assets weakly by asset id, and
        /// useCount tracks loads in progress. handle stays set until OnLoaded runs.
        /// </summary>
        class BundleProxy
        {
            public BundleInfo Info { get { return info; } }

            public BundleHandle Handle { get { return handle; } }

            public bool HasParent { get { return parentList.Count > 0; } }

            /// <summary>
            /// An entry in assetMap keeps the proxy alive even if its object has been collected,
            /// until ClearInvalidAssets prunes the entry.
            /// </summary>
            public bool IsAlive
            {
                get
                { 
                    if(Info.Persistent)
                        return true;

                    if(assetMap.Count > 0)
                        return true;

                    return useCount > 0;
                }
            }

            /// <summary>
            /// Reports false until a bundle has been loaded.
            /// </summary>
            public bool IsScene { get { return bundle == null ? false : bundle.isStreamedSceneAssetBundle; } }

            /// <summary>
            /// Scratch list reused by ClearInvalidAssets so dead ids can be removed after
            /// enumeration.
            /// </summary>
            List<int> invalidIdList = new List<int>();
            BundleInfo info;
            AssetBundle bundle;
            List<BundleProxy> parentList = new List<BundleProxy>();
            List<BundleProxy> childList = new List<BundleProxy>();
            Dictionary<int, WeakReference> assetMap = new Dictionary<int, WeakReference>();
            int useCount = 0;
            BundleHandle handle = null;
            BundleLoader loader;

            public BundleProxy(BundleLoader loader, BundleInfo info, BundleHandle handle)
            {
                this.loader = loader;
                this.info = info;
                this.handle = handle;
                bundle = null;
            }

            public void AddReferenced(BundleProxy parent)
            {
                parentList.Add(parent);
                parent.childList.Add(this);
            }

            /// <summary>
            /// Counts are pushed down every dependency path, so a shared child is counted once per
            /// path. With A→B, A→C and B→C, BeginLoad on A adds 2 to C, and the matching EndLoad
            /// removes both.
            /// </summary>
            public void BeginLoad()
            {
                ++useCount;

                for(int i = 0; i < childList.Count; ++i)
                    childList[i].BeginLoad();
            }

            public void EndLoad()
            {
                --useCount;

                for(int i = 0; i < childList.Count; ++i)
                    childList[i].EndLoad();
            }

            /// <summary>
            /// Completes the handle with the bundle, or with null on failure, and then drops it. A
            /// null handle is how RequestLoadBundleAsyncImpl, InitPreloads and DestroyImpl tell
            /// that a bundle has finished loading.
            /// </summary>
            public void OnLoaded(AssetBundle bundle)
            {
                this.bundle = bundle;

                if(handle != null)
                {
                    handle.Complete(bundle);
                    handle = null;
                }
            }

            /// <summary>
            /// Returns the cached object if its weak reference is still live. Scene bundles load
            /// nothing. A new object is recorded only if its id is not already present, so a stale
            /// entry keeps its old reference.
            /// </summary>
            public UnityEngine.Object Load(string assetPath, Type type)
            {
                if(bundle == null)
                    return null;

                var obj = Get(assetPath);
                if(obj != null)
                    return obj;

                if(!bundle.isStreamedSceneAssetBundle)
                {
                    type = type ?? typeof(UnityEngine.Object);
                    obj = bundle.LoadAsset(assetPath, type);
                }

                if(obj != null)
                {
                    int assetId = AssetManager.AssetId(assetPath);
                    if(!assetMap.ContainsKey(assetId))
                        assetMap.Add(assetId, new WeakReference(obj));
                }

                return obj;
            }

            /// <summary>
            /// Loads with the synchronous LoadAsset and yields the object once. With no bundle, or
            /// for a scene bundle, it yields nothing, and the caller ends up with a null asset.
            /// </summary>
            public IEnumerator LoadAsync(string assetPath, Type type)
            {
                if(bundle != null)
                {
                    var obj = Get(assetPath);
                    if(obj != null)
                        yield return obj;
                    else if(!bundle.isStreamedSceneAssetBundle)
                    {
                        type = type ?? typeof(UnityEngine.Object);
                        obj = bundle.LoadAsset(assetPath, type);
                        if(obj != null)
                        {
                            int id = AssetManager.AssetId(assetPath);
                            if(!assetMap.ContainsKey(id))
                                assetMap.Add(id, new WeakReference(obj));
                        }

                        yield return obj;
                    }
                }
            }

            /// <summary>
            /// Destroys the proxy as soon as removing this entry leaves it not alive.
            /// </summary>
            public void Unload(string assetPath)
            {
                int assetId = AssetManager.AssetId(assetPath);
                assetMap.Remove(assetId);

                if(!IsAlive)
                    Destroy();
            }

            /// <summary>
            /// Returns null when there is no entry or when the weak reference's target has been
            /// collected.
            /// </summary>
            public UnityEngine.Object Get(string assetPath)
            {
                int assetId = AssetManager.AssetId(assetPath);
                WeakReference reference = null;
                if(!assetMap.TryGetValue(assetId, out reference))
                    return null;

                return reference.Target as UnityEngine.Object;
            }

            /// <summary>
            /// Gathers dead ids first and removes them afterwards, because a dictionary cannot be
            /// changed while it is being enumerated.
            /// </summary>
            public void ClearInvalidAssets()
            {
                invalidIdList.Clear();
                var enumerator = assetMap.GetEnumerator();
                while(enumerator.MoveNext())
                {
                    if(!enumerator.Current.Value.IsAlive)
                        invalidIdList.Add(enumerator.Current.Key);
                }

                for(int i = 0; i < invalidIdList.Count; ++i)
                    assetMap.Remove(invalidIdList[i]);
            }

            /// <summary>
            /// Unlinks from every parent before tearing down, so no parent keeps a reference to a
            /// destroyed child.
            /// </summary>
            public void Destroy()
            {
                for(int i = 0; i < parentList.Count; ++i)
                    parentList[i].childList.Remove(this);

                DestroyImpl();
            }

            /// <summary>
            /// A null loader marks the proxy as already destroyed, which makes repeated calls
            /// harmless. Children are notified first and may destroy themselves in turn. A proxy
            /// still holding a handle never finished loading, so its load is interrupted and
            /// dequeued. A loaded one unloads its bundle with false, which keeps the objects
            /// already loaded from it.
            /// </summary>
            void DestroyImpl()
            {
                if(loader == null)
                    return;

                for(int i = 0; i < childList.Count; ++i)
                    childList[i].OnParentDestroy(this);

                if(handle != null)
                {
                    if(!handle.IsCompleted)
                        handle.Interrupt(false);

                    loader.standbyList.Remove(info.Id);
                    loader.loadingList.Remove(info.Id);
                }
                else if(bundle != null)
                {
                    bundle.Unload(false);
                    bundle = null;
                }

                childList.Clear();
                loader.bundleMap.Remove(info.Id);
                loader = null;
            }

            void OnParentDestroy(BundleProxy parent)
            {
                parentList.Remove(parent);
                // A child is destroyed when it loses its last parent and is not alive.
                if(!HasParent && !IsAlive)
                    DestroyImpl();
            }
        }

        /// <summary>
        /// Completion handle for one bundle. It counts as complete only after its own completion
        /// and after every registered dependency handle, checked recursively, is complete.
        /// </summary>
        class BundleHandle : YieldHandle
        {
            public bool Result { get { return result; } }

            public override bool IsCompleted
            {
                get
                {
                    return base.IsCompleted && DependencyHasCompleted;
                }
            }

            /// <summary>
            /// Update polls this to decide when a queued bundle may start loading.
            /// </summary>
            public bool DependencyHasCompleted
            {
                get
                {
                    for(int i = 0; i < dependencyHandleList.Count; ++i)
                    {
                        var dependency = dependencyHandleList[i];

                        if(!dependency.IsCompleted || !dependency.DependencyHasCompleted)
                            return false;
                    }
                    
                    return true;
                }
            }

            bool result = false;

            List<BundleHandle> dependencyHandleList = new List<BundleHandle>();

            /// <summary>
            /// Depend lets generic waiting on this handle include the dependency, and the list
            /// feeds DependencyHasCompleted.
            /// </summary>
            public void AddDependency(BundleHandle dependency)
            {
                Depend(dependency);
                dependencyHandleList.Add(dependency);
            }

            protected override void OnCompleted(object[] args)
            {
                base.OnCompleted(args);

                // The first completion argument is the AssetBundle passed by OnLoaded, so a null
                // bundle or no arguments leaves Result false.
                result = args.Length > 0 && args[0] != null;
            }
        }

        /// <summary>
        /// One proxy per bundle id, whether loading, loaded or waiting. Proxies remove themselves
        /// in DestroyImpl.
        /// </summary>
        Dictionary<int, BundleProxy> bundleMap = new Dictionary<int, BundleProxy>();
        /// <summary>
        /// Set by InitDatabase. Every name and id lookup goes through it.
        /// </summary>
        BundleDatabase database = null;
        BundleVersion version = null;
        /// <summary>
        /// Ids queued by RequestLoadBundleAsyncImpl. Dependencies are queued before their
        /// dependents.
        /// </summary>
        List<int> standbyList = new List<int>();
        /// <summary>
        /// Ids whose load coroutine is running. Update keeps this count below
        /// AssetManager.LoadConcurrency.
        /// </summary>
        List<int> loadingList = new List<int>();

        string builtinUrl = string.Empty;
        string builtinPath = string.Empty;
    }
}
