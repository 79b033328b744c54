using System;
using UnityEngine;

namespace CoreFoundation.Assets
{
	/// <summary>
	/// 加载扩展回调
	/// 回调参数：
	///   name: 资源路径
	///   type: 资源类型
	/// </summary>
	public delegate UnityEngine.Object ExtendLoaderCallback(string name, Type type);
}
