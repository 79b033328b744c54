namespace CoreFoundation
{
	/// <summary>
	/// 空枚举
	/// </summary>
	public enum None
	{
		/// <summary>
		/// Placeholder enum with a single zero member.
		/// </summary>
		None = 0,
	}
}
