// Stand-in for the Unity engine (not the real engine): Resources, loading views, text assets and blank placeholder art from a folder
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset => loaded;
	}

	public static class Resources
	{
		static string root;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExt = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		// The folder Resources loads from (the start points it at the part's Resources folder).
		public static string Root { get => root ?? Path.Combine(Directory.GetCurrentDirectory(), "Resources"); set => root = value; }

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		// A view (<path>.json) for GameObject/Component/Object; a text file for TextAsset; any file for placeholder art.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			if (string.IsNullOrEmpty(path)) return null;
			string file = Locate(path, type);
			if (file == null) return null;
			string key = Path.GetFullPath(file) + "|" + Kind(file, type).Name;
			lock (cache)
			{
				if (!cache.TryGetValue(key, out Object asset) || asset == null)
				{
					asset = Create(file, Kind(file, type), path);
					if (asset == null) return null;
					cache[key] = asset;
				}
				return Adapt(asset, type);
			}
		}

		// A view asked for as a component gives that component of its root; otherwise the asset if it is of the type.
		internal static Object Adapt(Object asset, Type type)
		{
			if (asset is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		static string Locate(string path, Type type)
		{
			string full = Path.Combine(Root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			List<string> found = new List<string>();
			// A path that already carries the file's extension also matches here. Unity wants the
			// extension left off and finds nothing for such a path.
			if (File.Exists(full)) found.Add(full);
			foreach (string f in Directory.GetFiles(dir, stem + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")) found.Add(f);
			bool wantsView = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			bool wantsText = type == typeof(TextAsset);
			string pick = null;
			foreach (string f in found)
			{
				string ext = Path.GetExtension(f).ToLowerInvariant();
				if (wantsView && ext == ".json") return f;
				if (wantsText && Array.IndexOf(textExt, ext) >= 0) return f;
				if (!wantsView && !wantsText && pick == null) pick = f;
				if (type == typeof(Object) && ext == ".json") return f;
			}
			return pick;
		}

		internal static Type Kind(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (type == typeof(Object))
				return ext == ".json" ? typeof(GameObject) : Array.IndexOf(textExt, ext) >= 0 ? typeof(TextAsset)
					: ext == ".wav" || ext == ".mp3" || ext == ".ogg" ? typeof(AudioClip) : typeof(Texture2D);
			return type == typeof(Texture) ? typeof(Texture2D) : typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type;
		}

		static Object Create(string file, Type kind, string path) => Create(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file), kind, path);

		// From a file's contents (also AssetBundle's entries); a ScriptableObject is read from JSON as JsonUtility does.
		internal static Object Create(byte[] data, string name, Type kind, string path)
		{
			Object asset;
			if (kind == typeof(GameObject) || typeof(ScriptableObject).IsAssignableFrom(kind))
			{
				string json = new StreamReader(new MemoryStream(data), System.Text.Encoding.UTF8, true).ReadToEnd();
				try
				{
					if (kind == typeof(GameObject)) asset = Serializer.ReadView(json, path);
					else { asset = ScriptableObject.CreateInstance(kind); JsonUtility.FromJsonOverwrite(json, asset); }
				}
				catch (Exception e) when (e is System.Text.Json.JsonException || e is FormatException || e is InvalidOperationException || e is ArgumentException)
				{
					Debug.LogError("Resources: bad " + (kind == typeof(GameObject) ? "view " : "asset ") + path + ": " + e.Message);
					return null;
				}
			}
			else if (kind == typeof(TextAsset)) asset = new TextAsset(data);
			else if (kind == typeof(Texture2D)) { Texture2D t = new Texture2D(0, 0); t.LoadImage(data); if (data.Length == 0) t.w = t.h = 0; asset = t; }
			else if (kind == typeof(Sprite)) asset = Sprite.Create((Texture2D)Create(data, name, typeof(Texture2D), path), new Rect(0, 0, 0, 0), new Vector2(0.5f, 0.5f));
			else if (kind == typeof(AudioClip)) asset = new AudioClip();
			else return null;
			asset.name = name;
			if (asset is Sprite s) s.texture.name = name;
			return asset;
		}

		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		// Done on the next frame.
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			Engine.NextFrame(() => { r.loaded = Load(path, type); r.Complete(); });
			return r;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			// Any object is only dropped from the cache here, a view's GameObject included. Unity
			// refuses GameObjects, components and asset bundles in this call with an error.
			lock (cache)
				foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(cache))
					if (ReferenceEquals(p.Value, assetToUnload)) cache.Remove(p.Key);
		}

		// Cached assets are let go; those still referenced live on, a later Load reads the file again.
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			lock (cache) cache.Clear();
			Engine.NextFrame(op.Complete);
			return op;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = Engine.AllObjects().FindAll(o => type.IsInstanceOfType(o) && !o.destroyed);
			Array a = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
			return (Object[])a;
		}
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => (T[])FindObjectsOfTypeAll(typeof(T));

		internal static void Reset() { lock (cache) cache.Clear(); }
	}
}
