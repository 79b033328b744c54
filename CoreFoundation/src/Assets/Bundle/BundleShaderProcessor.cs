/*
 * Bundle processor that prepares shaders when a bundle loads and passes every asset through
 * unchanged. ProcessBundle hands Shaders.Cache all shaders already in memory, then the bundle's
 * own shaders. It then calls WarmUp on each ShaderVariantCollection the bundle contains, so the
 * variants are compiled before assets use them.
 */
using System;
using UnityEngine;

namespace CoreFoundation.Assets.Bundle
{
	[DisplayName("Shaders Processor")]
	public class BundleShaderProcessor : IBundleProcessor
	{
		/// <summary>
		/// 加载Bundle时调用，用于预热Shader
		/// </summary>
		/// <param name="assetBundle">Asset bundle.</param>
		public void ProcessBundle(AssetBundle assetBundle)
		{
			Shader[] shaders = Resources.FindObjectsOfTypeAll<Shader>();
			Shader[] shadersNew = assetBundle.LoadAllAssets<Shader>();
			
			Shaders.Cache(shaders);
			Shaders.Cache(shadersNew);

			// ShaderVariantCollections
			ShaderVariantCollection[] variants = assetBundle.LoadAllAssets<ShaderVariantCollection>();
			for (int i = 0; i < variants.Length; ++i)
			{
				variants[i].WarmUp();
			}
			
			Debug.Log("<color=#7FFFD4>[Bundle]</color> Warm up shader variants.");
		}

		/// <summary>
		/// 每加载一个资源时调用，用于对资源修改
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="asset">Asset.</param>
		public UnityEngine.Object ProcessAsset(string name, UnityEngine.Object asset)
		{
			return asset;
		}
	}

}
