/*
 * Volume follows drops entering and leaving the trigger. The target comes from the level's JSON
 * item data and is written back the same way.
 */
using System;
using UnityEngine;

namespace Water.Items
{
	/// <summary>
	/// Counts the drops inside its trigger and smiles once it holds its target.
	/// </summary>
	public class Glass : Item
	{
		public Rigidbody2D rb;
		public int target;

		public int Volume { get; private set; }

		public bool IsSmiling
		{
			get { return Volume >= target; }
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			// Colliders without a WaterDrop, such as those of other items, are ignored.
			if (other.GetComponent<WaterDrop>() != null)
				Volume++;
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.GetComponent<WaterDrop>() != null)
				Volume--;
		}

		public override void Deserialize(string data)
		{
			// Empty or null data keeps the target set on the prefab.
			if (!string.IsNullOrEmpty(data))
			{
				target = JsonUtility.FromJson<Data>(data).target;
			}
		}

		public override string Serialize()
		{
			return JsonUtility.ToJson(new Data { target = target });
		}

		[Serializable]
		public struct Data
		{
			public int target;
		}
	}
}
