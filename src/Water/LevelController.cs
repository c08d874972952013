using System;
using System.Collections.Generic;
using Five;
using UnityEngine;
using Water.Items;

namespace Water
{
	/// <summary>
	/// Loads a level's items from Resources/Levels/&lt;gameClass&gt;.json and starts its simulation.
	/// </summary>
	public class LevelController : SceneSingleton<LevelController>
	{
		public LevelMetadata Metadata { get; private set; }
		public bool IsSimulated { get; private set; }
		public bool IsFinished { get; set; }

		public string ThumbnailPrefix
		{
			get { return GameController.Instance.Flow.GetThumbnailPrefix(); }
		}

		/// <summary>
		/// Level N is entry N-1. Each item is built from its prefab, named, placed and given its
		/// data, and the game keeps it as a spawned object.
		/// </summary>
		public List<Item> Load(string gameClass, long level)
		{
			var data = JsonUtility.FromJson<LevelList>(Resources.Load<TextAsset>("Levels/" + gameClass).text).levels[level - 1];
			Metadata = data.metadata;
			var items = new List<Item>();
			foreach (var itemData in data.items)
			{
				var item = Instantiate(Resources.Load<GameObject>("Items/" + itemData.name)).GetComponent<Item>();
				item.name = itemData.name;
				item.transform.position = itemData.position;
				item.Deserialize(itemData.data);
				AppController.Instance.RegisterSpawnedObject(item.gameObject);
				items.Add(item);
			}
			return items;
		}

		public void StartSimulation()
		{
			IsSimulated = true;
			GameController.Instance.TimeRemaining = GameController.Instance.simulationDuration;
			GameController.Instance.Flow.OnSimulationStarted();
		}

		[Serializable]
		private class LevelList
		{
			public LevelData[] levels;
		}

		[Serializable]
		private class LevelData
		{
			public LevelMetadata metadata;
			public ItemData[] items;
		}

		[Serializable]
		private class ItemData
		{
			public string name;
			public Vector3 position;
			public string data;
		}
	}

	[Serializable]
	public class LevelMetadata
	{
		/// <summary>
		/// The line that solves the level.
		/// </summary>
		public Vector2[] hint;
	}
}
