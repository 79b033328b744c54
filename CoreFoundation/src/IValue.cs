namespace CoreFoundation
{
	/// <summary>
	/// 值接口
	/// </summary>
	public interface IValue
	{
		/// <summary>
		/// Untyped value holder.
		/// </summary>
		object Value { get; set; }
	}
	
	/// <summary>
	/// 泛型值接口
	/// </summary>
	public interface IValue<T>
	{
		T Value { get; set; }
	}
}
