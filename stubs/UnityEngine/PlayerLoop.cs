// Stand-in for the Unity engine (not the real engine): the player loop, run frame by frame with typed commands between frames
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		// Starts, FixedUpdate, Update, coroutines, LateUpdate, end-of-frame coroutines, then the destroy queue.
		public static void Frame()
		{
			if (Application.isQuitting) return;
			Time.Advance();
			Engine.RunNextFrame();
			Engine.RunStarts();
			Engine.Broadcast("FixedUpdate");
			Engine.Broadcast("Update");
			Engine.TickCoroutines(false);
			Engine.Broadcast("LateUpdate");
			Engine.TickCoroutines(true);
			Engine.ProcessDestroyQueue();
		}

		public static void Run(TextReader input, TextWriter screen)
		{
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				try { string line; while ((line = input.ReadLine()) != null) lines.Add(line); }
				catch (Exception) { }
				lines.Add(null);
			}) { IsBackground = true, Name = "input" };
			reader.Start();
			float resumeAt = 0;
			while (!Application.isQuitting)
			{
				Frame();
				if (Application.isQuitting) break;
				if (Time.realtimeSinceStartup >= resumeAt && lines.TryTake(out string line))
				{
					string cmd = line?.Trim();
					if (cmd == null || cmd == "quit") Application.Quit();
					else if (cmd.StartsWith("wait ") && float.TryParse(cmd.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
						resumeAt = Time.realtimeSinceStartup + seconds;
					else if (cmd.Length > 0 && !TextScreen.Execute(cmd, screen))
						screen.WriteLine("unknown command: " + cmd);
					screen.Flush();
				}
				Thread.Sleep(10);
			}
			screen.Flush();
		}

		// Destroys every object and clears the engine's static state, for several runs in one process.
		public static void Reset()
		{
			Engine.Reset();
			Application.isQuitting = false;
			Time.Reset();
			Debug.logger.filterLogType = LogType.Log;
		}
	}
}
