using System;
using UnityEngine;

namespace Water.Items
{
	/// <summary>
	/// Holds the level's water. Once open it lets one drop out each frame until it is empty.
	/// </summary>
	public class Pipe : Item
	{
		public int waterCount;

		private bool isOpen;

		public void Open()
		{
			isOpen = true;
		}

		private void Update()
		{
			if (!isOpen || waterCount <= 0)
				return;

			var drop = new GameObject("WaterDrop");
			drop.transform.position = transform.position;
			drop.AddComponent<Collider2D>();
			drop.AddComponent<WaterDrop>();
			AppController.Instance.RegisterSpawnedObject(drop);
			waterCount--;
		}

		public override void Deserialize(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				waterCount = JsonUtility.FromJson<Data>(data).waterCount;
			}
		}

		public override string Serialize()
		{
			return JsonUtility.ToJson(new Data { waterCount = waterCount });
		}

		[Serializable]
		public struct Data
		{
			public int waterCount;
		}
	}
}
