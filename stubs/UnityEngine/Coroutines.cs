// Stand-in for the Unity engine (not the real engine): coroutines and the yield instructions
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone => done;
		public float progress => done ? 1f : 0f;
		internal void Complete() => done = true;
	}

	// A running coroutine: a stack of enumerators (nested IEnumerator yields) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly List<Coroutine> waiters = new List<Coroutine>();
		internal bool done;
		object waitFor;
		int frame;
		float until;

		Coroutine() { }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		internal void Stop() { done = true; stack.Clear(); }

		// Called each frame (endOfFrame: in the end-of-frame pass); resumes when the wait is over.
		internal void Tick(bool endOfFrame)
		{
			if (done) return;
			object w = waitFor;
			if (w is WaitForEndOfFrame) { if (endOfFrame) Step(); return; }
			if (endOfFrame || frame >= Time.frameCount) return;
			if (w is WaitForSeconds && Time.time < until) return;
			if (w is Coroutine other && !other.done) return;
			if (w is AsyncOperation op && !op.isDone) return;
			Step();
		}

		// Coroutines waiting on this one go on at once, in the same frame.
		void Finish()
		{
			done = true;
			foreach (Coroutine w in waiters) if (!w.done && w.waitFor == this) w.Step();
			waiters.Clear();
		}

		void Step()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (done) return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) { Finish(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator inner) { stack.Push(inner); continue; }
				if (y is Coroutine other && other.done) continue;
				waitFor = y;
				frame = Time.frameCount;
				if (y is Coroutine running) running.waiters.Add(this);
				if (y is WaitForSeconds ws) until = Time.time + ws.seconds;
				return;
			}
		}
	}
}
