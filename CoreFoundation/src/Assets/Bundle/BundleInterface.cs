using UnityEngine;

namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// Bundle解密器接口
	/// </summary>
	public interface IBundleDecryptor
	{
		/// <summary>
		/// 资源解密回调函数
		/// </summary>
		/// <param name="bytes">待解密数据</param>
		byte[] Decrypt(byte[] bytes);
	}
	
	/// <summary>
	/// Bundle加密器接口
	/// </summary>
	public interface IBundleEncryptor
	{
		/// <summary>
		/// 资源加密回调函数
		/// </summary>
		/// <param name="bytes">待加密数据</param>
		byte[] Encrypt(byte[] bytes);
	}
	
	/// <summary>
	/// Bundle处理器接口
	/// </summary>
	public interface IBundleProcessor
	{
		/// <summary>
		/// 加载资源包时调用
		/// </summary>
		void ProcessBundle(AssetBundle assetBundle);
		
		/// <summary>
		/// 每加载一个资源时调用
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="asset">Asset.</param>
		UnityEngine.Object ProcessAsset(string name, UnityEngine.Object asset);
	}
}
