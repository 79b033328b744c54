using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation.Inputs
{
	/// <summary>
	/// Follows the pointers held down (touches, else the left mouse button) and reports those dragged
	/// farther than SlidingMinPixel from where they went down.
	/// </summary>
	public static class InputManager
	{
		public static int SlidingMinPixel { get; set; }

		/// <summary>
		/// Raised each frame while a held pointer lies beyond the minimum distance.
		/// </summary>
		public static event Action<List<InputData>> Sliding;

		// Held pointers by finger id; -1 is the mouse.
		private static Dictionary<int, InputData> pointers = new Dictionary<int, InputData>();
		private static List<int> released = new List<int>();
		private static List<InputData> sliding = new List<InputData>();

		public static void Update()
		{
			released.Clear();
			released.AddRange(pointers.Keys);
			if (Input.touchCount > 0)
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					var touch = Input.GetTouch(i);
					if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
						Track(touch.fingerId, touch.position);
				}
			}
			else if (Input.GetMouseButton(0))
			{
				Track(-1, Input.mousePosition);
			}

			for (int i = 0; i < released.Count; i++)
				pointers.Remove(released[i]);

			sliding.Clear();
			foreach (var data in pointers.Values)
			{
				if ((data.Current - data.Start).magnitude > SlidingMinPixel)
					sliding.Add(data);
			}
			if (sliding.Count > 0 && Sliding != null)
				Sliding(sliding);
		}

		private static void Track(int id, Vector2 position)
		{
			released.Remove(id);
			InputData data;
			if (!pointers.TryGetValue(id, out data))
			{
				data = new InputData();
				data.Start = position;
				pointers.Add(id, data);
			}
			data.Current = position;
		}
	}
}
