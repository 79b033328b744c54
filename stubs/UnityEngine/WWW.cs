// Stand-in for the Unity engine (not the real engine): WWW and WWWForm, for file:// and loopback http:// only, done off the main loop
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields)
					sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		volatile bool done;
		byte[] data = new byte[0];
		string failure;
		Texture2D tex;

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(url, postData, headers));
		}

		public string url { get; }
		public bool isDone => done;
		/// <summary>
		/// Progress here jumps straight from 0 to 1, while Unity's WWW reports fractional download
		/// progress in between.
		/// </summary>
		public float progress => done ? 1 : 0;
		public override bool keepWaiting => !done;
		public string error => done ? failure : null;
		public byte[] bytes => done ? data : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public Texture2D texture
		{
			get
			{
				if (!done || failure != null) return null;
				if (tex == null) { tex = new Texture2D(2, 2); tex.LoadImage(data); tex.name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath); }
				return tex;
			}
		}
		AssetBundle bundle;
		bool bundleRead;
		uint bundleCrc;
		string cacheFile;
		// The data read as a bundle, once; null while loading, after an error or for data that is no bundle.
		public AssetBundle assetBundle
		{
			get
			{
				if (!done || failure != null) return null;
				if (!bundleRead)
				{
					bundleRead = true;
					bundle = AssetBundle.LoadFromMemory(data, bundleCrc);
					if (bundle != null && cacheFile != null) { Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)); File.WriteAllBytes(cacheFile, data); }
				}
				return bundle;
			}
		}
		// Kept by url and version under temporaryCachePath: a cached version is read from there, a new one is stored once it reads as a bundle.
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc)
		{
			string file = Path.Combine(Application.temporaryCachePath, "Bundles", Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "_" + hash);
			bool cached = File.Exists(file);
			return new WWW(cached ? new Uri(file).AbsoluteUri : url) { bundleCrc = crc, cacheFile = cached ? null : file };
		}
		public void Dispose() { }

		void Fetch(string address, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(address, UriKind.Absolute, out uri)) failure = "URL malformed: " + address;
				else if (uri.IsFile) data = File.ReadAllBytes(uri.LocalPath);
				else if ((uri.Scheme == "http" || uri.Scheme == "https") && IsLoopback(uri)) Http(uri, postData, headers);
				else failure = "Cannot resolve destination host";
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { failure = "Cannot connect to destination host"; }
			catch (HttpRequestException) { failure = "Cannot connect to destination host"; }
			catch (Exception e) { failure = e.Message; }
			done = true;
		}

		static bool IsLoopback(Uri uri) => uri.IsLoopback || (IPAddress.TryParse(uri.Host, out IPAddress ip) && IPAddress.IsLoopback(ip));

		void Http(Uri uri, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				string type = headers != null && headers.TryGetValue("Content-Type", out string t) ? t : "application/x-www-form-urlencoded";
				req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
			}
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers) if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
			using (HttpResponseMessage res = http.Send(req))
			{
				data = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				if (!res.IsSuccessStatusCode) failure = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
		}
	}

	public struct NetworkPlayer
	{
		// The first IPv4 address of an interface that is up, else the loopback address.
		public string ipAddress
		{
			get
			{
				foreach (System.Net.NetworkInformation.NetworkInterface n in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
					if (n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
						foreach (System.Net.NetworkInformation.UnicastIPAddressInformation a in n.GetIPProperties().UnicastAddresses)
							if (a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) return a.Address.ToString();
				return "127.0.0.1";
			}
		}
	}

	public static class Network
	{
		public static NetworkPlayer player => new NetworkPlayer();
	}
}
