// Stand-in for the Unity engine (not the real engine): serialized fields, and copying them when a view is cloned
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

#pragma warning disable SYSLIB0050 // FieldAttributes.NotSerialized is how [NonSerialized] shows

namespace UnityEngine
{
	internal static partial class Serializer
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		// Fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type; base classes first.
		internal static FieldInfo[] Fields(Type type)
		{
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
				List<Type> chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
				List<FieldInfo> list = new List<FieldInfo>();
				foreach (Type t in chain)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && IsSerializable(f.FieldType))
							list.Add(f);
				return fieldCache[type] = list.ToArray();
			}
		}

		// By name; "sizeDelta" also finds an engine-style "m_SizeDelta".
		internal static FieldInfo Field(Type type, string name) =>
			Array.Find(Fields(type), f => f.Name == name) ?? Array.Find(Fields(type), f => name.Length > 0 && f.Name == "m_" + char.ToUpperInvariant(name[0]) + name.Substring(1));

		internal static bool IsSerializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
			return IsElement(t);
		}
		static bool IsElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray || IsList(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}
		internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		internal static bool IsPlainClass(Type t) => IsElement(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t);

		internal static object New(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}

		// Copies every serialized field; engine objects inside the cloned tree are swapped for their clones.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			Func<Object, Object> remap = o => (object)o != null && map.TryGetValue(o, out Object c) ? c : o;
			foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), f.FieldType, remap, 0));
		}

		static object Copy(object v, Type t, Func<Object, Object> remap, int depth)
		{
			if (v is Object o) return remap(o);
			if (t.IsArray)
			{
				if (v == null) return Array.CreateInstance(t.GetElementType(), 0);
				Array a = (Array)v, r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), t.GetElementType(), remap, depth), i);
				return r;
			}
			if (IsList(t))
			{
				IList r = (IList)New(t);
				if (v != null) foreach (object e in (IList)v) r.Add(Copy(e, t.GetGenericArguments()[0], remap, depth));
				return r;
			}
			if (!IsPlainClass(t) || depth > 7) return v;
			object n = New(v?.GetType() ?? t);
			if (v is UnityEventBase ev) ((UnityEventBase)n).CopyPersistent(ev, remap);
			else if (v != null) foreach (FieldInfo f in Fields(n.GetType())) f.SetValue(n, Copy(f.GetValue(v), f.FieldType, remap, depth + 1));
			return n;
		}

		// As Unity's serializer leaves them: no null string, array, list or nested serializable object.
		internal static void FillNulls(object obj, int depth)
		{
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(obj);
				if (v == null && !typeof(Object).IsAssignableFrom(t))
					f.SetValue(obj, v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t));
				if (IsPlainClass(t) && !t.IsValueType && depth < 7) FillNulls(v, depth + 1);
			}
		}

		// Instantiate of an asset that is not a GameObject: a new object with the same fields.
		internal static Object CloneAsset(Object original)
		{
			Object clone = (Object)Activator.CreateInstance(original.GetType(), true);
			// Every instance field, serialized or not, is copied here as a plain reference, unlike
			// Unity's Instantiate of an asset, which copies only its serialized data.
			for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(clone, f.GetValue(original));
			clone.name = original.name + "(Clone)";
			return clone;
		}
	}
}
