namespace CoreFoundation
{
	/// <summary>
	/// 可映射接口
	/// </summary>
	public interface IMappable
	{
		/// <summary>
		/// Receives the full data set once mapping is done.
		/// </summary>
		void OnMaped(UFullDataSet fullDataSet);
	}
}
