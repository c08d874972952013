// Stand-in for the Unity engine (UnityEngine): objects, components and behaviours. No rendering or physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		private string objectName;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static void Destroy(GameObject obj)
		{
			// The object is destroyed at once, with OnDisable and OnDestroy run now, while Unity
			// waits until after the current Update loop to destroy it.
			obj.DestroyObject();
		}

		/// <summary>
		/// Builds a prefab from Resources.Load the way the editor leaves one (see Engine.Build).
		/// </summary>
		public static GameObject Instantiate(GameObject original)
		{
			// A fresh object is built from the prefab's type, so changes made to the original are
			// not copied, unlike Unity, which clones the original's current state.
			return Engine.Build(original.prefabType).gameObject;
		}

		/// <summary>
		/// The components of type T on active objects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
		}

		// As in the engine, a destroyed object compares equal to null.
		private static bool IsAlive(Object o)
		{
			return o is not null && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			return IsAlive(a) || IsAlive(b) ? ReferenceEquals(a, b) : true;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly Type prefabType;
		internal string scene;
		private bool active = true;

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool rectTransform)
		{
			this.name = name;
			components.Add(rectTransform ? new RectTransform() : new Transform());
			components[0].gameObject = this;
			Engine.Register(this);
		}

		// A prefab: a template that lives in no scene and gets no messages.
		internal GameObject(Type prefabType)
		{
			this.prefabType = prefabType;
			name = prefabType.Name;
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			var subtree = Subtree().ToList();
			var before = subtree.Select(o => o.activeInHierarchy).ToList();
			active = value;
			for (int i = 0; i < subtree.Count; i++)
			{
				if (subtree[i].activeInHierarchy != before[i])
					subtree[i].SendMessage(value ? "OnEnable" : "OnDisable", null);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			var component = Add(type);
			Engine.Awaken(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
				Engine.Send(behaviour, methodName, value);
		}

		/// <summary>
		/// Adds the component after those its [RequireComponent] asks for, without its messages.
		/// </summary>
		internal Component Add(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (!components.Any(required.type.IsInstanceOfType))
					AddComponent(required.type);
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		internal void DestroyObject()
		{
			if (destroyed)
				return;
			foreach (var child in transform.children.ToList())
				child.gameObject.DestroyObject();
			if (activeInHierarchy)
				SendMessage("OnDisable", null);
			SendMessage("OnDestroy", null);
			destroyed = true;
			components.ForEach(c => c.destroyed = true);
			transform.parent = null;
			Engine.objects.Remove(this);
		}

		private IEnumerable<GameObject> Subtree()
		{
			return new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Subtree()));
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		/// <summary>
		/// The value is kept as set and does not follow the parent, unlike Unity, where position is
		/// the world position worked out from the parent chain.
		/// </summary>
		public Vector3 position { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 localEulerAngles { get; set; }

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}
	}

	public class RectTransform : Transform
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;

		public RequireComponent(Type type)
		{
			this.type = type;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
