using System;

namespace CoreFoundation.Variables
{
	/// <summary>
	/// A serialized value of one of the mutable types, e.g. a finder parameter.
	/// </summary>
	[Serializable]
	public class NValue : MutableValue
	{
	}
}
