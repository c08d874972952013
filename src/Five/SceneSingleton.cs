using UnityEngine;

namespace Five
{
	/// <summary>
	/// The instance that its scene holds; it lives and dies with that scene.
	/// </summary>
	public class SceneSingleton<T> : MonoBehaviour where T : SceneSingleton<T>
	{
		public static T Instance { get; private set; }

		protected virtual void Awake()
		{
			Instance = (T)this;
		}

		protected virtual void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}
	}
}
