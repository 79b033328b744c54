// Stand-in for the Unity engine (not the real engine): assets (text, textures, sprites, audio clips, shaders, scriptable objects)
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text => Encoding.UTF8.GetString(data);
		public byte[] bytes => (byte[])data.Clone();
		public override string ToString() => text;
	}

	public class Texture : Object
	{
		internal int w, h;
		public int width { get => w; set => w = value; }
		public int height { get => h; set => h = value; }
	}

	public sealed class Texture2D : Texture
	{
		Color32[] pixels;
		public TextureFormat format { get; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			w = width; h = height; format = textureFormat;
			pixels = new Color32[Math.Max(0, width * height)];
		}
		/// <summary>
		/// All three overloads do nothing, since there is no GPU copy to upload to, while Unity's
		/// Apply uploads the changed pixels.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		// There is no rendered screen: the read area becomes black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < w && destY + y < h) pixels[(destY + y) * w + destX + x] = new Color32(0, 0, 0, 255);
		}
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);

		// A real PNG of the texture's pixels (8-bit RGBA).
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = h - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < w; x++) { Color32 c = pixels[y * w + x]; z.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); }
				}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			Big(ihdr, 0, w); Big(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads the size of a PNG; other data gives Unity's 8x8 stand-in picture.
		public bool LoadImage(byte[] data)
		{
			// Pixels are never decoded, so they all come out as transparent black, and JPG data
			// counts as not an image here, though Unity's LoadImage decodes it.
			bool isPng = data != null && data.Length >= 24 && data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71;
			w = isPng ? (data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19]) : 8;
			h = isPng ? (data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23]) : 8;
			pixels = new Color32[w * h];
			return isPng;
		}

		static void Big(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			Big(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte[] part in new[] { Encoding.ASCII.GetBytes(type), data })
				foreach (byte b in part)
				{
					crc ^= b;
					for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			byte[] tail = new byte[4];
			Big(tail, 0, (int)~crc);
			s.Write(tail, 0, 4);
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
	}

	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class Shader : Object
	{
		static readonly System.Collections.Generic.Dictionary<string, Shader> found = new System.Collections.Generic.Dictionary<string, Shader>();
		// Any name gives a shader of that name, as if every shader were built in.
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			lock (found) return found.TryGetValue(name, out Shader s) && s != null ? s : found[name] = new Shader { name = name };
		}
	}

	public sealed class ShaderVariantCollection : Object
	{
		/// <summary>
		/// This does nothing, while Unity compiles every variant in the collection.
		/// </summary>
		public void WarmUp() { }
	}

	public class Material : Object { }
	public class Renderer : Component { }
	public class MeshRenderer : Renderer { }
	public class MeshFilter : Component { }
	public class Rigidbody : Component { }
	public class Animator : Behaviour { }
	public class Animation : Behaviour { }
	public struct AnimatorStateInfo { }
}
