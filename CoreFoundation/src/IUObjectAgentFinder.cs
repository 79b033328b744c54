/*
 * Finder contract that refreshes and returns a Unity object from NValue parameters.
 */
using CoreFoundation.Variables;

namespace CoreFoundation
{
	/// <summary>
	/// 对象代理查找器接口
	/// </summary>
	public interface IUObjectAgentFinder
	{
		void Refresh();
		UnityEngine.Object Find(NValue[] parameters);
	}
}
