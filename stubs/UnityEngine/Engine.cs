// Stand-in for the Unity engine (UnityEngine): the frame, messages, coroutines, prefabs and scenes. The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Stand-in only: what the engine's player loop does, driven by the host one step at a time.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static int frame;
		internal static double time;
		internal static string loadingScene;
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>
		/// One frame: pending scene loads and unloads, then Start and Update of the active
		/// behaviours, then the coroutines.
		/// </summary>
		public static void Step(float deltaTime)
		{
			SceneManager.ApplyPending();
			frame++;
			time += deltaTime;
			Time.deltaTime = deltaTime;
			var behaviours = objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
			foreach (var behaviour in behaviours.Where(b => IsRunning(b) && !b.started))
			{
				behaviour.started = true;
				Send(behaviour, "Start");
			}
			foreach (var behaviour in behaviours.Where(b => b.started && IsRunning(b)))
				Send(behaviour, "Update");
			foreach (var coroutine in coroutines.ToList())
			{
				if (!coroutine.Resume())
					coroutines.Remove(coroutine);
			}
			Input.EndFrame();
		}

		/// <summary>
		/// Destroys every object and forgets scenes, coroutines, time and input, for tests.
		/// </summary>
		public static void Reset()
		{
			foreach (var obj in objects.ToList())
				obj.DestroyObject();
			coroutines.Clear();
			SceneManager.Clear();
			Input.Clear();
			frame = 0;
			time = 0;
			Time.deltaTime = 0;
		}

		/// <summary>
		/// Builds T on a new object the way the editor leaves a scene object or prefab (see Build(Type)).
		/// </summary>
		public static T Build<T>() where T : Component
		{
			return (T)Build(typeof(T));
		}

		/// <summary>
		/// The component on a new object; each still-null public field of a Component or GameObject
		/// type on a new child object of its own, null arrays empty, null strings "", asset fields
		/// blank placeholders; then Awake and OnEnable.
		/// </summary>
		internal static Component Build(Type type, string name = null, Transform parent = null)
		{
			var go = new GameObject(name ?? type.Name, typeof(RectTransform).IsAssignableFrom(type));
			go.transform.parent = parent;
			var component = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.Add(type);
			foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				var fieldType = field.FieldType;
				if (field.GetValue(component) != null || fieldType.IsAbstract)
					continue;
				object value = null;
				if (fieldType == typeof(string))
					value = string.Empty;
				else if (fieldType.IsArray)
					value = Array.CreateInstance(fieldType.GetElementType(), 0);
				else if (fieldType == typeof(GameObject))
					value = Build(typeof(Transform), field.Name, go.transform).gameObject;
				else if (typeof(Component).IsAssignableFrom(fieldType))
					value = Build(fieldType, field.Name, go.transform);
				else if (typeof(Object).IsAssignableFrom(fieldType))
				{
					var asset = (Object)Activator.CreateInstance(fieldType, true);
					asset.name = field.Name;
					value = asset;
				}
				if (value != null)
					field.SetValue(component, value);
			}
			Awaken(component);
			return component;
		}

		internal static void Register(GameObject go)
		{
			go.scene = loadingScene;
			objects.Add(go);
		}

		internal static void Awaken(Component component)
		{
			Send(component, "Awake");
			if (component.gameObject.activeInHierarchy)
				Send(component, "OnEnable");
		}

		/// <summary>
		/// Calls the named message, public or private, on a behaviour that has it, as the engine does.
		/// </summary>
		internal static void Send(Component target, string message, object arg = null)
		{
			if (target is not MonoBehaviour)
				return;
			var key = (target.GetType(), message);
			if (!messages.TryGetValue(key, out var method))
			{
				for (var type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
				}
				messages[key] = method;
			}
			method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { arg }, null);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine(owner, routine);
			if (coroutine.Resume())
				coroutines.Add(coroutine);
			return coroutine;
		}

		internal static void DestroyScene(string scene)
		{
			foreach (var obj in objects.Where(o => o.scene == scene).ToList())
				obj.DestroyObject();
		}

		internal static Type FindComponentType(string name)
		{
			var stubs = typeof(Object).Assembly.GetName().Name;
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a == typeof(Object).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == stubs))
				.SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
		}

		private static bool IsRunning(MonoBehaviour behaviour)
		{
			return behaviour != null && behaviour.gameObject.activeInHierarchy;
		}
	}

	public sealed class Coroutine
	{
		private readonly MonoBehaviour owner;
		private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
		private int resumeFrame;
		private double resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			routines.Push(routine);
		}

		/// <summary>
		/// Runs to the next yield once it is due; false when it has ended or its owner is gone or inactive.
		/// </summary>
		internal bool Resume()
		{
			if (owner == null || !owner.gameObject.activeInHierarchy)
				return false;
			if (Engine.frame < resumeFrame || Engine.time < resumeTime)
				return true;
			while (routines.Count > 0)
			{
				var routine = routines.Peek();
				if (!routine.MoveNext())
				{
					routines.Pop();
					continue;
				}
				if (routine.Current is IEnumerator nested)
				{
					routines.Push(nested);
					continue;
				}
				resumeFrame = Engine.frame + 1;
				if (routine.Current is WaitForSeconds wait)
					resumeTime = Engine.time + wait.seconds;
				return true;
			}
			return false;
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }

		public static float time
		{
			get { return (float)Engine.time; }
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	/// <summary>
	/// Loads and unloads take effect at the next Engine.Step, in call order. A load runs the builder
	/// the host registered for that name; the objects made meanwhile belong to that scene.
	/// </summary>
	public static class SceneManager
	{
		private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		private static readonly List<(string name, LoadSceneMode? mode)> pending = new List<(string, LoadSceneMode?)>();
		private static readonly List<string> loaded = new List<string>();

		/// <summary>
		/// Stand-in only: what the scene file holds, built by the host.
		/// </summary>
		public static void Register(string name, Action build)
		{
			builders[name] = build;
		}

		public static void LoadScene(string name)
		{
			LoadScene(name, LoadSceneMode.Single);
		}

		public static void LoadScene(string name, LoadSceneMode mode)
		{
			pending.Add((name, mode));
		}

		public static void UnloadSceneAsync(string name)
		{
			pending.Add((name, null));
		}

		internal static void ApplyPending()
		{
			var operations = pending.ToList();
			pending.Clear();
			foreach (var (name, mode) in operations)
			{
				if (mode == null)
				{
					if (loaded.Remove(name))
						Engine.DestroyScene(name);
					else
						Debug.Log("Scene " + name + " is not loaded: unload skipped");
				}
				else if (!builders.TryGetValue(name, out var build))
				{
					Debug.Log("Scene " + name + " is not registered: load skipped");
				}
				else
				{
					if (mode == LoadSceneMode.Single)
					{
						loaded.ForEach(Engine.DestroyScene);
						loaded.Clear();
					}
					loaded.Add(name);
					Engine.loadingScene = name;
					try
					{
						build();
					}
					finally
					{
						Engine.loadingScene = null;
					}
				}
			}
		}

		internal static void Clear()
		{
			builders.Clear();
			pending.Clear();
			loaded.Clear();
		}
	}
}
