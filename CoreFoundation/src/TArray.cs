using System.Collections.Generic;

namespace CoreFoundation
{
	/// <summary>
	/// Some support methods for array.
	/// </summary>
	public static class TArray<T>
	{
		/// <summary>
		/// The empty array.
		/// </summary>
		public readonly static T[] Empty = new T[0];

		/// <summary>
		/// Test the value is exist.
		/// </summary>
		/// <param name="array">Array to iterate over.</param>
		/// <param name="value">Value to find.</param>
		/// <returns>Exist or not exist.</returns>
		public static bool Contains(T[] array, T value)
		{
			// A null array throws here, unlike Reset, which returns quietly on null.
			for (int i = 0; i < array.Length; i++)
			{
				if (EqualityComparer<T>.Default.Equals(array[i], value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reset all elements use default value.
		/// </summary>
		/// <remarks>
		/// Set default value to null for reference type and zero for numeric type.
		/// </remarks>
		/// <param name="array">Target array.</param>
		public static void Reset(T[] array)
		{
			Reset(array, default(T));
		}

		/// <summary>
		/// Reset all elements use custom value.
		/// </summary>
		/// <param name="array">Target array.</param>
		/// <param name="defaultValue">Custom value.</param>
		public static void Reset(T[] array, T defaultValue)
		{
			if (array == null)
			{
				return;
			}

			for (int i = 0; i < array.Length; ++i)
			{
				// SetValue boxes value-type elements; it writes the same value as direct indexing.
				array.SetValue(defaultValue, i);
			}
		}
	}
}
