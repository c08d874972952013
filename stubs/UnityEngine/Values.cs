// Stand-in for the Unity engine (UnityEngine): vectors, Mathf and the input the host sets for the next step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public record struct Vector2(float x, float y)
	{
		public static Vector2 one
		{
			get { return new Vector2(1, 1); }
		}

		public static Vector2 operator *(Vector2 a, float d)
		{
			return new Vector2(a.x * d, a.y * d);
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}
	}

	[Serializable]
	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 zero
		{
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1, 1, 1); }
		}

		public static Vector3 forward
		{
			get { return new Vector3(0, 0, 1); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator /(Vector3 a, float d)
		{
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}

		/// <summary>
		/// t is clamped to 0..1.
		/// </summary>
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * Math.Clamp(t, 0f, 1f);
		}
	}

	public static class Mathf
	{
		public static float Max(float a, float b)
		{
			return Math.Max(a, b);
		}

		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}
	}

	public enum KeyCode
	{
		Escape
	}

	/// <summary>
	/// The host sets keys, buttons and the pointer for the next Engine.Step; key-up and button-up
	/// last that one step.
	/// </summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		private static readonly bool[] held = new bool[3];
		private static readonly bool[] released = new bool[3];

		public static Vector3 mousePosition { get; set; }

		public static bool GetKeyUp(KeyCode key)
		{
			return keysUp.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return held[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return released[button];
		}

		/// <summary>
		/// Stand-in only: the key is released during the next step.
		/// </summary>
		public static void SetKeyUp(KeyCode key)
		{
			keysUp.Add(key);
		}

		/// <summary>
		/// Stand-in only: holds or lets go of the button; letting go of a held one is its button-up.
		/// </summary>
		public static void SetMouseButton(int button, bool down)
		{
			released[button] = held[button] && !down;
			held[button] = down;
		}

		internal static void EndFrame()
		{
			keysUp.Clear();
			Array.Clear(released);
		}

		internal static void Clear()
		{
			EndFrame();
			Array.Clear(held);
			mousePosition = default;
		}
	}
}
