namespace CoreFoundation
{
	/// <summary>
	/// 协程状态
	/// </summary>
	public enum CoroutineState
	{
		/// <summary>
		/// Yielded by coroutines to signal their outcome.
		/// </summary>
		Failed = 0,
		Skipped = 1,
	}
}
