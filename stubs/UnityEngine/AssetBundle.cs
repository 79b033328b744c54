// Stand-in for the Unity engine (not the real engine): asset bundles and Hash128 (bundles are not read yet: loads give null)
using System;

namespace UnityEngine
{
	public struct Hash128
	{
		readonly string hex;
		Hash128(string hex) { this.hex = hex; }
		public bool isValid => !string.IsNullOrEmpty(hex) && hex.Trim('0').Length > 0;
		public static Hash128 Parse(string hashString)
		{
			string h = (hashString ?? "").ToLowerInvariant();
			return new Hash128(h.Length >= 32 ? h.Substring(0, 32) : h.PadRight(32, '0'));
		}
		public static bool operator ==(Hash128 a, Hash128 b) => (a.hex ?? "") == (b.hex ?? "");
		public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);
		public override bool Equals(object o) => o is Hash128 h && h == this;
		public override int GetHashCode() => (hex ?? "").GetHashCode();
		public override string ToString() => hex ?? new string('0', 32);
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset => loaded;
		public Object[] allAssets => loaded != null ? new[] { loaded } : new Object[0];
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle bundle;
		public AssetBundle assetBundle => bundle;
	}

	public sealed class AssetBundle : Object
	{
		public bool isStreamedSceneAssetBundle => false;
		public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0);
		public static AssetBundle LoadFromFile(string path, uint crc) => null;
		public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0);
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => null;
		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => Later(new AssetBundleCreateRequest());
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) => Later(new AssetBundleCreateRequest());
		public Object[] LoadAllAssets() => new Object[0];
		public T[] LoadAllAssets<T>() where T : Object => new T[0];
		public Object LoadAsset(string name, Type type) => null;
		public AssetBundleRequest LoadAssetAsync<T>(string name) => Later(new AssetBundleRequest());
		public void Unload(bool unloadAllLoadedObjects) => Engine.DestroyNow(this);
		static T Later<T>(T op) where T : AsyncOperation { Engine.NextFrame(op.Complete); return op; }
	}
}
