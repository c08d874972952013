using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Water
{
	/// <summary>
	/// An icon showing "+amount" flies to the balance panel; the panel shows the new balance when
	/// it lands.
	/// </summary>
	public class CurrencyEffectController : Singleton<CurrencyEffectController>
	{
		private const float FlightDuration = 0.6f;

		public void SpawnCoins(long amount, Vector3 from, PanelCoins panel)
		{
			Spawn("Coins", amount, from, panel.transform, panel.UpdateBalance);
		}

		public void SpawnHints(long amount, Vector3 from, PanelHints panel)
		{
			Spawn("Hints", amount, from, panel.transform, panel.UpdateBalance);
		}

		private void Spawn(string currency, long amount, Vector3 from, Transform to, Action onLanded)
		{
			var icon = new GameObject(currency + "Effect");
			icon.AddComponent<TextMeshProUGUI>().text = "+" + amount;
			icon.transform.position = from;
			icon.transform.DOMove(to.position, FlightDuration).OnComplete(() =>
			{
				Destroy(icon);
				onLanded();
			});
		}
	}
}
