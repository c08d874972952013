// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events): plain components that hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
	}

	public class SpriteRenderer : Component
	{
		public Vector2 size { get; set; }
	}

	public class Rigidbody2D : Component
	{
		public float mass { get; set; } = 1;
		public bool simulated { get; set; } = true;
	}

	public class Collider2D : Component
	{
	}

	public class CapsuleCollider2D : Collider2D
	{
		public Vector2 size { get; set; }
	}

	public class AudioSource : Component
	{
		/// <summary>
		/// Nothing plays: the stub only writes the clip's name, where Unity plays the clip once.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
			Debug.Log("AudioSource.PlayOneShot " + clip.name);
		}
	}
}

namespace UnityEngine.UI
{
	public class Button : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}
}

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		private readonly List<Action> listeners = new List<Action>();

		public void AddListener(Action call)
		{
			listeners.Add(call);
		}

		public void Invoke()
		{
			foreach (var listener in listeners.ToArray())
				listener();
		}
	}
}
