namespace CoreFoundation.Utilities
{
	/// <summary>
	/// 平台SDK初始化回调
	/// </summary>
	public delegate void PlatformSDKInitializeCallback(string argContents);
	
	/// <summary>
	/// 平台SDK命令执行回调
	/// </summary>
	public delegate void PlatformSDKCommandCallback(string name, string argContents);
	
	/// <summary>
	/// 平台SDK关闭回调
	/// </summary>
	public delegate void PlatformSDKShutdownCallback(string argContents);
	
	/// <summary>
	/// 平台SDK侧的实现必须继承自此接口
	/// </summary>
	public interface IPlatformSDKAdapter
	{
		/// <summary>
		/// 初始化平台SDK
		/// </summary>
		/// <param name="initCallback">初始化回调</param>
		/// <param name="commandCallback">命令执行回调</param>
		bool Initialize(PlatformSDKInitializeCallback initCallback, PlatformSDKCommandCallback commandCallback);
		
		/// <summary>
		/// 关闭平台SDK
		/// </summary>
		/// <param name="callback">关闭回调</param>
		bool Shutdown(PlatformSDKShutdownCallback callback);
		
		/// <summary>
		/// 执行SDK命令
		/// </summary>
		/// <param name="name">命令名</param>
		/// <param name="argContents">命令参数</param>
		bool Command(string name, string argContents);
	}
	
}
