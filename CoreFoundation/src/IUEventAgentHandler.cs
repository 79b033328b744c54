/*
 * Handler contract that executes with an array of NValue parameters.
 */
using CoreFoundation.Variables;

namespace CoreFoundation
{
	/// <summary>
	/// 事件代理处理器接口
	/// </summary>
	public interface IUEventAgentHandler
	{
		void Execute(NValue[] parameters);
	}
}
