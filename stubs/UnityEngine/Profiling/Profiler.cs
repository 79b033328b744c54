// Stand-in for the Unity engine (not the real engine): Profiler samples (nested names only, no timing)
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		static int depth;
		public static void BeginSample(string name) => depth++;
		public static void BeginSample(string name, Object targetObject) => depth++;
		public static void EndSample() { if (depth > 0) depth--; else Debug.LogError("Non matching Profiler.EndSample (BeginSample and EndSample count must match)"); }
	}
}
