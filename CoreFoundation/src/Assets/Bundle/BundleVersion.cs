/*
 * Works out which content version is in use by comparing the version file shipped with the build
 * against a version.txt in external storage. Load is a coroutine: it fetches and parses the
 * built-in file, reads the external one, and keeps the external version and package only when the
 * external version's number is strictly greater. ToNumber packs up to three dotted parts into one
 * ulong so versions compare as integers. ParseVersionContent is the parser shared by Load and
 * GetVersion.
 */
using System;
using System.Collections;
using System.Text;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation.Assets.Bundle
{
	public class BundleVersion
	{
		public string Version
		{
			get { return this.version; }
		}
		
		public int Package
		{
			get { return this.package; }
		}

		public bool External
		{
			get { return this.external; }
		}
		
		public IEnumerator Load(string versionPath)
		{
			string builtInVerUrl = IOHelper.BuiltinUrl(versionPath);
			string builtInVerContent = null;
			
			{
				WWW www = new WWW(builtInVerUrl);
				yield return www;
				builtInVerContent = StringHelper.TrimBom(www.text, Encoding.UTF8);
				builtInVerContent = StringHelper.AdjustWrap(builtInVerContent);
				
				www.Dispose();
			}
			
			if (string.IsNullOrEmpty(builtInVerContent))
			{
				Debug.LogErrorFormat("Failed to load version file: {0}", builtInVerUrl);
				yield return CoroutineState.Failed;
			}
			
			int builtinPackage = 0;
			string builtinVersion = string.Empty;
			if (!ParseVersionContent(builtInVerContent, out builtinVersion, out builtinPackage))
			{
				Debug.LogErrorFormat("Failed to parse version file: {0}", builtInVerUrl);
				yield return CoroutineState.Failed;
			}
			
			int externalPackage = 0;
			string externalVersion = string.Empty;
			
			try
			{
				// Any exception while reading or parsing the external file makes it equal the
				// built-in one, so the built-in values are kept. If the external text parses badly
				// without throwing, its version stays empty, ToNumber returns 0 and the built-in
				// values win.
				string externalVerPath = IOHelper.ExternalPath("version.txt");
				string externalVerContent = IOHelper.ReadAllText(externalVerPath);
				externalVerContent = StringHelper.TrimBom(externalVerContent, Encoding.UTF8);
				externalVerContent = StringHelper.AdjustWrap(externalVerContent);
				
				ParseVersionContent(externalVerContent, out externalVersion, out externalPackage);
			}
			catch (Exception)
			{
				externalVersion = builtinVersion;
				externalPackage = builtinPackage;
			}
			
			ulong builtinNumber = ToNumber(builtinVersion);
			ulong externalNumber = ToNumber(externalVersion);
			// Equal versions keep the built-in version and package.
			external = (builtinNumber < externalNumber);
			
			version = external ? externalVersion : builtinVersion;
			package = external ? externalPackage : builtinPackage;
		}

		public static ulong ToNumber(string version)
		{
			if (null == version || version == string.Empty)
				return 0L;
			
			string[] splits = version.Split(new char[] { '.', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			int length = Mathf.Min(splits.Length, 3);
			ulong number = 0L;
			
			for (int i = 0; i < length; i++)
			{
				ushort versionNumber = 0;
				string splitSection = splits[i];
				// A part that is not a number from 0 to 65535 makes the whole result 0.
				if (splitSection != "0" && !ushort.TryParse(splitSection, out versionNumber))
				{
					Debug.LogWarning("The version number parsing failed: " + version);
					return 0L;
				}
				
				// Each part fills a 16-bit field, with the first part highest: "1.2.3" gives 1<<32
				// | 2<<16 | 3 = 4295098371. Fewer parts shift less, so "1.2" gives 65538.
				number |= (ulong)versionNumber << ((length - i - 1) * 16);
			}
			
			return number;
		}
		
		/// <summary>
		/// Gets the version number.
		/// </summary>
		/// <param name="content">Content.</param>
		public static string GetVersion(string content)
		{
			int package;
			string version = string.Empty;
			
			ParseVersionContent(content, out version, out package);
			return version;
		}
		
		private static bool ParseVersionContent(string content, out string result, out int packageIndex)
		{
			packageIndex = 0;
			result = string.Empty;
			
			string[] splits = content.Split(new string[] { ".", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			if (splits.Length < 3)
			{
				Debug.LogErrorFormat("Failed to parse version content: {0}", content);
				return false;
			}
			
			if (splits.Length > 3)
			{
				string packageContent = splits[3];
				if (!int.TryParse(packageContent, out packageIndex))
				{
					Debug.LogErrorFormat("Failed to parse package index: {0}", packageContent);
					return false;
				}
			}
				
			result = splits[0] + "." + splits[1] + "." + splits[2];
			return true;
		}

		private string version = string.Empty;
		/// <summary>
		/// Stays -1 until Load assigns it.
		/// </summary>
		private int package = -1;
		private bool external = false;
	}
}
