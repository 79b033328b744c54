using System;
using CoreFoundation.Variables;
using UnityEngine;

namespace CoreFoundation
{
	/// <summary>
	/// Add this attribute to a field to specify the target type and the editor category.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public sealed class UOAType : Attribute
	{
		/// <summary>
		/// Target type.
		/// </summary>
		public Type Type { get; private set; }

		/// <summary>
		/// Category name for type.
		/// </summary>
		public string Category { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type">Target type</param>
		public UOAType(Type type)
		{
			Type = type;
			Category = string.Empty;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type">Target type</param>
		/// <param name="category">Category name for type</param>
		public UOAType(Type type, string category)
		{
			Type = type;
			Category = category;
		}
	}

	/// <summary>
	/// Add this attribute to an <see cref="IUObjectAgentFinder"/> class to set its display name and category.
	/// </summary>
	/// <seealso cref="IUObjectAgentFinder"/>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class UOAFinderSettings : Attribute
	{
		/// <summary>
		/// Display name of the finder.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Category name of the finder.
		/// </summary>
		public string Category { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">Display name</param>
		public UOAFinderSettings(string name)
		{
			Name = name;
			Category = string.Empty;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">Display name</param>
		/// <param name="category">Category name</param>
		public UOAFinderSettings(string name, string category)
		{
			Name = name;
			Category = category;
		}
	}

	/// <summary>
	/// Add this attribute to an <see cref="IUObjectAgentFinder"/> class to declare its parameter types.
	/// </summary>
	/// <seealso cref="IUObjectAgentFinder"/>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class UOAFinderParamTypes : Attribute
	{
		/// <summary>
		/// Parameter count, -1 if not specified.
		/// </summary>
		public int ParamCount { get; private set; }

		/// <summary>
		/// Parameter types.
		/// </summary>
		public Type[] ParamTypes { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="paramTypes">Parameter types</param>
		public UOAFinderParamTypes(params Type[] paramTypes)
		{
			// -1 means no fixed count was given; only the listed types describe the parameters.
			ParamCount = -1;
			ParamTypes = paramTypes;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="paramCount">Parameter count</param>
		/// <param name="paramTypes">Parameter types</param>
		public UOAFinderParamTypes(int paramCount, params Type[] paramTypes)
		{
			// A count above the number of listed types is kept as given; nothing here checks the
			// two against each other.
			ParamCount = paramCount;
			ParamTypes = paramTypes;
		}
	}

	/// <summary>
	/// Base finder that caches the found object until refreshed.
	/// </summary>
	public abstract class UOAGenericFinder : IUObjectAgentFinder
	{
		/// <summary>
		/// A null result is never cached, so a search that finds nothing runs again on every Find
		/// call.
		/// </summary>
		private UnityEngine.Object resultCache = null;

		/// <summary>
		/// Search the object.
		/// </summary>
		/// <param name="parameters">Finder parameters</param>
		/// <returns>Found object.</returns>
		protected abstract UnityEngine.Object Get(NValue[] parameters);

		/// <summary>
		/// Clear the cached result.
		/// </summary>
		public void Refresh()
		{
			resultCache = null;
		}

		/// <summary>
		/// Return the cached result, or search it.
		/// </summary>
		/// <param name="parameters">Finder parameters</param>
		/// <returns>Found object.</returns>
		public virtual UnityEngine.Object Find(NValue[] parameters)
		{
			// Unity's overloaded null check treats a destroyed object as null, so a destroyed
			// result triggers a new search.
			if (resultCache != null)
			{
				return resultCache;
			}

			// The parameters only matter on the first search; later calls with different
			// parameters still get the cached object until Refresh.
			resultCache = Get(parameters);
			return resultCache;
		}
	}

	/// <summary>
	/// Find a child by path under a transform, or a game object by name when no transform is given.
	/// </summary>
	[UOAFinderSettings("Child Finder")]
	[UOAFinderParamTypes(2, typeof(Transform), typeof(string))]
	public class UOAChildFinder : UOAGenericFinder
	{
		/// <summary>
		/// Search the child object.
		/// </summary>
		/// <param name="parameters">Parent transform and child path</param>
		/// <returns>Found object.</returns>
		protected override UnityEngine.Object Get(NValue[] parameters)
		{
			// A null parameters array throws here rather than logging, since Length is read before
			// any null check.
			if (parameters.Length != 2)
			{
				Debug.LogError("UOAChildFinder request 2 parameter.");
				return null;
			}

			NValue parent = parameters[0];
			NValue path = parameters[1];
			// A non-Transform object in the first slot is treated the same as no parent and falls
			// back to a scene-wide search by name.
			Transform transform = parent.ObjectValue as Transform;
			if (transform == null)
			{
				// GameObject.Find searches only active objects, and the path string is used as a
				// name or slash-separated path from the root.
				return GameObject.Find(path.StringValue);
			}
			return transform.FindChild(path.StringValue);
		}
	}
}
