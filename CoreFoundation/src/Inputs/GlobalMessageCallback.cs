using System.Collections;

namespace CoreFoundation.Inputs 
{
	/// <summary>
	/// 键，值词典类型的全局消息回调接口
	/// </summary>
	public delegate void GlobalMessageCallback(IDictionary parameters);
}
