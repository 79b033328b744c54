using System.Collections;

namespace CoreFoundation
{
	/// <summary>
	/// 消息接口
	/// </summary>
	public interface IMessage
	{
		/// <summary>
		/// Key-value properties carried by the message.
		/// </summary>
		IDictionary Properties { get; }
	}
}
