// Stand-in for the Unity engine (not the real engine): Debug log to standard error, filtered by log type
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public interface ILogger
	{
		LogType filterLogType { get; set; }
		bool logEnabled { get; set; }
		bool IsLogTypeAllowed(LogType logType);
		void Log(LogType logType, object message);
	}

	public class Logger : ILogger
	{
		public LogType filterLogType { get; set; } = LogType.Log;
		public bool logEnabled { get; set; } = true;
		public bool IsLogTypeAllowed(LogType logType)
		{
			if (!logEnabled) return false;
			// With filterLogType set to Exception this stub lets every log type through; Unity
			// then lets only exceptions through.
			if (logType == LogType.Exception || filterLogType == LogType.Exception) return true;
			return logType <= filterLogType;
		}
		public void Log(LogType logType, object message)
		{
			if (!IsLogTypeAllowed(logType)) return;
			string prefix = logType == LogType.Log ? "[Log] " : logType == LogType.Warning ? "[Warning] " : logType == LogType.Exception ? "[Exception] " : "[Error] ";
			string text = prefix + (message == null ? "Null" : message.ToString());
			lock (this) Console.Error.WriteLine(text);
		}
	}

	public static class Debug
	{
		static readonly Logger log = new Logger();
		public static ILogger logger => log;
		public static ILogger unityLogger => log;
		public static void Log(object message) => log.Log(LogType.Log, message);
		/// <summary>
		/// The context argument here and in the other overloads is ignored; Unity uses it to link
		/// the console entry to that object.
		/// </summary>
		public static void Log(object message, Object context) => log.Log(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => log.Log(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => log.Log(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => log.Log(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => log.Log(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => log.Log(LogType.Error, message);
		public static void LogError(object message, Object context) => log.Log(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => log.Log(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => log.Log(LogType.Exception, exception);
		public static void LogException(Exception exception, Object context) => log.Log(LogType.Exception, exception);
	}
}
