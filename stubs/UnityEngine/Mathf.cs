// Stand-in for the Unity engine (not the real engine): Mathf and Random
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int v) => Math.Abs(v);
		public static float Round(float f) => (float)Math.Round(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0, 1);
	}

	public static class Random
	{
		static System.Random rng = new System.Random();
		public static float value { get { lock (rng) return (float)rng.NextDouble(); } }
		// Max exclusive for ints, inclusive for floats, as Unity has it.
		public static int Range(int min, int max) { if (max <= min) return min; lock (rng) return rng.Next(min, max); }
		public static float Range(float min, float max) => min + (max - min) * value;
	}
}
