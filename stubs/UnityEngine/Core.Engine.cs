// Stand-in for the Unity engine's player loop, coroutines, scenes, input, time, Application and Debug.
// `Engine` is the stand-in's own (Unity has no such class): it steps frames with a fixed time step, loads the scenes
// that the host registered, sends focus/pause/quit and simulated input. Deterministic: web requests that a frame
// waits on are finished before that frame runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Task> io = new List<Task>();
		static List<Action> nextFrame = new List<Action>();
		static string pendingScene;
		internal static string activeScene = "";
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), pendingKeys = new HashSet<KeyCode>();
		static readonly object nullWait = new object();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>Raised once a frame, before Update (tweens, ad events).</summary>
		public static event Action OnFrame;

		#region Host calls

		/// <summary>Destroys every object and forgets the registered scenes; time starts again at 0.</summary>
		public static void Reset(string persistentDataPath = null)
		{
			foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			ForgetDestroyedStatics();
			objects.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); scenes.Clear(); nextFrame.Clear();
			keysDown.Clear(); pendingKeys.Clear();
			AssetBundle.UnloadAllAssetBundles(true);
			AndroidJavaObject.StartedIntents.Clear();
			Application.OpenedUrls.Clear();
			pendingScene = null; activeScene = "";
			Time.time = 0; Time.frameCount = 0;
			Application.persistentDataPath = persistentDataPath ?? Environment.GetEnvironmentVariable("PADS_DATA")
				?? Path.Combine(Path.GetTempPath(), "pads-data");
			Directory.CreateDirectory(Application.persistentDataPath);
		}

		// A new run starts with no singleton left over from the last one (as a new process would).
		static void ForgetDestroyedStatics()
		{
			foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types))
			{
				if (type.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(type)) continue;
				foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(Object).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !f.IsLiteral && f.GetValue(null) is Object o && o.destroyed)
						f.SetValue(null, null);
			}
		}

		static Type[] Types(Assembly assembly)
		{
			try { return assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>Marks a new object as a prefab: an asset outside the scene, whose clones come alive.</summary>
		public static GameObject Prefab(string name) { return new GameObject(name) { asset = true }; }

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++) Frame();
		}

		public static bool RunUntil(Func<bool> condition, float maxSeconds = 30)
		{
			float end = Time.time + maxSeconds;
			while (!condition())
			{
				if (Time.time >= end) return false;
				Frame();
			}
			return true;
		}

		public static void RunFor(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end) Frame();
		}

		public static void NextFrame(Action action) { nextFrame.Add(action); }
		/// <summary>Web and file I/O that a frame must see finished before it runs.</summary>
		public static void TrackIO(Task task) { lock (io) io.Add(task); }

		public static void SendFocus(bool focus) { Broadcast("OnApplicationFocus", focus); }
		public static void SendPause(bool pause) { Broadcast("OnApplicationPause", pause); }
		public static void Quit() { Broadcast("OnApplicationQuit"); }
		public static void PressKey(KeyCode key) { pendingKeys.Add(key); }

		public static void PointerDown(GameObject go)
		{
			foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData(null));
		}
		public static void PointerUp(GameObject go)
		{
			foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData(null));
		}
		public static void Click(GameObject go)
		{
			foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(null));
		}

		#endregion

		#region Frame

		static void Frame()
		{
			Task[] waiting;
			lock (io) { waiting = io.ToArray(); io.Clear(); }
			if (waiting.Length > 0) Task.WaitAny(Task.WhenAll(waiting), Task.Delay(30000));

			Time.frameCount++;
			Time.time += FrameTime;
			keysDown = pendingKeys;
			pendingKeys = new HashSet<KeyCode>();
			var actions = nextFrame;
			nextFrame = new List<Action>();
			foreach (var a in actions) Run(a);
			Run(() => OnFrame?.Invoke());

			var live = Live().ToList();
			foreach (var c in live) if (!c.started && !c.destroyed) { c.started = true; Send(c, "Start"); }
			foreach (var c in live) if (c.started && IsLive(c)) Send(c, "Update");

			foreach (var inv in invokes.Where(v => v.at <= Time.time).ToList())
			{
				invokes.Remove(inv);
				if (inv.owner == null) continue;
				var m = FindMethod(inv.owner.GetType(), inv.method);
				if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
				else Run(() => m.Invoke(inv.owner, null));
			}

			foreach (var co in coroutines.ToArray()) Advance(co);
			coroutines.RemoveAll(c => c.done);
			foreach (var c in live) if (c.started && IsLive(c)) Send(c, "LateUpdate");

			foreach (var d in destroys.Where(d => d.Value <= Time.time).ToList())
			{
				destroys.Remove(d);
				if (d.Key != null) DestroyNow(d.Key);
			}
			if (pendingScene != null) LoadPending();
		}

		static void LoadPending()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (var go in SceneObjects().Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) DestroyNow(go);
			activeScene = name;
			Action build;
			if (scenes.TryGetValue(name, out build)) Run(build);
			else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
		}

		internal static void LoadScene(string name) { pendingScene = name; }

		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed && !g.IsAsset).ToList(); }

		static bool IsLive(Component c) { return !c.destroyed && c.awoken && c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy; }
		static IEnumerable<Component> Live() { return SceneObjects().SelectMany(g => g.components.ToList()).Where(IsLive); }

		static void Broadcast(string message, params object[] args)
		{
			foreach (var c in SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList()).Where(c => c.awoken).ToList())
				Send(c, message, args);
		}

		static void Run(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}

		#endregion

		#region Messages and lifecycle

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (var t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
			return methods[key] = found;
		}

		internal static void Send(Component c, string message, params object[] args)
		{
			var m = FindMethod(c.GetType(), message);
			if (m == null) return;
			object[] values = m.GetParameters().Length == 0 ? null : args.Take(1).ToArray();
			Run(() =>
			{
				var result = m.Invoke(c, values);
				if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine); // IEnumerator Start()
			});
		}

		internal static void Awaken(Component c)
		{
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			Send(c, "Awake");
			if (c is Behaviour b && b.enabled && !c.destroyed) Send(c, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (go.IsAsset) return;
			foreach (var c in go.components.ToList())
			{
				if (nowActive) { if (!c.awoken) Awaken(c); else if (c is Behaviour b && b.enabled) Send(c, "OnEnable"); }
				else if (c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
			}
			foreach (Transform child in go.transform) if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
		}

		internal static void ScheduleDestroy(Object obj, float t) { destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToList()) DestroyNow(c);
				go.transform.SetParent(null, false);
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			var comp = obj as Component;
			if (comp != null)
			{
				if (comp.awoken && comp is Behaviour b && b.enabled && comp.gameObject.activeInHierarchy) Send(comp, "OnDisable");
				if (comp.awoken) Send(comp, "OnDestroy");
				if (!(comp is Transform)) comp.gameObject.components.Remove(comp);
			}
			obj.destroyed = true;
		}

		#endregion

		#region Coroutines and Invoke

		internal sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float at;
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time)
		{
			invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time });
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
				if (co.wait != null && !Ready(co)) return;
				co.wait = null;
				if (co.stack.Count == 0) { co.done = true; return; }
				var top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; return; }
				if (!moved) { co.stack.Pop(); continue; }
				object current = top.Current;
				if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.wait = current ?? nullWait;
				co.yieldFrame = Time.frameCount;
				if (current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co)
		{
			if (Time.frameCount <= co.yieldFrame) return false;
			if (co.wait is WaitForSeconds) return Time.time >= co.resumeAt - 1e-5f;
			if (co.wait is AsyncOperation op) return op.isDone;
			if (co.wait is Coroutine other) return other.done;
			// A null yield and WaitForEndOfFrame both end up here and resume on the next frame's
			// coroutine pass, after Update. Unity resumes WaitForEndOfFrame at the end of the same
			// frame.
			return true;
		}

		#endregion

		#region Cloning

		internal static Object Clone(Object original, Transform parent)
		{
			var comp = original as Component;
			var source = comp != null ? comp.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>();
			var clone = CloneTree(source, map);
			clone.name = source.name + "(Clone)";
			foreach (var pair in map) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
			if (parent != null) clone.transform.SetParent(parent, false);
			AwakenTree(clone);
			return comp != null ? map[comp] : clone;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name) { active = source.active, asset = true };
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (var c in source.components.Skip(1))
			{
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform) CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
			go.asset = false;
			return go;
		}

		static void AwakenTree(GameObject go)
		{
			if (!go.activeInHierarchy || go.IsAsset) return;
			foreach (var c in go.components.ToList()) Awaken(c);
			foreach (Transform child in go.transform) AwakenTree(child.gameObject);
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false);
					if (serialized) f.SetValue(to, Remap(f.GetValue(from), map));
				}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object mapped;
			if (value is Object o) return map.TryGetValue(o, out mapped) ? mapped : value;
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}

		#endregion
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		/// <summary>
		/// Always one sixtieth of a second, so each frame adds exactly this to Time.time. Unity
		/// measures the real length of each frame instead.
		/// </summary>
		public static float deltaTime { get { return Engine.FrameTime; } }
	}


	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "pads-data");
		/// <summary>
		/// Points to a folder beside the running program. On Android, Unity gives a jar: URL inside
		/// the APK, which System.IO cannot read.
		/// </summary>
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		/// <summary>
		/// Always Android, whatever machine the stub runs on. Unity reports the real platform.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>Stand-in's own: the URLs the game opened.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>
		/// Only records the URL and logs it, so nothing is opened. Unity hands the URL to the
		/// system.
		/// </summary>
		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard output. The context overloads below drop their object, which Unity
		/// uses to point at the sender in its Console.
		/// </summary>
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
		/// <summary>
		/// Only logs a line, where Unity pauses the editor.
		/// </summary>
		public static void Break() { Log("Debug.Break"); }
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
		/// <summary>
		/// Only "Jump", read as the Space key, can be down, and any other button name gives false.
		/// Unity reads the buttons set up in its Input Manager.
		/// </summary>
		public static bool GetButtonDown(string buttonName) { return buttonName == "Jump" && GetKeyDown(KeyCode.Space); }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>
		/// Gives only a name. It stays empty until the first LoadScene has run at the end of a
		/// frame, while in Unity a scene is active from start-up.
		/// </summary>
		public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
	}
}

// AdsManager names this namespace (using) and takes nothing from it.
namespace UnityEngine.SocialPlatforms.Impl
{
	internal static class NamespaceMarker { }
}
