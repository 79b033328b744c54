// Stand-in for the Unity engine (not the real engine): Application, Time, Screen, SystemInfo
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
		Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public static class Application
	{
		static string Folder(string name) { string p = Path.Combine(Path.GetTempPath(), "engine-standin", name); Directory.CreateDirectory(p); return p; }
		static string persistent, temporary, streaming;
		public static string persistentDataPath { get => persistent ??= Folder("persistent"); set => persistent = value; }
		public static string temporaryCachePath { get => temporary ??= Folder("cache"); set => temporary = value; }
		public static string streamingAssetsPath { get => streaming ??= Folder("streaming"); set => streaming = value; }
		public static string version { get; set; } = "1.0.0";
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static int targetFrameRate { get; set; } = -1;
		public static bool isQuitting { get; internal set; }


		/// <summary>
		/// This only writes the address to standard output, while Unity opens it in the browser or
		/// other registered handler.
		/// </summary>
		public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL " + url);

		// Sends OnApplicationQuit to every live behaviour, then destroys every object; the player loop ends.
		public static void Quit()
		{
			if (isQuitting) return;
			isQuitting = true;
			Engine.Quit();
		}
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }

		internal static void Advance()
		{
			float now = realtimeSinceStartup;
			unscaledDeltaTime = Math.Max(0, now - unscaledTime);
			unscaledTime = now;
			// There is no time scale or maximum step here, so deltaTime always equals
			// unscaledDeltaTime, while Unity scales it by Time.timeScale and caps it.
			deltaTime = unscaledDeltaTime;
			time += deltaTime;
			frameCount++;
		}
		internal static void Reset() { time = 0; unscaledTime = realtimeSinceStartup; deltaTime = unscaledDeltaTime = 0; frameCount = 0; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		static string id;
		// Stable per machine: derived from the machine and user names.
		public static string deviceUniqueIdentifier => id ??= Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
		public static string deviceName => Environment.MachineName;
	}
}
