// Stand-in for the Unity engine: the runtime that Unity itself would be. It owns the objects, calls the
// script messages by name (private ones included), runs the frame loop on a fixed simulated step,
// coroutines, Invoke, delayed Destroy and scene loading through builders that the host registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Simulation
{
	public static partial class Engine
	{
		/// <summary>Simulated seconds per frame.</summary>
		public static float frameStep = 1f / 30f;

		static List<GameObject> objects = new List<GameObject>();
		static List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();
		static List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static int building;
		static List<Component> deferred = new List<Component>();
		static float fixedAccumulator;
		internal static int pendingLevel = -1;
		internal static bool pendingAdditive;
		internal static AsyncOperation pendingOperation;
		internal static bool inFixedStep;
		/// <summary>Set once Application.Quit has been called.</summary>
		public static bool quitRequested;

		internal sealed class Invocation
		{
			internal string method;
			internal float time, rate;
		}

		internal static IEnumerable<GameObject> Objects()
		{
			foreach (GameObject go in objects.ToArray()) if (!go.destroyed) yield return go;
		}
		internal static void Register(GameObject go) { objects.Add(go); }

		/// <summary>Clears every object, scene, clock, input and random seed: a fresh start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Objects()) if (go.transform.parent == null) DestroyNow(go);
			objects = new List<GameObject>();
			delayed.Clear(); destroyQueue.Clear(); deferred.Clear(); scenes.Clear();
			building = 0; fixedAccumulator = 0; pendingLevel = -1; pendingOperation = null; quitRequested = false;
			Time.Reset();
			Input.Reset();
			Application.loadedLevel = -1;
			Application.loadedLevelName = "";
			Random.seed = 1;
			errors.Clear();
			ResetModules();
		}
		static partial void ResetModules();

		/// <summary>Registers a scene under its name; its build index is the order of registration.</summary>
		public static void RegisterScene(string name, Action builder) { scenes.Add(new KeyValuePair<string, Action>(name, builder)); }
		internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }

		/// <summary>Runs builder as a scene's contents: Awake and OnEnable come once all its objects are made.</summary>
		public static void Build(Action builder)
		{
			building++;
			try { builder(); }
			finally { building--; }
			if (building == 0)
			{
				List<Component> list = deferred;
				deferred = new List<Component>();
				foreach (Component c in list) ComponentAdded(c);
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (building > 0) { deferred.Add(c); return; }
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.destroyed || !c.gameObject.activeSelf || mb.awoken) return;
			mb.awoken = true;
			Call(mb, "Awake", null, false);
			if (mb.enabledSelf && !mb.destroyed && mb.gameObject.activeSelf) Call(mb, "OnEnable", null, false);
		}

		internal static void ActivityChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (active)
				{
					if (building > 0 && !mb.awoken) continue;
					if (!mb.awoken) { ComponentAdded(mb); continue; }
					if (mb.enabledSelf) Call(mb, "OnEnable", null, false);
				}
				else
				{
					foreach (Coroutine co in mb.coroutines) co.done = true;
					if (mb.awoken && mb.enabledSelf) Call(mb, "OnDisable", null, false);
				}
				if (!go.activeSelf == active) break;
			}
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.awoken || !mb.gameObject.activeSelf) return;
			Call(mb, enabled ? "OnEnable" : "OnDisable", null, false);
		}

		static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabledSelf && mb.gameObject.activeSelf && mb.awoken; }

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.activeSelf)
					foreach (Component c in go.components) if (c is MonoBehaviour && Live((MonoBehaviour)c)) l.Add((MonoBehaviour)c);
			return l;
		}

		/// <summary>What a saved scene gives a data object: its serialized strings, arrays, lists and data classes
		/// are empty, never null (AddComponent does this for scripts).</summary>
		public static T Serialized<T>(T o) { Cloner.Defaults(o, 0); return o; }

		// ---- messages ----
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		/// <summary>The message's method; of two overloads, the one that takes an argument when one is given.</summary>
		internal static MethodInfo Method(Type type, string name, bool hasArg = false)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methods.TryGetValue(type, out byName)) methods[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			string key = hasArg ? name + "/1" : name;
			if (byName.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters && (m == null || mi.GetParameters().Length == (hasArg ? 1 : 0))) m = mi;
			byName[key] = m;
			return m;
		}

		/// <summary>Calls a message on one script; a method that returns IEnumerator runs as a coroutine.</summary>
		public static object Call(MonoBehaviour mb, string name, object arg, bool hasArg)
		{
			object r = CallRaw(mb, name, arg, hasArg);
			if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r, name);
			return r;
		}

		/// <summary>Exceptions that scripts threw; the engine logs them and goes on, as Unity does.</summary>
		public static readonly List<Exception> errors = new List<Exception>();

		internal static object CallRaw(MonoBehaviour mb, string name, object arg, bool hasArg)
		{
			MethodInfo m = Method(mb.GetType(), name, hasArg);
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Fault(e.InnerException); return null; }
			catch (ArgumentException e) { Fault(e); return null; }
		}

		internal static void Fault(Exception e)
		{
			errors.Add(e);
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		internal static void Send(GameObject go, string name, object arg, bool hasArg)
		{
			if (go.destroyed) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) Call((MonoBehaviour)c, name, arg, hasArg);
		}

		/// <summary>Sends a message to every running script (as the engine does for OnLevelWasLoaded).</summary>
		public static void Broadcast(string name, object arg)
		{
			foreach (MonoBehaviour mb in Behaviours()) if (Live(mb)) Call(mb, name, arg, arg != null);
		}

		// ---- coroutines and Invoke ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
		{
			Coroutine co = new Coroutine(mb, routine, name);
			if (!mb.gameObject.activeSelf || mb.destroyed) { co.done = true; return co; }
			mb.coroutines.Add(co);
			Advance(co);
			return co;
		}

		static bool Ready(Coroutine co, bool fixedPhase)
		{
			object w = co.waiting;
			if (w is WaitForFixedUpdate) return fixedPhase;
			if (fixedPhase) return false;
			if (w == null) return Time.frameCount >= co.resumeFrame;
			if (w is WaitForSeconds) return Time.time >= co.resumeTime;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return Time.frameCount >= co.resumeFrame;
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0 || co.owner.destroyed) { co.done = true; return; }
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Fault(e); co.done = true; return; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.waiting = y;
				co.resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds) co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		static void RunCoroutines(bool fixedPhase)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeSelf) continue;
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.coroutines.Count == 0) continue;
					foreach (Coroutine co in mb.coroutines.ToArray())
						if (!co.done && Ready(co, fixedPhase)) Advance(co);
					mb.coroutines.RemoveAll(co => co.done);
				}
			}
		}

		internal static void Invoke(MonoBehaviour mb, string method, float time, float rate)
		{
			mb.invocations.Add(new Invocation { method = method, time = Time.time + time, rate = rate });
		}

		static void RunInvocations()
		{
			foreach (MonoBehaviour mb in Behaviours())
				foreach (Invocation inv in mb.invocations.ToArray())
				{
					if (Time.time < inv.time || !mb.invocations.Contains(inv)) continue;
					if (inv.rate >= 0) inv.time += Math.Max(inv.rate, 1e-4f); else mb.invocations.Remove(inv);
					Call(mb, inv.method, null, false);
				}
		}

		// ---- destruction ----
		internal static void Destroy(Object o, float t)
		{
			if (o == null) return;
			if (t > 0) { delayed.Add(new KeyValuePair<Object, float>(o, Time.time + t)); return; }
			if (o.pendingDestroy) return;
			o.pendingDestroy = true;
			destroyQueue.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.Children()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c);
				go.transform.Detach();
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			Component comp = o as Component;
			if (comp != null && !(comp is Transform)) { DestroyComponent(comp); comp.gameObject.components.Remove(comp); return; }
			o.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.awoken)
			{
				foreach (Coroutine co in mb.coroutines) co.done = true;
				if (mb.enabledSelf && mb.gameObject.activeSelf) Call(mb, "OnDisable", null, false);
				Call(mb, "OnDestroy", null, false);
			}
			ComponentDestroyed(c);
			c.destroyed = true;
		}
		static partial void ComponentDestroyed(Component c);

		static void EndOfFrame()
		{
			foreach (KeyValuePair<Object, float> kv in delayed.ToArray())
				if (Time.time >= kv.Value) { delayed.Remove(kv); Destroy(kv.Key, 0f); }
			while (destroyQueue.Count > 0)
			{
				List<Object> q = destroyQueue;
				destroyQueue = new List<Object>();
				foreach (Object o in q) DestroyNow(o);
			}
			if (pendingLevel >= 0) LoadNow();
		}

		// ---- scenes ----
		internal static bool RequestLoad(int index, bool additive, AsyncOperation op)
		{
			if (index < 0 || index >= scenes.Count)
			{
				Debug.LogError("Level couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			pendingLevel = index;
			pendingAdditive = additive;
			pendingOperation = op;
			return true;
		}

		/// <summary>Loads a pending scene now (the end of the frame does this too).</summary>
		public static void LoadNow()
		{
			int index = pendingLevel;
			bool additive = pendingAdditive;
			AsyncOperation op = pendingOperation;
			pendingLevel = -1; pendingOperation = null;
			if (index < 0) return;
			if (!additive)
				foreach (GameObject go in Objects())
					if (go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
			Application.loadedLevel = index;
			Application.loadedLevelName = scenes[index].Key;
			Build(scenes[index].Value);
			if (op != null) op.isDone = true;
			Broadcast("OnLevelWasLoaded", index);
		}

		// ---- input, as the host or a test gives it; it holds until changed, down/up for one frame ----
		public static void Key(string name, bool pressed)
		{
			KeyCode k = Input.Parse(name);
			if (pressed) Input.held.Add(k);
			if (!pressed && Input.held.Remove(k)) Input.up.Add(k);
		}

		public static void Mouse(TouchPhase phase, Vector2 at)
		{
			Input.mousePosition = at;
			if (phase == TouchPhase.Began) { Input.mouseHeld[0] = true; Input.mouseDown[0] = true; }
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) { Input.mouseHeld[0] = false; Input.mouseUp[0] = true; }
		}

		public static void Touch(int finger, TouchPhase phase, Vector2 at)
		{
			int i = Input.touchList.FindIndex(t => t.fingerId == finger);
			// a touch that begins within 0.5 s and 20 px of where the last one lifted is one more tap of it
			bool again = Time.realtimeSinceStartup - Input.lastTapTime < 0.5f && (at - Input.lastTap.position).magnitude < 20f;
			Touch touch = i >= 0 ? Input.touchList[i] : new Touch { fingerId = finger, position = at, tapCount = again ? Input.lastTap.tapCount + 1 : 1 };
			touch.deltaPosition = at - touch.position;
			touch.position = at;
			touch.phase = phase;
			touch.deltaTime = frameStep;
			if (i >= 0) Input.touchList[i] = touch; else Input.touchList.Add(touch);
			// as on a touch device, the first touch is also the left mouse button and the mouse position
			if (Input.touchList[0].fingerId == finger) Mouse(phase, at);
			if (phase == TouchPhase.Ended) { Input.lastTap = touch; Input.lastTapTime = Time.realtimeSinceStartup; }
		}

		// ---- the frame loop ----
		/// <summary>Runs frames: Start, FixedUpdate and physics, Update, coroutines, LateUpdate, end of frame.</summary>
		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) Frame();
		}
		public static void Step() { Frame(); }

		/// <summary>Runs frames until cond holds or maxFrames have run; returns whether it held.</summary>
		public static bool StepUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond()) return true;
				Frame();
			}
			return cond();
		}

		static void Frame()
		{
			Time.BeginFrame(frameStep);
			foreach (MonoBehaviour mb in Behaviours()) if (Live(mb)) StartOnce(mb);
			fixedAccumulator += frameStep * Time.timeScale;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				inFixedStep = true;
				Time.fixedTime += Time.fixedDeltaTime;
				foreach (MonoBehaviour mb in Behaviours()) if (Live(mb) && mb.started) Call(mb, "FixedUpdate", null, false);
				PhysicsStep(Time.fixedDeltaTime);
				RunCoroutines(true);
				inFixedStep = false;
			}
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (!Live(mb)) continue;
				StartOnce(mb);
				if (Live(mb)) Call(mb, "Update", null, false);
			}
			RunInvocations();
			RunCoroutines(false);
			foreach (MonoBehaviour mb in Behaviours()) if (Live(mb) && mb.started) Call(mb, "LateUpdate", null, false);
			AfterFrame();
			Input.EndFrame();
			EndOfFrame();
		}
		// Start comes once, before the script's first FixedUpdate or Update (a script enabled mid-frame starts then)
		static void StartOnce(MonoBehaviour mb)
		{
			if (mb.started) return;
			mb.started = true;
			Call(mb, "Start", null, false);
		}
		static partial void PhysicsStep(float dt);
		static partial void AfterFrame();
	}
}
