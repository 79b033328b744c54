/*
 * Application start-up contract: two coroutine steps, then initialized and shutdown notifications.
 */
using System.Collections;

namespace CoreFoundation
{
	/// <summary>
	/// 应用启动接口
	/// </summary>
	public interface IAppSetup
	{
		IEnumerator Prepare();
		IEnumerator Initialize();
		void OnInitialized();
		void OnShutdown();
	}
}
