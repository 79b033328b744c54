/*
 * Named variable kinds; codes are implicit, and Object precedes Enum, unlike MutableType.
 */
namespace CoreFoundation.Variables
{
	/// <summary>
	/// 变量类型
	/// </summary>
	public enum NamedVariableType
	{
		Int,
		Float,
		Bool,
		String,
		Vector2,
		Vector3,
		Vector4,
		Quaternion,
		Rect,
		Color,
		Object,
		Enum,
		Array,
	}
}
