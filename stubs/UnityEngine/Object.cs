// Stand-in for the Unity engine (not the real engine): Object, the base of every engine object (equals null once destroyed)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal readonly int id = System.Threading.Interlocked.Increment(ref nextId);
		internal bool destroyed;
		string objectName;

		public Object() { Engine.Register(this); }

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => objectName ?? "";
		internal virtual void SetName(string value) => objectName = value;
		public int GetInstanceID() => id;

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.destroyed, yNull = (object)y == null || y.destroyed;
			if ((object)x == null || (object)y == null) return xNull && yNull;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => id;
		public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if ((object)obj != null && !obj.destroyed) Engine.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if ((object)obj != null) Engine.DestroyNow(obj); }
		// Nothing to do: no scene is ever unloaded here.
		public static void DontDestroyOnLoad(Object target) { }

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static Object Instantiate(Object original) => Engine.Instantiate(original, null, false, false);
		public static Object Instantiate(Object original, Transform parent) => Engine.Instantiate(original, parent, false, false);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Engine.Instantiate(original, parent, instantiateInWorldSpace, false);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Engine.Instantiate(original, null, false, false);
			Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}

		// Active scene objects only (no assets, no inactive objects), in hierarchy order.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = Engine.FindInScene(type, false);
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}
		public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
