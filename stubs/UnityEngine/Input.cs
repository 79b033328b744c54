// Stand-in for the Unity engine (not the real engine): Input, the pointer that typed commands move and press
using System;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static bool pressed;

		public static Vector3 mousePosition { get; internal set; }
		public static int touchCount => 0;
		public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
		// Only the left button (0) is ever pressed.
		public static bool GetMouseButton(int button) => button == 0 && pressed;

		// For the text screen: the pointer goes down or up at a screen point.
		internal static void Press(Vector3 position) { mousePosition = position; pressed = true; }
		internal static void Release(Vector3 position) { mousePosition = position; pressed = false; }
	}
}
