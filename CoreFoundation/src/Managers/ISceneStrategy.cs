namespace CoreFoundation.Managers
{
	/// <summary>
	/// 场景策略接口
	/// </summary>
	public interface ISceneStrategy
	{
		/// <summary>
		/// 场景内容加载完成时调用
		/// </summary>
		/// <param name="sceneObject"></param>
		void OnAdded(SceneObject sceneObject);
		
		/// <summary>
		/// 场景内容从场景中移除时调用
		/// </summary>
		/// <param name="sceneObject"></param>
		void OnRemoved(SceneObject sceneObject);
		
		/// <summary>
		/// 帧更新时调用
		/// </summary>
		void OnUpdating();
	}
}
