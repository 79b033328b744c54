/*
 * Loads assets and scenes from Unity Resources and the scene list, with an optional static
 * fallback for assets that Resources cannot find. Both synchronous and asynchronous asset loads
 * try Resources first and then ExtendLoader, and log an error if both give null. An asynchronous
 * result is passed to its handle through Complete. Scene loads are additive and address a scene by
 * its file name without extension, so "Levels/Town.unity" loads the scene "Town". Initialize
 * prepares shaders before running the base initialization, and RefreshAsyncImpl wraps the base
 * memory cleanup in a timing log.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

using CoreFoundation.Helpers;

namespace CoreFoundation.Assets
{
    [DisplayName("Default Loader")]
    public class AssetDefaultLoader : AssetLoader
    {
        /// <summary>
        /// Consulted only after Resources returns null. It receives the name and the resolved type,
        /// and its result is used as is, including null.
        /// </summary>
        public static ExtendLoaderCallback ExtendLoader { get; set; }

        /// <summary>
        /// Caches every Shader currently in memory and warms up every ShaderVariantCollection
        /// before the base initialization runs. It then forwards each step of the base enumerator,
        /// so the caller can drive the whole sequence as one coroutine.
        /// </summary>
        public override IEnumerator Initialize()
        {
            // Cache all loaded shaders
            Shaders.Cache(Resources.FindObjectsOfTypeAll<Shader>().ToArray());

            // Warm up all shader variant collections
            var variants = Resources.FindObjectsOfTypeAll<ShaderVariantCollection>().ToArray();
            foreach (var variant in variants)
            {
                variant.WarmUp();
            }
            
            var iter = base.Initialize();
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }

        /// <summary>
        /// Loads additively, then reports whether a scene with that file name is valid after the
        /// request has been issued.
        /// </summary>
        public override bool LoadScene(string name) {
            var sceneName = IOHelper.GetFileNameWithoutExt(name);
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);

            return SceneManager.GetSceneByName(sceneName).IsValid();
        }

        /// <summary>
        /// Returns false and does nothing when no scene with that name is found. Otherwise it
        /// starts an asynchronous unload and returns true without waiting for it to finish.
        /// </summary>
        public override bool UnloadScene(string name) {
            var sceneName = IOHelper.GetFileNameWithoutExt(name);
            var scene = SceneManager.GetSceneByName(sceneName);
            if (!scene.IsValid()) {
                return false;
            }

            SceneManager.UnloadSceneAsync(scene);

            return true;
        }

        /// <summary>
        /// A null type widens to Object, so any asset under the name matches. Unlike LoadAsyncImpl,
        /// the name reaches Resources.Load with its extension intact.
        /// </summary>
        protected override Object LoadImpl(string name, Type type)
        {
            type = type ?? typeof(Object);
            
            var result = Resources.Load(name, type);
            if (result == null && ExtendLoader != null)
            {
                result = ExtendLoader(name, type);
            }

            if (result == null)
            {
                Debug.LogError("Load asset failed: " + name);
            }
            
            return result;
        }

        /// <summary>
        /// Strips the extension for Resources, but the fallback receives the full context.Name.
        /// Every path ends in context.Complete, which gets null when nothing was found.
        /// </summary>
        protected override IEnumerator LoadAsyncImpl(AssetHandle context)
        {
            var type = (context.Type ?? typeof(Object));
            var assetName = IOHelper.GetPathWithoutExt(context.Name);
            var request = Resources.LoadAsync(assetName, type);

            Object asset = null;
            // A request that is already finished is read at once. The single yield still makes
            // completion happen on a later step of the coroutine.
            if (request.isDone)
            {
                asset = request.asset;
                if (asset == null && ExtendLoader != null)
                {
                    asset = ExtendLoader(context.Name, type);
                }
                yield return null;
            }
            else
            {
                // Registers the Unity request as a dependency of the handle before the coroutine
                // waits on it.
                var aoHandle = new AsyncOperationHandle(request);
                context.Depend(aoHandle);

                yield return request;

                asset = request.asset;
                if (asset == null && ExtendLoader != null)
                {
                    asset = ExtendLoader(context.Name, type);
                }
            }

            if (asset == null)
            {
                Debug.LogError("Load asset failed: " + context.Name);
            }

            context.Complete(asset);
        }

        /// <summary>
        /// Finds the instance through the weak cache, so this has to run while the cache entry
        /// still exists; AssetLoader.Unload calls it before removing that entry. GameObjects are
        /// skipped because Resources.UnloadAsset only accepts non-GameObject assets.
        /// </summary>
        protected override void UnloadImpl(string name)
        {
            var id = AssetManager.AssetId(name);
            var asset = GetCacheAsset(id);
            if (asset != null && !(asset is GameObject))
            {
                Resources.UnloadAsset(asset);
            }
        }

        /// <summary>
        /// First loads the scene's asset through the loader's queued LoadAsync and waits for it.
        /// Then it starts the additive scene load by file name. Both handles are recorded as
        /// dependencies of the scene handle before it is completed.
        /// </summary>
        protected override IEnumerator LoadSceneAsyncImpl(AssetSceneHandle context)
        {
            var handle = LoadAsync(context.Name, null);
            context.Depend(handle);

            yield return handle;

            var sceneName = IOHelper.GetFileNameWithoutExt(context.Name);
            var operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            
            var aoHandle = new AsyncOperationHandle(operation);
            context.Depend(aoHandle);

            yield return operation;

            context.Complete();
        }

        /// <summary>
        /// When the scene is not loaded, the coroutine yields once and still completes the handle,
        /// so anything waiting on the handle is released.
        /// </summary>
        protected override IEnumerator UnloadSceneAsyncImpl(AssetSceneHandle context) {
            var sceneName = IOHelper.GetFileNameWithoutExt(context.Name);
            var scene = SceneManager.GetSceneByName(sceneName);
            if (scene.IsValid()) {
                var operation = SceneManager.UnloadSceneAsync(sceneName);

                var aoHandle = new AsyncOperationHandle(operation);
                context.Depend(aoHandle);

                yield return operation;
            } else {
                yield return null;
            }

            context.Complete();
        }

        /// <summary>
        /// Measures real time across the whole base cleanup and logs the mode and the elapsed
        /// milliseconds. For example, 0.0123 seconds prints as 12.3.
        /// </summary>
        protected override IEnumerator RefreshAsyncImpl(YieldHandle handle, bool deepMode)
        {
            var beginTime = Time.realtimeSinceStartup;
            var iter = base.RefreshAsyncImpl(handle, deepMode);
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }

            var usedTime = Time.realtimeSinceStartup - beginTime;
            var valueFormatStr = "<color=#FFA500>{0}</color>";
            Debug.LogFormat("<color=#7FFFD4>[GCAsset]:</color> Mode={0} Time={1}ms",
                string.Format(valueFormatStr, deepMode ? "Deep" : "Normal"),
                string.Format(valueFormatStr, (usedTime * 1000).ToString("#.##")));
        }
    }
}
