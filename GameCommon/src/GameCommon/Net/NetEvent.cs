/*
 * Declares the networking contracts: a message that writes itself into a NetBufferWriter, a link
 * to a remote peer that sends messages or raw bytes with a chosen RUDP delivery option, and a
 * listener that receives connection, disconnection, message and log events, with incoming payloads
 * given through a NetBufferReader.
 */
using System;

namespace GameCommon.Net
{
	/// <summary>
	/// An outgoing message: MessageType identifies it and OnSerialize writes its body into the
	/// given writer.
	/// </summary>
	public interface INetMessage
	{
		///<summary>消息类型</summary>
		byte MessageType{ get; }

		///<summary>消息序列化</summary>
		void OnSerialize(NetBufferWriter writer);
	}

	///<summary>网络日志类型</summary>
	public enum NetLogType
	{
		///<summary>详细信息</summary>
		Verbose,
		///<summary>调试信息</summary>
		Debug,
		///<summary>警告信息</summary>
		Warning,
		///<summary>错误信息</summary>
		Error,
	}

	///<summary>网络断开原因</summary>
	public enum NetDisconnectReason
	{
		///<summary>超时</summary>
		Timeout,
		///<summary>发送错误</summary>
		SendError,
		///<summary>接收错误</summary>
		ReceiveError,
		///<summary>连接失败</summary>
		ConnectionFailed,
		///<summary>连接被对方关闭</summary>
		RemoteClosed,
		///<summary>连接被己方关闭</summary>
		DisconnectCalled,
	}

	///<summary>RUDP传输数据选项</summary>
	public enum NetRUDPOption
	{
		///<summary>不可靠传输</summary>
		Unreliable,
		///<summary>可靠无序序传输</summary>
		ReliableUnordered,
		///<summary>不可靠有序传输</summary>
		Sequenced,
		///<summary>可靠有序传输</summary>
		ReliableOrdered,
	};

	/// <summary>
	/// One connection to a remote host, identified by Id; both Send overloads default to reliable
	/// ordered delivery, and Close may pass a parting message.
	/// </summary>
	public interface INetLinker
	{
		///<summary>通信句柄</summary>
		long Id { get; }

		///<summary>是否可用</summary>
		bool IsValid { get; }

		///<summary>主机地址</summary>
		string Host { get; }

		///<summary>主机端口</summary>
		int Port { get; }

		///<summary>发送数据</summary>
		bool Send(INetMessage message, NetRUDPOption option = NetRUDPOption.ReliableOrdered);

		///<summary>发送数据</summary>
		bool Send(byte[] buffer, int offset, int length, NetRUDPOption option = NetRUDPOption.ReliableOrdered);

		///<summary>关闭</summary>
		void Close(string byeMsg = null);
	}

	///<summary>连接监听器</summary>	
	public interface INetListener
	{
		///<summary>连接事件</summary>
		void OnConnected(INetLinker linker);

		///<summary>断开事件</summary>
		void OnDisconnected(INetLinker linker, NetDisconnectReason reason, NetBufferReader reader);

		///<summary>消息事件</summary>
		void OnMessage(INetLinker linker, NetBufferReader reader);

		///<summary>日志信息</summary>
		void OnLogged(INetLinker linker, NetLogType type, string content);
	}

}
