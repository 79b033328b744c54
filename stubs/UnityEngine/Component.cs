// Stand-in for the Unity engine (not the real engine): Component and Behaviour
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal override string GetName() => go != null ? go.name : base.GetName();
		internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		/// <summary>
		/// Any string is accepted as a tag here, since it is passed straight to the GameObject;
		/// Unity throws when the tag is not defined in the tag manager.
		/// </summary>
		public string tag { get => go.tag; set => go.tag = value; }
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName) => go.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName) => go.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object parameter) => go.BroadcastMessage(methodName, parameter);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => go.BroadcastMessage(methodName, parameter, options);

		// Brings the messages (Awake, OnEnable, OnDisable) in line with the object's state.
		internal virtual void Sync() { }
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; if (go != null) Sync(); }
		}
		public bool isActiveAndEnabled => m_Enabled && go != null && go.activeInHierarchy;
	}
}
