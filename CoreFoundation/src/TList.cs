using System.Collections.Generic;

#if USE_PROFILER
using UnityEngine.Profiling;
using UnityEngine;
#endif

namespace CoreFoundation
{
	/// <summary>
	/// Some support methods for list.
	/// </summary>
	public static class TList<T>
	{
		/// <summary>
		/// Empty static method.
		/// </summary>
		public readonly static List<T> Empty = new List<T>();

		/// <summary>
		/// Temporary container.
		/// <para>Fetch from cache, without defend; auto clear before using.</para>
		/// </summary>
		public readonly static List<T> Temp = new List<T>();

		private static Dictionary<int, T[]> arrayMap = new Dictionary<int, T[]>();

		/// <summary>
		/// 用临时的数据填充<see cref="Temp"/>
		/// </summary>
		public static List<T> TempRange(IEnumerable<T> temp)
		{
			Temp.Clear();
			Temp.AddRange(temp);

			return Temp;
		}

		/// <summary>
		/// Convert list to array.
		/// </summary>
		/// <param name="list">List container.</param>
		/// <returns>Result array.</returns>
		public static T[] ToArray(List<T> list)
		{
			T[] arr = null;

			if (!arrayMap.TryGetValue(list.Count, out arr))
			{
#if USE_PROFILER
				Profiler.BeginSample("[Common.TList<T>.ToArray] >> new T[list.Count]");
#endif
				arr = new T[list.Count];
#if USE_PROFILER
				Profiler.EndSample();
#endif
				arrayMap.Add(list.Count, arr);
			}
#if USE_PROFILER
			Profiler.BeginSample("[Common.TList<T>.ToArray] >> Loop Copy");
#endif
			for (int i = 0; i < arr.Length; i++)
			{
				arr[i] = list[i];
			}
#if USE_PROFILER
			Profiler.EndSample();
#endif
			return arr;
		}
	}
}
