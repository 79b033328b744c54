///<summary>IP协议类型</summary>
public enum IPProtocol
{
	///<summary>IPv4</summary>
	IPv4 = 0,
	///<summary>IPv6</summary>
	IPv6 = 1,
}
