/*
 * Describes one asset bundle from serialized data: its name, package index, version text, size,
 * CRC, processor and decryptor indices, contained asset ids, dependency ids and id-to-name pairs.
 * Prepare derives the bundle id by passing the name through AssetManager.AssetId and parses the
 * version into a Hash128. Initialize builds the id-to-name lookup, turns the processor and
 * decryptor indices into objects from the given lists, registers each asset id in the shared asset
 * map, and resolves dependency ids through the bundle map. Until those two calls, Id, Version,
 * Processor, Decryptor, Dependencies and the name lookup keep their defaults.
 */
using CoreFoundation.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation.Assets.Bundle
{
    [Serializable]
    public class BundleInfo
    {
        [SerializeField]
        private string name = string.Empty;
        [SerializeField]
        private byte packageIndex = 0;
        [SerializeField]
        private string version = string.Empty;
        [SerializeField]
        private int size = 0;
        [SerializeField]
        private bool persistent = false;
        [SerializeField]
        private uint crc = 0;

        /// <summary>
        /// A value of -1 means no processor; Initialize only reads the list for a non-negative
        /// index that is below the list count.
        /// </summary>
        [SerializeField]
        private sbyte processor = -1;
        [SerializeField]
        private sbyte decryptor = -1;
        [SerializeField]
        private BundleLoadMethod loadMethod = BundleLoadMethod.Default;

        [SerializeField]
        private int[] idNameKeys = new int[0];
        [SerializeField]
        private string[] idNameVals = new string[0];

        [SerializeField]
        private int[] assets = new int[0];
        [SerializeField]
        private int[] dependencies = new int[0];

        //! 以下是非序列化数据
        private int id = -1;
        /// <summary>
        /// Set only by Prepare; Version returns the default Hash128 before that.
        /// </summary>
        Hash128 hash128;
        /// <summary>
        /// NonSerialized keeps the resolved references out of the saved data; they are rebuilt by
        /// Initialize.
        /// </summary>
        [NonSerialized]
        BundleInfo[] dependencyInfos = null;

        IBundleProcessor bundleProcessor = null;
        IBundleDecryptor bundleDecryptor = null;

        #region nonserialized-properties
        public int Id { get { return id; } }
        public string Name { get { return name; } }
        public byte PackageIndex { get { return packageIndex; } }
        public Hash128 Version { get { return hash128; } }
        public int Size { get { return size; } }
        public bool Persistent { get { return persistent; } }
        public uint CRC { get { return crc; } }

        public IBundleProcessor Processor { get { return bundleProcessor; } }
        public IBundleDecryptor Decryptor { get { return bundleDecryptor; } }
        public BundleInfo[] Dependencies { get { return dependencyInfos; } }

        /// <summary> 资源下载加载方式。</summary>
        public BundleLoadMethod LoadMethod { get { return loadMethod; } }

        public string AbsolutePath { get; set; }
        public string AbsoluteUrl { get; set; }
        #endregion nonserialized-properties

        #region serialized-properties
        public sbyte ProcessorIndex { get { return processor; } }
        public sbyte DecryptorIndex { get { return decryptor; } }
        public int[] Assets { get { return assets; } }
        public int[] DependenciesID { get { return dependencies; } }
        #endregion serialized-properties

        /// <summary>
        /// Built by Initialize from idNameKeys and idNameVals, so it stays null until then.
        /// </summary>
        Dictionary<int, string> idNameMap = null;

        #region methods

        public bool Contains(string assetPath)
        {
            // The path is reduced to the same integer id stored in assets, and the array is
            // scanned linearly.
            var aid = AssetManager.AssetId(assetPath);
            for (int i = 0; i < assets.Length; i++)
                if (assets[i] == aid) return true;
            return false;
        }

        /// <summary>
        /// 获取资源真实路径以及带目录的路径
        /// </summary>
        public string GetRealAssetPath(string assetPath)
        {
            var aid = AssetManager.AssetId(assetPath);
            string path = null;
            // Requires Initialize to have run, since idNameMap is null before it; an asset with no
            // mapping returns the given path unchanged.
            if (!idNameMap.TryGetValue(aid, out path))
                path = assetPath;

            return path;
        }

        internal void Prepare()
        {
            // The bundle id uses the same id function as asset paths, which makes it the kind of
            // key bundleMap lookups use.
            id = AssetManager.AssetId(name);
            hash128 = Hash128.Parse(version);
        }

        internal void Initialize(Dictionary<int, BundleInfo> bundleMap,
                                   Dictionary<int, BundleInfo> assetMap,
                                   List<IBundleProcessor> processorList,
                                   List<IBundleDecryptor> decryptorList)
        {
            // Keys and values are paired by their position in the two arrays.
            idNameMap = CoreUtility.MakeDictionary<int, string>(idNameKeys, idNameVals);

            // 处理器
            if (processor >= 0)
            {
                // An index at or past the list count is logged and leaves the processor null.
                if (processor >= processorList.Count)
                    Debug.LogErrorFormat("The processor data error: {0}", name);
                else
                    bundleProcessor = processorList[processor];
            }

            // 解密处理器
            if (decryptor >= 0)
            {
                if (decryptor >= decryptorList.Count)
                    Debug.LogErrorFormat("The decryptor data error: {0}", name);
                else
                    bundleDecryptor = decryptorList[decryptor];
            }

            // 构建资源映射
            for (int i = 0; i < assets.Length; i++)
            {
                var aid = assets[i];
                // The first bundle to register an asset id keeps it; a later bundle with the same
                // id only logs an error.
                if (!assetMap.ContainsKey(aid))
                    assetMap.Add(assets[i], this);
                else
                    Debug.LogErrorFormat("The asset[{0}] already exist: {1}", aid, name);
            }

            // 依赖资源对象
            var depends = new List<BundleInfo>();
            for (int i = 0; i < dependencies.Length; i++)
            {
                var key = dependencies[i];
                BundleInfo bi = null;
                // A missing dependency is logged with its position i and skipped, so Dependencies
                // can end up shorter than DependenciesID.
                if (!bundleMap.TryGetValue(key, out bi))
                    Debug.LogErrorFormat("{0} could not find the dependency of the index for: {1}", name, i);
                else
                    depends.Add(bi);
            }

            // Each call replaces the array, so calling Initialize again rebuilds the list rather
            // than appending to it.
            dependencyInfos = depends.ToArray();
        }
        #endregion methods
    } 
}
