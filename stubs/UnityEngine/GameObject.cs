// Stand-in for the Unity engine (not the real engine): GameObject, a named node holding components
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool asset;        // part of a loaded view asset (prefab): never in the scene, never runs
		internal bool building;     // being cloned: no messages until it is complete
		internal bool dying;        // being destroyed
		string objectName;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			Engine.AddRoot(transform);
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			objectName = name;
			this.asset = asset;
			Transform t = new Transform();
			t.go = this;
			components.Add(t);
		}

		internal override string GetName() => objectName ?? "";
		internal override void SetName(string value) => objectName = value;
		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfValue;
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentT)
				{
					GameObject g = t.go;
					if (!g.activeSelfValue || g.asset || g.building || g.dying) return false;
				}
				return !destroyed;
			}
		}
		public string tag { get; set; } = "Untagged";

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			activeSelfValue = value;
			Engine.Refresh(this);
		}

		public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => Collect<T>(typeof(T), false, false);
		public T[] GetComponentsInChildren<T>() => Collect<T>(typeof(T), true, false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(typeof(T), true, includeInactive);
		// Self first, then children depth first in sibling order; inactive objects skipped unless asked.
		T[] Collect<T>(Type type, bool children, bool includeInactive)
		{
			List<T> list = new List<T>();
			if (!children) { foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) list.Add((T)(object)c); }
			else foreach (GameObject g in Engine.Subtree(this, includeInactive || asset))
				foreach (Component c in g.components) if (type.IsInstanceOfType(c) && !c.destroyed) list.Add((T)(object)c);
			return list.ToArray();
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		/// <summary>
		/// Messages reach the behaviours even when this object is inactive, because Engine.Send
		/// checks only for destroyed behaviours; Unity does not send messages to inactive objects.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (GameObject g in Engine.Subtree(this, false)) any |= Engine.Send(g, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// A name finds any active object; a path with '/' starts at a scene root ("/A/B" too).
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			if (slash < 0 && !name.StartsWith("/"))
			{
				foreach (Transform root in Engine.Roots())
					foreach (GameObject g in Engine.Subtree(root.go, false)) if (g.name == name) return g;
				return null;
			}
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (Transform root in Engine.Roots())
			{
				if (root.name != first || !root.go.activeInHierarchy) continue;
				Transform t = slash < 0 ? root : root.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}
}
