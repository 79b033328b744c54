// Stand-in for the Unity engine (not the real engine): PlayerPrefs, kept in a JSON file under Application.persistentDataPath
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Unity also has DeleteAll, which this stub lacks.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		// Read again whenever the data folder changes; each value as {"int"|"float"|"string": value}.
		static Dictionary<string, object> Values()
		{
			if (values != null && loadedFrom == FilePath) return values;
			loadedFrom = FilePath;
			values = new Dictionary<string, object>();
			if (!File.Exists(loadedFrom)) return values;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(loadedFrom)))
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
						foreach (JsonProperty v in p.Value.EnumerateObject())
							values[p.Name] = v.Name == "int" ? v.Value.GetInt32() : v.Name == "float" ? v.Value.GetSingle() : (object)v.Value.GetString();
			}
			catch (JsonException e) { Debug.LogError("PlayerPrefs: unreadable " + loadedFrom + ": " + e.Message); }
			return values;
		}

		static T Get<T>(string key, T defaultValue) => Values().TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		static void Set(string key, object value) { Values()[key] = value; Save(); }

		public static int GetInt(string key) => Get(key, 0);
		public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
		public static float GetFloat(string key) => Get(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
		public static string GetString(string key) => Get(key, "");
		public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static bool HasKey(string key) => Values().ContainsKey(key);
		public static void DeleteKey(string key) { if (Values().Remove(key)) Save(); }

		// Written at once on every change, so a killed process keeps what it set.
		public static void Save()
		{
			Dictionary<string, Dictionary<string, object>> file = new Dictionary<string, Dictionary<string, object>>();
			foreach (KeyValuePair<string, object> p in Values())
				file[p.Key] = new Dictionary<string, object> { { p.Value is int ? "int" : p.Value is float ? "float" : "string", p.Value } };
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(file));
		}

		internal static void Reset() { values = null; loadedFrom = null; }
	}
}
