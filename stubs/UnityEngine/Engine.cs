// Plain stand-in for the Unity engine, not Unity's code: the scene's objects, time and the frame loop
// that the host runs one frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float unscaledDeltaTime { get { return 1f / 60f; } }
		public static float fixedDeltaTime { get { return 1f / 60f; } }
		public static float timeScale { get; set; } = 1;
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get { return frameCount * unscaledDeltaTime; } }
		public static int frameCount { get; internal set; }
	}

	// For the host: builds no scene itself, but runs the one that the host made, frame by frame.
	public static class Engine
	{
		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static bool makingPrefab;
		static float fixedTime;

		// A placeholder object kept out of the scene, for the scripts to Instantiate.
		public static GameObject Prefab(string name)
		{
			makingPrefab = true;
			try { return new GameObject(name); }
			finally { makingPrefab = false; }
		}

		internal static void Register(GameObject go) { if (!makingPrefab) scene.Add(go); }
		internal static int RootIndex(Transform t) { return scene.Where(g => g.transform.parent == null).ToList().IndexOf(t.gameObject); }
		internal static IEnumerable<GameObject> ActiveObjects() { return scene.Where(g => !g.destroyed && g.activeInHierarchy); }

		// Start for each behaviour before its first update, in the order the objects were made; the
		// fixed steps with physics; Update; the animators; then destroyed objects go.
		public static void Frame()
		{
			Time.frameCount++;
			Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;

			foreach (MonoBehaviour mb in Behaviours(false))
			{
				mb.started = true;
				Message(mb, "Start");
			}

			fixedTime += Time.deltaTime;
			float frameDelta = Time.deltaTime;
			while (Time.timeScale > 0 && fixedTime >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedTime -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				foreach (MonoBehaviour mb in Behaviours(true)) Message(mb, "FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
			}
			Time.deltaTime = frameDelta;

			foreach (MonoBehaviour mb in Behaviours(true)) Message(mb, "Update");
			foreach (Animator a in ActiveObjects().SelectMany(g => g.GetComponents<Animator>()).Where(a => a.enabled).ToList())
				a.Advance(Time.deltaTime);

			foreach (Object o in toDestroy.ToList()) DestroyNow(o);
			toDestroy.Clear();
			Input.EndFrame();
		}

		static List<MonoBehaviour> Behaviours(bool started)
		{
			return ActiveObjects().SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(mb => mb.enabled && mb.started == started).ToList();
		}

		// Empties the scene and sets time, input, physics and the scene request back to their start.
		public static void Clear()
		{
			foreach (GameObject g in scene.ToList()) DestroyNow(g);
			scene.Clear();
			toDestroy.Clear();
			Physics2D.Reset();
			Input.Reset();
			AudioSource.played.Clear();
			SceneManagement.SceneManager.requested = null;
			Time.timeScale = 1;
			Time.frameCount = 0;
			fixedTime = 0;
		}

		internal static void DestroyLater(Object o) { if (o != null && !toDestroy.Contains(o)) toDestroy.Add(o); }

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject g)
			{
				foreach (Transform child in g.transform) DestroyNow(child.gameObject);
				foreach (Component c in g.components) c.destroyed = true;
				g.transform.SetParent(null, false);
				scene.Remove(g);
			}
			else if (o is Component c && !(c is Transform))
				c.gameObject.components.Remove(c);
			o.destroyed = true;
		}

		// An engine message (Start, Update, a physics message) to one behaviour, or to every behaviour
		// of an object; an exception is written out as Unity's console shows it, and the frame goes on.
		internal static void Message(MonoBehaviour mb, string name, params object[] args)
		{
			if (mb.destroyed) return;
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length, args.Length > 0 ? args[0] : null);
			if (m != null) Call(mb, m, args.Length > 0 ? args : null);
		}

		internal static void Message(GameObject go, string name, object arg)
		{
			if (go.destroyed) return;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) Message(mb, name, arg);
		}

		internal static void Call(Object target, MethodInfo m, object[] args)
		{
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e)
			{
				Exception inner = e.InnerException;
				string at = (inner.StackTrace ?? "").Split('\n').FirstOrDefault() ?? "";
				Console.WriteLine(inner.GetType().Name + ": " + inner.Message + "\n" + at.Trim());
			}
		}

		// A method of that name, public or not, on the type or its bases, taking the given number of
		// parameters; a single parameter must accept the argument.
		internal static MethodInfo FindMethod(Type type, string name, int parameters, object arg)
		{
			var key = (type, name + "/" + parameters + "/" + (arg == null ? "" : arg.GetType().FullName));
			if (messages.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters &&
						(parameters == 0 || (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))));
			messages[key] = found;
			return found;
		}
	}
}
