namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// 资源包加载方式
	/// </summary>
	public enum BundleLoadMethod
	{
		/// <summary>
		/// 默认，但不缓存
		/// </summary>
		Default,

		/// <summary>
		/// 从缓存加载
		/// </summary>
		FromCache,

		/// <summary>
		/// 从文件中直接加载
		/// </summary>
		FromFile,

		/// <summary>
		/// 从内存中加载
		/// </summary>
		FromMemory,
	}
}
