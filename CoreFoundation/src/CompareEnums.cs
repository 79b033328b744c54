/*
 * Comparison operators, test modes that add Disabled, Always and Never, and comparison outcomes
 * whose Less, Equal and Greater are -1, 0 and 1.
 */
namespace CoreFoundation
{
	/// <summary>
	/// 比较方法
	/// </summary>
	public enum CompareMethod
	{
		Equal = 0,
		NotEqual = 1,
		Less = 2,
		LessEqual = 3,
		Greater = 4,
		GreaterEqual = 5,
	}
	
	/// <summary>
	/// 比较模式
	/// </summary>
	public enum CompareMode
	{
		Disabled = 0,
		Always = 1,
		Never = 2,
		Equal = 3,
		NotEqual = 4,
		Less = 5,
		LessEqual = 6,
		Greater = 7,
		GreaterEqual = 8,
	}
	
	/// <summary>
	/// 比较结果
	/// </summary>
	public enum CompareValue
	{
		Invalid = int.MinValue,
		Equal = 0,
		NotEqual = int.MaxValue,
		Less = -1,
		Greater = 1,
	}
}
