using UnityEngine;

namespace CoreFoundation.Inputs
{
	/// <summary>
	/// One pointer (touch or mouse button) held down: where it started and where it is now, in pixels.
	/// </summary>
	public class InputData
	{
		public Vector2 Start;
		public Vector2 Current;
	}
}
