/*
 * Kinds of value a mutable value can hold, with fixed codes 0 to 11.
 */
namespace CoreFoundation
{
	/// <summary>
	/// 可变值类型
	/// </summary>
	public enum MutableType
	{
		Int = 0,
		Float = 1,
		Bool = 2,
		String = 3,
		Vector2 = 4,
		Vector3 = 5,
		Vector4 = 6,
		Quaternion = 7,
		Rect = 8,
		Color = 9,
		Enum = 10,
		Object = 11,
	}
}
