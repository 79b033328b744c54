/*
 * Serialized description of the bundle set: an optional root path, processor and decryptor class
 * names, two id arrays and one BundleInfo per bundle. Initialize must run before any lookup. It
 * normalizes the root path, creates processors and decryptors by reflection, builds the bundle-id
 * map, and then lets each BundleInfo fill the shared asset-id map. GetByBundleId and GetByAssetId
 * read those maps, and GetFullAssetPath prefixes paths with the root.
 */
using UnityEngine;

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using CoreFoundation.Helpers;

namespace CoreFoundation.Assets.Bundle {
    [System.Serializable]
    public class BundleDatabase : ScriptableObject {
        public const string Ext = ".bundle";

        public int[] Basics { get { return basics; } }
        public int[] Preloads { get { return preloads; } }
        public BundleInfo[] BundleInfos { get { return bundleInfos; } }
        
        public string[] Processors { get { return processors; } }
        public IBundleProcessor[] IProcessors { get; private set; }

        public string[] Decryptors { get { return decryptors; } }
        public IBundleDecryptor[] IDecryptors { get; private set; }

        /// <summary>
        /// Only forwards to each BundleInfo.Prepare; none of the maps built by Initialize are
        /// touched.
        /// </summary>
        public void Prepare() {
            for (var i = 0; i < bundleInfos.Length; ++i) {
                bundleInfos[i].Prepare();
            }
        }

        /// <summary>
        /// After IOHelper.AdjustPath, a trailing slash is appended when missing, so a root of
        /// "Assets/Res" becomes "Assets/Res/" and can be prepended directly.
        /// </summary>
        public void Initialize() {
            if (!string.IsNullOrEmpty(rootPath)) {
                rootPath = IOHelper.AdjustPath(rootPath);

                if (rootPath[rootPath.Length - 1] != '/') {
                    rootPath += "/";
                }
            }

            var processorList = new List<IBundleProcessor>();
            for (var i = 0; i < processors.Length; ++i) {
                var className = processors[i];

                var classType = ReflectHelper.GetType(className);
                IBundleProcessor processor = null;
                if (classType == null)
                {
                    Debug.LogErrorFormat("The processor class cannot be found: {0}", className);
                }
                else
                {
                    processor = ReflectHelper.Create(classType) as IBundleProcessor;
                    if (processor == null)
                    {
                        Debug.LogErrorFormat("The processor class cannot be created: {0}", className);
                    }
                }

                // A null is still added when lookup or creation fails, so each position in
                // IProcessors matches the same position in Processors.
                processorList.Add(processor);
            }
            IProcessors = processorList.ToArray();

            var decryptorList = new List<IBundleDecryptor>();
            for (var i = 0; i < decryptors.Length; ++i) {
                var className = decryptors[i];

                var classType = ReflectHelper.GetType(className);
                IBundleDecryptor decryptor = null;
                if (classType == null)
                {
                    Debug.LogErrorFormat("The decryptor class cannot be found: {0}", className);
                }
                else
                {
                    decryptor = ReflectHelper.Create(classType) as IBundleDecryptor;
                    if (decryptor == null)
                    {
                        Debug.LogErrorFormat("The decryptor class cannot be created: {0}", className);
                    }
                }

                // A null is kept for failures here too, so IDecryptors stays aligned with
                // Decryptors.
                decryptorList.Add(decryptor);
            }
            IDecryptors = decryptorList.ToArray();

            #region Pre-build Data
            bundleMap = new Dictionary<int, BundleInfo>();
            for (var i = 0; i < bundleInfos.Length; ++i)
            {
                var bundleInfo = bundleInfos[i];
                // Dictionary.Add throws on a repeated id. The catch turns that into an exception
                // naming both bundles that share the id, which stops initialization.
                try
                {
                    bundleMap.Add(bundleInfo.Id, bundleInfo);
                }
                catch (Exception)
                {
                    var exceptionFormat = "<{0}> and <{1}> with the same id";
                    var sameIdBundleInfo = bundleMap[ bundleInfo.Id ];
                    throw new Exception( string.Format(exceptionFormat, sameIdBundleInfo.Name, bundleInfo.Name) );
                }
            }

            assetMap = new Dictionary<int, BundleInfo>();
            for (var i = 0; i < bundleInfos.Length; ++i)
            {
                // Every bundle is in bundleMap before any BundleInfo.Initialize runs, and all of
                // them write into the same assetMap. The lists passed in are the ones built above
                // and may contain null entries.
                bundleInfos[i].Initialize(bundleMap, assetMap, processorList, decryptorList);
            }
            #endregion
        }

        /// <summary>
        /// Returns null for an unknown id, and needs Initialize to have built the map first.
        /// </summary>
        public BundleInfo GetByBundleId(int id)
        {
            BundleInfo bundle = null;
            if (!bundleMap.TryGetValue(id, out bundle))
            {
                return null;
            }

            return bundle;
        }

        public BundleInfo GetByAssetId(int id)
        {
            BundleInfo bundle = null;
            if (!assetMap.TryGetValue(id, out bundle))
            {
                return null;
            }

            return bundle;
        }

        /// <summary>
        /// Leaves the path unchanged when there is no root or when StringHelper.IStartsWith finds
        /// the root already at its start. Otherwise the root is prepended, so with root
        /// "Assets/Res/" the path "ui/icon.png" becomes "Assets/Res/ui/icon.png".
        /// </summary>
        public string GetFullAssetPath(string assetPath)
        {
            if (string.IsNullOrEmpty(rootPath))
            {
                return assetPath;
            }

            if (StringHelper.IStartsWith(assetPath, rootPath))
            {
                return assetPath;
            }

            return rootPath + assetPath;
        }

        [SerializeField]
        private string rootPath = string.Empty;
        [SerializeField]
        private string[] processors = new string[] { };
        [SerializeField]
        private string[] decryptors = new string[] { };
        [SerializeField]
        private int[] basics = new int[] { };
        [SerializeField]
        private int[] preloads = new int[] { };
        [SerializeField]
        private BundleInfo[] bundleInfos = new BundleInfo[] { };
        private Dictionary<int, BundleInfo> bundleMap = null;
        private Dictionary<int, BundleInfo> assetMap = null;
    }
}
