// Stand-in for the Unity engine (not the real engine): asset bundles as zip archives of assets in the formats Resources reads (crc = the entries' CRC-32 values XORed), and Hash128
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public struct Hash128
	{
		readonly string hex;
		Hash128(string hex) { this.hex = hex; }
		// 32 lower-case hex digits; a shorter string is padded with zeros.
		public static Hash128 Parse(string hashString)
		{
			string h = (hashString ?? "").ToLowerInvariant();
			return new Hash128(h.Length >= 32 ? h.Substring(0, 32) : h.PadRight(32, '0'));
		}
		public static bool operator ==(Hash128 a, Hash128 b) => a.ToString() == b.ToString();
		public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);
		public override bool Equals(object o) => o is Hash128 h && h == this;
		public override int GetHashCode() => ToString().GetHashCode();
		public override string ToString() => hex ?? new string('0', 32);
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset => loaded;
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle bundle;
		public AssetBundle assetBundle => bundle;
	}

	public sealed class AssetBundle : Object
	{
		readonly List<KeyValuePair<string, byte[]>> entries = new List<KeyValuePair<string, byte[]>>();
		// An asset is found by its full path or file name, with or without extension, in any case.
		readonly Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		// Loading again gives the same object while it lives.
		readonly Dictionary<string, WeakReference> loaded = new Dictionary<string, WeakReference>();

		AssetBundle() { }

		/// <summary>
		/// This is judged only by entry names and is true when every file ends in .unity, while
		/// Unity reads it from the bundle's own header.
		/// </summary>
		public bool isStreamedSceneAssetBundle => entries.Count > 0 && entries.TrueForAll(e => e.Key.EndsWith(".unity", StringComparison.OrdinalIgnoreCase));

		public static AssetBundle LoadFromFile(string path, uint crc)
		{
			if (File.Exists(path)) return Read(File.ReadAllBytes(path), crc, path);
			Debug.LogError("Unable to open archive file: " + path);
			return null;
		}
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => Read(binary, crc, "<memory>");
		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => Later(new AssetBundleCreateRequest(), r => r.bundle = LoadFromFile(path, crc));
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) => Later(new AssetBundleCreateRequest(), r => r.bundle = LoadFromMemory(binary, crc));

		public Object LoadAsset(string name, Type type)
		{
			if (name == null || !index.TryGetValue(name.Replace('\\', '/'), out int i)) return null;
			return Load(i, type ?? typeof(Object));
		}
		public AssetBundleRequest LoadAssetAsync<T>(string name) => Later(new AssetBundleRequest(), r => r.loaded = LoadAsset(name, typeof(T)));

		// Each asset as the type its file stands for (as Resources.Load(path) reads it), those of type T kept.
		public Object[] LoadAllAssets() => LoadAllAssets<Object>();
		public T[] LoadAllAssets<T>() where T : Object
		{
			List<T> list = new List<T>();
			for (int i = 0; i < entries.Count; i++)
				if (Load(i, typeof(Object)) is Object o && Resources.Adapt(o, typeof(T)) is T t) list.Add(t);
			return list.ToArray();
		}

		// With true, the assets loaded from it are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (WeakReference w in loaded.Values)
					if (w.Target is Object o) DestroyImmediate(o);
			loaded.Clear();
			entries.Clear();
			index.Clear();
			Engine.DestroyNow(this);
		}

		Object Load(int i, Type type)
		{
			string entry = entries[i].Key;
			Type kind = Resources.Kind(entry, type);
			string key = entry + "|" + kind.FullName;
			Object asset = loaded.TryGetValue(key, out WeakReference w) ? w.Target as Object : null;
			if (asset == null)
			{
				asset = Resources.Create(entries[i].Value, Path.GetFileNameWithoutExtension(entry), kind, entry);
				if (asset == null) return null;
				loaded[key] = new WeakReference(asset);
			}
			return Resources.Adapt(asset, type);
		}

		static AssetBundle Read(byte[] data, uint crc, string source)
		{
			List<KeyValuePair<string, byte[]>> list = new List<KeyValuePair<string, byte[]>>();
			uint sum = 0;
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data ?? new byte[0]), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						MemoryStream m = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(m);
						list.Add(new KeyValuePair<string, byte[]>(e.FullName.Replace('\\', '/'), m.ToArray()));
						sum ^= e.Crc32;
					}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("Failed to read data for the AssetBundle '" + source + "'.");
				return null;
			}
			if (crc != 0 && crc != sum)
			{
				Debug.LogError("CRC Mismatch. Provided " + crc + ", calculated " + sum + " from data. Will not load AssetBundle '" + source + "'");
				return null;
			}
			AssetBundle b = new AssetBundle();
			b.entries.AddRange(list);
			for (int i = 0; i < list.Count; i++)
			{
				string path = list[i].Key, file = Path.GetFileName(path);
				foreach (string k in new[] { path, Path.ChangeExtension(path, null), file, Path.GetFileNameWithoutExtension(file) })
					b.index.TryAdd(k, i);
			}
			return b;
		}

		/// <summary>
		/// All the work runs in one go on the next frame, and the operation completes then, while a
		/// Unity load runs in the background and may take several frames.
		/// </summary>
		static T Later<T>(T op, Action<T> work) where T : AsyncOperation
		{
			Engine.NextFrame(() => { work(op); op.Complete(); });
			return op;
		}
	}
}
