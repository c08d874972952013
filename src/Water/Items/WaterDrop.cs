/*
 * Counts live drops: each Awake adds one and each OnDestroy removes one.
 */
using UnityEngine;

namespace Water.Items
{
	public class WaterDrop : MonoBehaviour
	{
		/// <summary>
		/// Drops alive now.
		/// </summary>
		public static int Count { get; private set; }

		private void Awake()
		{
			Count++;
		}

		private void OnDestroy()
		{
			Count--;
		}
	}
}
