namespace CoreFoundation
{
	/// <summary>
	/// 随时间变化的值接口
	/// </summary>
	public interface IScalableValue<T>
	{
		/// <summary>
		/// Returns the value at the given time.
		/// </summary>
		T GetValue(float time);
	}
}
