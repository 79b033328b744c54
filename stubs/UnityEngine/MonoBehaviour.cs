// Stand-in for the Unity engine (not the real engine): MonoBehaviour, with messages by name and coroutines
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Unity also offers coroutines started by method name and Invoke, InvokeRepeating and
	/// CancelInvoke. This stub has none of them.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, live, started, startQueued, dying;

		internal override void Sync()
		{
			if (destroyed) return;
			bool active = go.activeInHierarchy;
			if (active && !awoken && !dying)
			{
				awoken = true;
				Engine.Call(this, "Awake");
				if (destroyed) return;
				active = go.activeInHierarchy;
			}
			bool want = active && enabled && !dying;
			if (want == live) return;
			live = want;
			if (want)
			{
				Engine.live.Add(this);
				if (!started && !startQueued) { startQueued = true; Engine.starts.Add(this); }
				Engine.Call(this, "OnEnable");
			}
			else
			{
				Engine.live.Remove(this);
				Engine.Call(this, "OnDisable");
			}
		}


		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in Engine.coroutines.ToArray()) if (c.owner == this && c.root == routine) c.Stop();
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines.ToArray()) if (c.owner == this) c.Stop();
		}

	}
}
