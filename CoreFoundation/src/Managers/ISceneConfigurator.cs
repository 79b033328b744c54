namespace CoreFoundation.Managers
{
	/// <summary>
	/// 场景配置器接口
	/// </summary>
	public interface ISceneConfigurator
	{
		/// <summary>
		/// 场景管理器初始化时调用
		/// </summary>
		void OnInitializing();
		
		/// <summary>
		/// 场景加载完成时调用
		/// </summary>
		void OnSceneLoaded();
	}
}
