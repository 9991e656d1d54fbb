// Stand-in for the Unity player: the frame loop, game time, coroutines, Invoke timers, deferred
// Destroy, the log, and the host's controls (frames, clicks, outside hosts mapped to this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal float resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
	}

	public static class Player
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
		private static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
		internal static readonly List<Task> pendingWeb = new List<Task>();

		/// <summary>Game time that one frame adds.</summary>
		public static float FrameStep = 0.05f;
		/// <summary>Everything Debug.Log and the engine wrote, in order.</summary>
		public static readonly List<string> Log = new List<string>();
		/// <summary>Outside hosts mapped to this machine: host name to the base address that answers for it.</summary>
		public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>Echo each log line to the console as well.</summary>
		public static bool Echo;
		public static int FrameCount { get; private set; }

		/// <summary>Drops every object, routine, timer and preference: a fresh start.</summary>
		public static void Reset()
		{
			roots.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); pendingWeb.Clear();
			Scene.objects.Clear(); Log.Clear(); Application.OpenedUrls.Clear();
			Time.time = 0f; FrameCount = 0;
			PlayerPrefs.Clear();
			EventSystem.current.currentSelectedGameObject = null;
			SceneManagement.SceneManager.Reset();
			Input.Reset();
		}

		public static void RunFrames(int frames) { for (int i = 0; i < frames; i++) Frame(); }

		/// <summary>Runs frames until the condition holds or the limit passes; tells whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 2000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		/// <summary>A click: the button becomes the selected object and its handler runs, as the scene wires it.</summary>
		public static void Click(GameObject button, Action handler = null)
		{
			EventSystem.current.currentSelectedGameObject = button;
			if (handler != null) { Guard(handler); return; }
			Button b = button.GetComponent<Button>();
			if (b.interactable) Guard(b.onClick.Invoke);
		}

		public static void Frame()
		{
			// Game time advances by exactly FrameStep on each frame, whatever real time has
			// passed, so deltaTime always equals that step. In Unity, both values come from
			// measured real time.
			Time.deltaTime = FrameStep;
			Time.time += FrameStep;
			FrameCount++;
			Input.BeginFrame();
			var behaviours = Behaviours();
			foreach (MonoBehaviour b in behaviours)
				if (!b.started && Live(b)) { b.started = true; Lifecycle.Call(b, "Start"); }
			foreach (MonoBehaviour b in behaviours) if (b.started && Live(b)) Lifecycle.Call(b, "Update");
			RunInvokes();
			Resume(c => c.waitingFor is WaitForEndOfFrame ? false : Ready(c));
			foreach (MonoBehaviour b in behaviours) if (b.started && Live(b)) Lifecycle.Call(b, "LateUpdate");
			Resume(c => c.waitingFor is WaitForEndOfFrame);
			DestroyDue();
			WaitForWeb();
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
		}

		private static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		private static List<MonoBehaviour> Behaviours()
		{
			var all = new List<MonoBehaviour>();
			foreach (GameObject root in roots.ToArray()) Collect(root, all);
			return all;
		}
		private static void Collect(GameObject go, List<MonoBehaviour> into)
		{
			if (go.destroyed || !go.selfActive) return;
			into.AddRange(go.components.OfType<MonoBehaviour>());
			foreach (Transform t in go.transform.children.ToArray()) Collect(t.gameObject, into);
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutine(MonoBehaviour owner, object routine)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				bool match = routine is Coroutine co ? c == co
					: routine is string s ? c.stack.Last().GetType().Name.Contains("<" + s + ">")
					: c.stack.Contains((IEnumerator)routine);
				if (c.owner == owner && match) { c.done = true; coroutines.Remove(c); }
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner).ToArray()) { c.done = true; coroutines.Remove(c); }
		}

		private static bool Ready(Coroutine c)
		{
			switch (c.waitingFor)
			{
				case WaitForSeconds _: return Time.time >= c.resumeAt;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		private static void Resume(Func<Coroutine, bool> due)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && coroutines.Contains(c) && due(c)) Step(c);
		}

		/// <summary>Runs the routine to its next yield, nested routines first, as Unity does.</summary>
		private static void Step(Coroutine c)
		{
			while (c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.done) return;
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.waitingFor = y;
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				return;
			}
			Finish(c);
		}

		private static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

		// Invoke and InvokeRepeating

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			invokes.Add((owner, method, Time.time + delay, repeat));
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
		}

		private static void RunInvokes()
		{
			foreach (var inv in invokes.ToArray())
			{
				if (Time.time < inv.at || !invokes.Contains(inv)) continue;
				invokes.Remove(inv);
				if (inv.owner.destroyed) continue;
				if (inv.repeat > 0f) invokes.Add((inv.owner, inv.method, inv.at + inv.repeat, inv.repeat));
				MethodInfo m = Lifecycle.FindMethod(inv.owner.GetType(), inv.method);
				if (m != null && inv.owner.gameObject.activeInHierarchy) Guard(() => m.Invoke(inv.owner, null));
			}
		}

		// Destroy

		internal static void ScheduleDestroy(Object obj, float at) { destroys.Add((obj, at)); }

		private static void DestroyDue()
		{
			foreach (var d in destroys.ToArray())
			{
				if (d.at > Time.time) continue;
				destroys.Remove(d);
				DestroyNow(d.obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Lifecycle.HierarchyChanged(go, false);
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				roots.Remove(go);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform here destroys its whole game object. Unity refuses that
				// call and logs an error that asks for Destroy on the game object instead.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c is MonoBehaviour b) StopAllCoroutines(b);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		// Web requests in flight: the loop waits for them instead of spinning.

		private static void WaitForWeb()
		{
			pendingWeb.RemoveAll(t => t.IsCompleted);
			if (pendingWeb.Count > 0) Task.WaitAny(pendingWeb.ToArray(), 20);
		}
	}
}
