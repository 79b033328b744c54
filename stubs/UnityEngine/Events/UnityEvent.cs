// Stand-in for the Unity engine (not the real engine): UnityEvent with persistent (view-wired) calls and runtime listeners
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

	// A call wired in a view: a method of a target object, with a constant argument or the event's own values.
	internal sealed class PersistentCall
	{
		internal Object target;
		internal string method;
		internal bool hasArg;
		internal object arg;
		internal UnityEventCallState state = UnityEventCallState.RuntimeOnly;
		MethodInfo info;
		Type infoType;

		internal PersistentCall Copy(Func<Object, Object> remap) => new PersistentCall { target = remap(target), method = method, hasArg = hasArg, arg = arg is Object o ? remap(o) : arg, state = state };

		internal void Invoke(object[] values)
		{
			if (target == null || state == UnityEventCallState.Off) return;
			Type type = target.GetType();
			if (info == null || infoType != type) { info = Find(type, values); infoType = type; }
			if (info == null) { Debug.LogError("Invalid method " + method + " on " + type.FullName + " for a persistent call"); return; }
			ParameterInfo[] ps = info.GetParameters();
			object[] args = hasArg ? new[] { Convert(arg, ps[0].ParameterType) } : ps.Length == 0 ? null : values;
			try { info.Invoke(target, args); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}

		MethodInfo Find(Type type, object[] values)
		{
			MethodInfo fallback = null;
			foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				if (m.Name != method || m.IsGenericMethodDefinition) continue;
				ParameterInfo[] ps = m.GetParameters();
				if (hasArg) { if (ps.Length == 1 && (arg == null || Fits(arg, ps[0].ParameterType))) return m; continue; }
				if (ps.Length == values.Length && Matches(ps, values)) return m;
				if (ps.Length == 0) fallback = m;
			}
			return fallback;
		}
		static bool Matches(ParameterInfo[] ps, object[] values)
		{
			for (int i = 0; i < ps.Length; i++)
				if (values[i] != null && !ps[i].ParameterType.IsInstanceOfType(values[i])) return false;
			return true;
		}
		static bool Fits(object v, Type t) => t.IsInstanceOfType(v) || (v is IConvertible && (t.IsPrimitive || t == typeof(string) || t.IsEnum));
		static object Convert(object v, Type t)
		{
			if (v == null || t.IsInstanceOfType(v)) return v;
			if (t.IsEnum) return Enum.ToObject(t, System.Convert.ToInt64(v));
			return System.Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
		readonly List<Delegate> listeners = new List<Delegate>();

		public int GetPersistentEventCount() => persistentCalls.Count;
		public Object GetPersistentTarget(int index) => persistentCalls[index].target;
		public string GetPersistentMethodName(int index) => persistentCalls[index].method;
		public void SetPersistentListenerState(int index, UnityEventCallState state) => persistentCalls[index].state = state;
		public void RemoveAllListeners() => listeners.Clear();

		internal void AddCall(Delegate d) { if (d != null) listeners.Add(d); }
		/// <summary>
		/// Only the last listener equal to the delegate is removed, so one added twice needs two
		/// calls; Unity's RemoveListener drops every listener with the same target and method in
		/// one call.
		/// </summary>
		internal void RemoveCall(Delegate d) { int i = listeners.LastIndexOf(d); if (i >= 0) listeners.RemoveAt(i); }

		// Persistent calls first, then runtime listeners; a listener added meanwhile waits for the next Invoke.
		internal void InvokeAll(object[] values, Action<Delegate> call)
		{
			foreach (PersistentCall p in persistentCalls.ToArray()) p.Invoke(values);
			foreach (Delegate d in listeners.ToArray()) call(d);
		}

		internal void CopyPersistent(UnityEventBase from, Func<Object, Object> remap)
		{
			persistentCalls = from.persistentCalls.ConvertAll(p => p.Copy(remap));
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddCall(call);
		public void RemoveListener(UnityAction call) => RemoveCall(call);
		public void Invoke() => InvokeAll(new object[0], d => ((UnityAction)d)());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddCall(call);
		public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
		public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
	}

	/// <summary>
	/// Event types stop at two arguments here and UnityAction at three; Unity declares both up to
	/// four.
	/// </summary>
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
		public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
		public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
	}
}
