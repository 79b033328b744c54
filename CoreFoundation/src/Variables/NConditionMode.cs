using UnityEngine;

namespace CoreFoundation.Variables
{
	/// <summary>
	/// 变量比较模式
	/// </summary>
	public enum NConditionMode
	{
		/// <summary>
		/// Constant results that ignore their operands.
		/// </summary>
		Always,	//! 常真
		Never,	//! 常假
		And,					//! 与条件
		Or,					//! 或条件
		Xor,					//! 异或条件
		Not,					//! 非条件
	}
}
