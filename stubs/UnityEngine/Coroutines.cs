// Stands in for Unity's engine: coroutines and what they yield (YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, Coroutine, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Coroutines run from one static list. Start pushes the routine and runs it at once up to its
	/// first yield. Any IEnumerator it yields is stacked and run inline. Engine.Frame calls Resume
	/// once per phase, and Resume steps each coroutine whose yielded value is ready; a plain yield
	/// waits for the Update phase of a later frame.
	/// </summary>
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>Yielded from a coroutine: it waits while keepWaiting is true.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	/// <summary>An operation that ends later (scene loads, web requests). Subclasses that compute isDone themselves call InvokeCompletionEvent when they end.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		public virtual bool isDone => m_done;
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>Marks the operation done.</summary>
		protected internal void InvokeCompletionEvent()
		{
			m_done = true;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string methodName;
		internal object waitFor;
		internal float resumeAt;
		internal int stepFrame;
		internal bool done;
		internal bool Holds(IEnumerator e) => ReferenceEquals(routine, e);
	}

	internal static class Coroutines
	{
		internal enum Phase { Update, Fixed, EndOfFrame }
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (owner.m_destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			co.stack.Push(routine);
			running.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (var co in running) if (co.owner == (object)owner && !co.done && which(co)) co.done = true;
			running.RemoveAll(co => co.done);
		}

		internal static void Clear() { foreach (var co in running) co.done = true; running.Clear(); }

		static void Finish(Coroutine co) { co.done = true; running.Remove(co); }

		/// <summary>Runs the coroutine up to its next yield.</summary>
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.done) return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Finish(co); return; }
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
				co.waitFor = y;
				co.stepFrame = Time.frameCount;
				if (y is WaitForSeconds w) co.resumeAt = Time.time + w.m_Seconds;
				return;
			}
		}

		internal static void Resume(Phase phase)
		{
			foreach (var co in running.ToArray())
			{
				if (co.done) continue;
				if (co.owner.m_destroyed) { Finish(co); continue; }
				if (Ready(co, phase)) { co.waitFor = null; Step(co); }
			}
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			switch (co.waitFor)
			{
				case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
				case WaitForFixedUpdate _: return phase == Phase.Fixed;
			}
			if (phase != Phase.Update || co.stepFrame >= Time.frameCount) return false;
			switch (co.waitFor)
			{
				case WaitForSeconds _: return Time.time >= co.resumeAt;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				case CustomYieldInstruction cy:
					try { return !cy.keepWaiting; }
					catch (Exception e) { Debug.LogException(e); return true; }
				default: return true;
			}
		}
	}
}
