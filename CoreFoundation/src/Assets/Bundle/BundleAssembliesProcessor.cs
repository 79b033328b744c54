/*
 * Bundle processor that loads .NET assemblies shipped inside an asset bundle. Each non-empty
 * TextAsset in the bundle is loaded into the current AppDomain as raw assembly bytes.
 * ReflectHelper.RefreshTypes then runs once, so types from the new assemblies can be found, and
 * single assets pass through unchanged.
 */
using System;
using System.Reflection;
using UnityEngine;

using CoreFoundation.Helpers;

namespace CoreFoundation.Assets.Bundle {
    [DisplayName("Assemblies Processor")]
    public class BundleAssembliesProcessor : IBundleProcessor {
        // Process after loading asset bundle
        public void ProcessBundle(AssetBundle assetBundle) {
            // assemblies cannot be loaded at runtime on iOS
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                // On iPhone the bundle is left as is and no type refresh happens.
                return;
            }

            var assets = assetBundle.LoadAllAssets();
            for (int i = 0; i < assets.Length; ++i)
            {
                var dllFile = assets[i] as TextAsset;
                if (dllFile == null || dllFile.bytes == null || dllFile.bytes.Length == 0)
                {
                    continue;
                }

                // A BadImageFormatException for one file is logged and the loop moves on to the
                // next file; other exceptions are not caught here.
                try
                {
                    var appDomain = AppDomain.CurrentDomain;
                    var assembly = appDomain.Load(dllFile.bytes);
                    if (assembly == null)
                    {
                        Debug.LogErrorFormat("Failed to parse assemblies file: {0}", dllFile.name);
                        continue;
                    }

                    Debug.LogFormat("<color=#7FFFD4>[Bundle]</color> Load Assembly: {0}", dllFile.name);
                }
                catch (BadImageFormatException e)
                {
                    Debug.LogError(e.Message);
                }
            }

            // Runs once after the loop, even when no assembly was loaded.
            ReflectHelper.RefreshTypes();

            Debug.Log("<color=#7FFFD4>[Bundle]</color> Assemblies processing completed.");
        }

        // Process after loading asset
        public UnityEngine.Object ProcessAsset(string name, UnityEngine.Object asset) {
            return asset;
        }
    }
}
