namespace CoreFoundation
{
	/// <summary>
	/// 循环模式
	/// </summary>
	public enum LoopMode
	{
		/// <summary>
		/// Once is positive, Loop is zero and the other modes are negative.
		/// </summary>
		Once = 1,
		Loop = 0,
		PingPong = -1,
		Clamp = -2,
	}
}
