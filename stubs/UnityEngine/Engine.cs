// Stand-in for the Unity engine (not the real engine): the object registry, messages by name, activation and destruction
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		static readonly Dictionary<int, Object> all = new Dictionary<int, Object>();
		static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> starts = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static readonly List<Action> nextFrame = new List<Action>();
		internal static event Action Resetting;

		// Work done at the start of the next frame (asynchronous loads and operations).
		internal static void NextFrame(Action a) { lock (nextFrame) nextFrame.Add(a); }
		internal static void RunNextFrame()
		{
			Action[] batch;
			lock (nextFrame) { batch = nextFrame.ToArray(); nextFrame.Clear(); }
			foreach (Action a in batch)
				try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		internal static void Register(Object o) { lock (all) all[o.id] = o; }
		static void Unregister(Object o) { lock (all) all.Remove(o.id); }
		internal static List<Object> AllObjects() { lock (all) return new List<Object>(all.Values); }

		internal static void AddRoot(Transform t) { if (!roots.Contains(t)) roots.Add(t); }
		internal static void RemoveRoot(Transform t) => roots.Remove(t);
		internal static int RootIndex(Transform t) => roots.IndexOf(t);
		internal static Transform[] Roots() => roots.ToArray();

		// The object and its descendants, depth first in sibling order; inactive branches left out unless asked.
		internal static List<GameObject> Subtree(GameObject g, bool includeInactive)
		{
			List<GameObject> list = new List<GameObject>();
			if (includeInactive || g.activeInHierarchy) AddTree(g.transform, includeInactive, list);
			return list;
		}
		static void AddTree(Transform t, bool includeInactive, List<GameObject> list)
		{
			list.Add(t.go);
			foreach (Transform c in t.children.ToArray())
				if (includeInactive || c.go.activeSelfValue) AddTree(c, includeInactive, list);
		}

		internal static List<Object> FindInScene(Type type, bool includeInactive)
		{
			List<Object> found = new List<Object>();
			foreach (Transform r in Roots())
				foreach (GameObject g in Subtree(r.go, includeInactive))
				{
					if (type.IsInstanceOfType(g)) found.Add(g);
					else foreach (Component c in g.components) if (type.IsInstanceOfType(c)) found.Add(c);
				}
			return found;
		}

		// After an activation change: coroutines of inactive objects stop; each component catches up.
		internal static void Refresh(GameObject g)
		{
			foreach (GameObject o in Subtree(g, true))
			{
				if (!o.activeInHierarchy) StopCoroutines(o);
				foreach (Component c in o.components.ToArray()) c.Sync();
			}
		}
		static void StopCoroutines(GameObject g)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.owner != null && c.owner.go == g) c.Stop();
		}

		internal static Component AddComponent(GameObject g, Type type)
		{
			if (type == null || type.IsAbstract || !typeof(Component).IsAssignableFrom(type) || type == typeof(Transform))
			{
				Debug.LogError("AddComponent with a type that is not a component: " + type);
				return null;
			}
			if (type == typeof(RectTransform)) return g.transform as RectTransform ?? ToRect(g);
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && g.GetComponent(t) == null) AddComponent(g, t);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = g;
			g.components.Add(c);
			Serializer.FillNulls(c, 0);
			c.Sync();
			return c;
		}

		// A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
		static RectTransform ToRect(GameObject g)
		{
			Transform old = g.transform;
			RectTransform rt = new RectTransform();
			rt.go = g;
			rt.CopyFrom(old);
			rt.parentT = old.parentT;
			foreach (Transform c in old.children) { c.parentT = rt; rt.children.Add(c); }
			if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
			else { int i = roots.IndexOf(old); if (i >= 0) roots[i] = rt; }
			g.components[0] = rt;
			old.destroyed = true;
			Unregister(old);
			return rt;
		}

		static MethodInfo Method(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			lock (methods)
			{
				if (methods.TryGetValue(key, out m)) return m;
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
				methods[key] = m;
			}
			return m;
		}

		internal static bool Has(MonoBehaviour b, string name) => Method(b.GetType(), name) != null;

		// Calls a message by name, private ones too; an IEnumerator result runs as a coroutine.
		internal static object Invoke(MonoBehaviour b, string name, object arg, bool hasArg, out bool found)
		{
			MethodInfo m = Method(b.GetType(), name);
			found = m != null;
			if (m == null) return null;
			object result = null;
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new[] { hasArg || arg != null ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
				result = m.Invoke(b, args);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, b); }
			catch (Exception e) { Debug.LogException(e, b); }
			// Any message that returns an IEnumerator runs as a coroutine here, Update and Awake
			// included; Unity reports a script error for those and accepts coroutine messages only
			// for Start and some event messages.
			if (result is IEnumerator routine && b.go != null && b.go.activeInHierarchy) b.StartCoroutine(routine);
			return result;
		}
		internal static void Call(MonoBehaviour b, string name) => Invoke(b, name, null, false, out bool found);

		internal static bool Send(GameObject g, string name, object value)
		{
			bool any = false;
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed) { Invoke(b, name, value, value != null, out bool found); any |= found; }
			return any;
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool asAsset)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return Serializer.CloneAsset(original);
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneNode(src, map, pairs, asAsset);
			root.name = src.name + "(Clone)";
			root.building = true;
			foreach (KeyValuePair<Component, Component> p in pairs) Serializer.CopyFields(p.Key, p.Value, map);
			if (parent != null) root.transform.SetParent(parent, worldPositionStays);
			else if (!asAsset) roots.Add(root.transform);
			root.building = false;
			if (!root.asset) Refresh(root);
			return map[original];
		}
		static GameObject CloneNode(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs, bool asAsset)
		{
			GameObject g = new GameObject(src.name, asAsset) { activeSelfValue = src.activeSelfValue, tag = src.tag };
			map[src] = g;
			if (src.transform is RectTransform) { Unregister(g.transform); g.components[0] = new RectTransform { go = g }; }
			g.transform.CopyFrom(src.transform);
			map[src.transform] = g.transform;
			foreach (Component sc in src.components)
			{
				if (sc is Transform || sc.destroyed) continue;
				Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
				c.go = g;
				g.components.Add(c);
				map[sc] = c;
				pairs.Add(new KeyValuePair<Component, Component>(sc, c));
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cg = CloneNode(child.go, map, pairs, asAsset);
				cg.transform.parentT = g.transform;
				g.transform.children.Add(cg.transform);
			}
			return g;
		}

		internal static void QueueDestroy(Object o, float t) => destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.realtimeSinceStartup + t));

		internal static void ProcessDestroyQueue()
		{
			float now = Time.realtimeSinceStartup;
			List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(p => p.Value <= now);
			destroyQueue.RemoveAll(p => p.Value <= now);
			foreach (KeyValuePair<Object, float> p in due) DestroyNow(p.Key);
		}

		// OnDisable then OnDestroy (for behaviours that woke), then the object equals null.
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject g)
			{
				if (g.dying) return;
				List<GameObject> list = Subtree(g, true);
				foreach (GameObject x in list) x.dying = true;
				foreach (GameObject x in list) { StopCoroutines(x); foreach (Component c in x.components.ToArray()) c.Sync(); }
				foreach (GameObject x in list)
					foreach (Component c in x.components.ToArray())
						if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
				Transform t = g.transform;
				if (t.parentT != null) t.parentT.children.Remove(t); else roots.Remove(t);
				foreach (GameObject x in list)
				{
					foreach (Component c in x.components) { c.destroyed = true; Unregister(c); if (c is MonoBehaviour b) live.Remove(b); }
					x.destroyed = true;
					Unregister(x);
				}
			}
			else if (o is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c)
			{
				if (c is MonoBehaviour b)
				{
					if (b.dying) return;
					b.dying = true;
					b.Sync();
					foreach (Coroutine co in coroutines.ToArray()) if (co.owner == b) co.Stop();
					if (b.awoken) Call(b, "OnDestroy");
					live.Remove(b);
				}
				c.go.components.Remove(c);
				c.destroyed = true;
				Unregister(c);
			}
			else
			{
				o.destroyed = true;
				Unregister(o);
			}
		}

		internal static void RunStarts()
		{
			while (starts.Count > 0)
			{
				MonoBehaviour[] batch = starts.ToArray();
				starts.Clear();
				foreach (MonoBehaviour b in batch)
				{
					b.startQueued = false;
					if (b.destroyed || !b.live || b.started) continue;
					b.started = true;
					Call(b, "Start");
				}
			}
		}

		internal static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in live.ToArray())
				if (b.live && b.started && !b.destroyed && Has(b, message)) Call(b, message);
		}

		internal static void TickCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && (c.owner == null || !c.owner.destroyed)) c.Tick(endOfFrame);
			coroutines.RemoveAll(c => c.done);
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour b in live.ToArray())
				if (!b.destroyed && Has(b, "OnApplicationQuit")) Call(b, "OnApplicationQuit");
			foreach (Transform r in Roots()) DestroyNow(r.go);
		}

		internal static void Reset()
		{
			foreach (Transform r in Roots()) DestroyNow(r.go);
			foreach (Object o in AllObjects()) DestroyNow(o);
			lock (nextFrame) nextFrame.Clear();
			Resources.Reset();
			PlayerPrefs.Reset();
			roots.Clear(); live.Clear(); starts.Clear(); coroutines.Clear(); destroyQueue.Clear();
			lock (all) all.Clear();
			Resetting?.Invoke();
		}
	}
}
