/*
 * Contract for objects reporting initialization state, with bool-returning initialize and
 * shutdown.
 */
namespace CoreFoundation
{
	/// <summary>
	/// 可初始化接口
	/// </summary>
	public interface IInitializable
	{
		bool IsInitialized { get; }
		bool Initialize();
		bool Shutdown();
	}
}
