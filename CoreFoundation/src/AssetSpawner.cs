/*
 * Keeps one object pool per asset name, keyed by AssetManager.AssetId. Add stores a null
 * placeholder and queues a load on an AssetBatcher, and Build starts the batch. When a load
 * finishes, OnAssetLoaded clones the asset, unloads the source and puts a ready ObjectSpawner in
 * place of the placeholder. Spawn and Recycle go through that pool, whose four events are
 * re-raised with the asset name.
 */
using CoreFoundation.Assets;
using CoreFoundation.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation
{
    public class AssetSpawner
    {
        public event System.Action<string, UnityEngine.Object> Builded;
        public event System.Action<string, UnityEngine.Object> Spawned;
        public event System.Action<string, UnityEngine.Object> Recycled;
        public event System.Action<string, UnityEngine.Object> Destroying;

        private AssetBatcher assetLoader = null;
        /// <summary>
        /// A null value marks a load still pending; every lookup treats it so.
        /// </summary>
        private Dictionary<int, ObjectSpawner<UnityEngine.Object>> spawnerMap = null;

        /// <summary>
        /// Optional hook that may replace the fresh clones before they are built into the pool.
        /// </summary>
        public Func<UnityEngine.Object[], UnityEngine.Object[]> AssetsConverter;

        public AssetSpawner()
        {
            assetLoader = new AssetBatcher();
            spawnerMap = new Dictionary<int, ObjectSpawner<UnityEngine.Object>>();
        }

        public AssetSpawner(int concurrentCount)
        {
            assetLoader = new AssetBatcher(concurrentCount);
            spawnerMap = new Dictionary<int, ObjectSpawner<UnityEngine.Object>>();
        }

        public bool Add(string name, int count)
        {
            return Add(name, count, (int)SpawnerIncreaseMode.Multiple);
        }

        /// <summary>
        /// Returns false only when the name is added but still loading. For a ready pool capacity
        /// only grows: after Add(n, 5), Add(n, 8) sets 8 while Add(n, 3) leaves 5. The placeholder
        /// goes in before the request, so a repeat Add sees it.
        /// </summary>
        public bool Add(string name, int count, int increaseMode)
        {
            int id = AssetManager.AssetId(name);
            ObjectSpawner<UnityEngine.Object> spawner = null;
            if (spawnerMap.TryGetValue(id, out spawner))
            {
                if (spawner == null)
                    return false;

                if (spawner.Capacity < count)
                    spawner.Capacity = count;

                return true;
            }

            spawnerMap.Add(id, null);

            var handle = assetLoader.Request(name);
            // count and increaseMode travel as user data in this order; OnAssetLoaded unpacks them
            // by index.
            handle.Listen<AssetHandle>(OnAssetLoaded, new object[] { count, increaseMode });

            return true;
        }

        /// <summary>
        /// A ready pool destroys its objects, a pending one has its load cancelled; either way a
        /// later Add starts over.
        /// </summary>
        public bool Remove(string name)
        {
            int id = AssetManager.AssetId(name);
            ObjectSpawner<UnityEngine.Object> spawner = null;
            if (!spawnerMap.TryGetValue(id, out spawner))
                return false;

            if (spawner != null)
            {
                spawner.DestroyAll();
            }
            else
            {
                assetLoader.Cancel(name);
            }

            spawnerMap.Remove(id);

            return true;
        }

        public bool Contains(string name)
        {
            int id = AssetManager.AssetId(name);
            return spawnerMap.ContainsKey(id);
        }

        public YieldHandle Build()
        {
            return assetLoader.Begin();
        }

        /// <summary>
        /// Null for an unknown name, and for a pool still loading with a warning.
        /// </summary>
        public UnityEngine.Object Spawn(string name)
        {
            int id = AssetManager.AssetId(name);
            ObjectSpawner<UnityEngine.Object> spawner = null;
            if (!spawnerMap.TryGetValue(id, out spawner))
                return null;

            if (spawner == null)
            {
                Debug.LogWarning("The asset spawner are not ready yet.");
                return null;
            }

            return spawner.Spawn();
        }

        public bool Recycle(string name, UnityEngine.Object uObject)
        {
            int id = AssetManager.AssetId(name);
            ObjectSpawner<UnityEngine.Object> spawner = null;
            if (!spawnerMap.TryGetValue(id, out spawner))
                return false;

            if (spawner == null)
            {
                Debug.LogWarning("The asset spawner are not ready yet.");
                return false;
            }

            return spawner.Recycle(uObject);
        }

        public void DestroyAll()
        {
            var enumerator = spawnerMap.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var spawner = enumerator.Current.Value;
                if (spawner == null)
                    continue;

                spawner.DestroyAll();
            }
            assetLoader.Reset();
            spawnerMap.Clear();
        }

        /// <summary>
        /// A null asset drops the placeholder so Add can retry. If the entry is gone, as after
        /// Remove, the asset is unloaded and nothing is built.
        /// </summary>
        private void OnAssetLoaded(AssetHandle handle, object[] userDatas)
        {
            int count = (int)userDatas[0];
            int increaseMode = (int)userDatas[1];

            string name = handle.Name;
            int id = AssetManager.AssetId(name);

            if (handle.Asset == null)
            {
                spawnerMap.Remove(id);
                return;
            }

            if (!spawnerMap.ContainsKey(id))
            {
                Debug.LogError("Internal Error: the asset can not found in spawner map.");
                AssetManager.Unload(name);
                return;
            }

            // Copies are made first because the source is unloaded right after.
            var clones = UObjectHelper.Clone(handle.Asset, count);

            // free asset ahead
            AssetManager.Unload(name);

            var spawner = new ObjectSpawner<UnityEngine.Object>();
            spawner.UserData = name;
            spawner.IncreaseMode = increaseMode;
            // The recycler sends objects back through Recycle under this name, so they reach this
            // same pool.
            spawner.Recycler = new SpawnerRecycler(delegate (IPoolObject poolObject)
            {
                return Recycle(name, poolObject as UnityEngine.Object);
            });
            spawner.Builded += (UnityEngine.Object instance) =>
            {
                if (Builded != null)
                    Builded(name, instance);
            };
            spawner.Spawned += (UnityEngine.Object instance) =>
            {
                if (Spawned != null)
                    Spawned(name, instance);
            };
            spawner.Recycled += (UnityEngine.Object instance) =>
            {
                if (Recycled != null)
                    Recycled(name, instance);
            };
            spawner.Destroying += (UnityEngine.Object instance) =>
            {
                if (Destroying != null)
                    Destroying(name, instance);
            };

            if (AssetsConverter != null)
            {
                clones = AssetsConverter(clones);
            }

            // On failure the clones are destroyed and the entry removed, freeing the name for a
            // later Add.
            if (spawner.Build(clones))
            {
                spawnerMap[id] = spawner;
            }
            else
            {
                for (int i = 0; i < clones.Length; i++)
                    UObjectHelper.Destroy(clones[i]);
                spawnerMap.Remove(id);
            }
        }
    }
}
