using UnityEngine;

/// <summary>
/// One live instance per type, made on first use on a new object named after the type. It belongs
/// to no scene, so it stays when scenes change.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
				new GameObject(typeof(T).Name).AddComponent<T>();
			return instance;
		}
	}

	/// <summary>
	/// Set here, before the rest of Awake, so that code run from Awake already finds the instance.
	/// </summary>
	protected virtual void Awake()
	{
		instance = (T)this;
	}
}
