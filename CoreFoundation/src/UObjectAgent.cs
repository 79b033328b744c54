using CoreFoundation.Helpers;
using UnityEngine;
using System;
using System.Collections.Generic;
using CoreFoundation.Variables;

namespace CoreFoundation
{
	/// <summary>
	/// Help the object to be able to find the corresponding Unity Object object.
	/// </summary>
	/// <seealso cref="IUObjectAgentFinder"/>
	[Serializable]
	public class UObjectAgent
	{
		/// <summary>
		/// Unity Object.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the <see cref="Finder"/> property is assigned, the return value is determined
		/// by the <see cref="IUObjectAgentFinder.Find"/> method.
		/// Otherwise, the value is controlled manually by the user.
		/// </para>
		/// <para>
		/// If you use the Editor, you can assign the type of Finder, to
		/// control the value of this property change at runtime.
		/// </para>
		/// </remarks>
		public UnityEngine.Object Object
		{
			get
			{
				// Every read goes through the finder when one resolves; the manually set uObject
				// is only returned when no finder type can be resolved.
				var finder = GetFinder();
				if (finder == null)
				{
					return uObject;
				}
				return finder.Find(parameters);
			}
			set
			{
				uObject = value;
			}
		}

		/// <summary>
		/// Finder instance.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When the property set, type information required for data is serialized.
		/// </para>
		/// <para>
		/// When the property set, the type name of the <see cref="Finder"/> hold object is serialized.
		/// </para>
		/// </remarks>
		public IUObjectAgentFinder Finder
		{
			get
			{
				return GetFinder();
			}
			set
			{
				if (value != null)
				{
					// Only the full type name is stored, so the finder instance itself is rebuilt
					// by reflection after deserialisation and loses any state.
					finderName = value.GetType().FullName;
				}
				else
				{
					finderName = string.Empty;
				}
				finderCache = value;
				lastFinderName = finderName;
			}
		}

		/// <summary>
		/// Optional parameters is used to help find the "Unity Object".
		/// </summary>
		public NValue[] Parameters
		{
			get
			{
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}

		/// <summary>
		/// Does it have find filter.
		/// </summary>
		public bool HasFinder
		{
			get
			{
				return !string.IsNullOrEmpty(finderName);
			}
		}

		[SerializeField] private UnityEngine.Object uObject = null;
		[HideInInspector]
		[SerializeField] private string finderName = string.Empty;
		[SerializeField] private NValue[] parameters = new NValue[0];

		private IUObjectAgentFinder finderCache = null;
		string lastFinderName = null;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public UObjectAgent()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="uObject">Object</param>
		public UObjectAgent(UnityEngine.Object uObject)
		{
			this.uObject = uObject;
			finderCache = null;
			finderName = string.Empty;
			// Parameters is null here rather than empty, so a finder added later receives null
			// unless Parameters is set.
			parameters = null;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="finder">Object finder</param>
		/// <param name="parameters">Parameters for object finder</param>
		public UObjectAgent(IUObjectAgentFinder finder, params NValue[] parameters)
		{
			uObject = null;
			finderCache = finder;
			this.parameters = parameters;
			if (finder != null)
			{
				// With a null finder, finderName keeps its field initialiser value of an empty
				// string.
				finderName = finder.GetType().FullName;
			}
			lastFinderName = finderName;
		}

		/// <summary>
		/// Object finder is called to perform object search.
		/// </summary>
		public void Refresh()
		{
			// Clearing the cache first forces GetFinder to build a fresh instance, which is then
			// told to drop its own cached result.
			finderCache = null;
			finderCache = GetFinder();
			if (finderCache != null)
			{
				finderCache.Refresh();
			}
		}

		private UnityEngine.Object Find()
		{
			var finder = GetFinder();
			if (finder == null)
			{
				return uObject;
			}
			return finder.Find(parameters);
		}

		static Dictionary<string, Type> finderTypeDict = null;
		private IUObjectAgentFinder GetFinder()
        {
			// In the editor the serialised finderName can change under a live cache, so a name
			// mismatch discards the cached instance.
			if (finderCache != null && Application.isEditor)
            {
				if (lastFinderName != finderName)
				{
					finderCache = null;
				}
            }


			if (finderCache == null)
			{
				if (string.IsNullOrEmpty(finderName))
				{
					return null;
				}

				Type type = null;
				// A name with no matching subtype, such as a renamed or removed finder class,
				// yields null and the agent falls back to uObject.
				if (!finderTypeDict.TryGetValue(finderName, out type) || type == null)
				{
					return null;
				}

				// Create returning something that does not implement the interface leaves the
				// cache null, so the lookup repeats on every call.
				finderCache = ReflectHelper.Create(type) as IUObjectAgentFinder;
				lastFinderName = finderName;
			}
			return finderCache;
		}

		static UObjectAgent()
        {
			// Built once per domain; Add throws on two subtypes sharing a full name.
			finderTypeDict = new Dictionary<string, Type>();
			var uoaTypes = ReflectHelper.GetAllSubTypes(typeof(IUObjectAgentFinder));
			foreach (var uoaType in uoaTypes)
            {
				finderTypeDict.Add(uoaType.FullName, uoaType);
            }
        }
	}
}
