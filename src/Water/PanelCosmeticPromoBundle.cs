using System;
using UnityEngine;

namespace Water
{
	/// <summary>
	/// A bundle of one glass, one water and one pencil sold in the store.
	/// </summary>
	public class PanelCosmeticPromoBundle : MonoBehaviour
	{
		[Header("Created by Inspector")]
		public string productId;
		public string glassId;
		public string waterId;
		public string pencilId;

		public Action<PanelCosmeticPromoBundle, bool> onPurchase;

		/// <summary>
		/// Bought once all its items are unlocked.
		/// </summary>
		public bool IsBought
		{
			get
			{
				return Cosmetics.IsUnlocked(Cosmetics.Type.Glass, glassId)
					&& Cosmetics.IsUnlocked(Cosmetics.Type.Water, waterId)
					&& Cosmetics.IsUnlocked(Cosmetics.Type.Pencil, pencilId);
			}
		}

		/// <summary>
		/// The Buy button. When paid, the bundle's items are unlocked and put in use; onPurchase
		/// hears the outcome either way.
		/// </summary>
		public void Purchase()
		{
			Store.Purchase(productId, paid =>
			{
				if (paid)
				{
					Cosmetics.UnlockItem(Cosmetics.Type.Glass, glassId);
					Cosmetics.UseItem(Cosmetics.Type.Glass, glassId);
					Cosmetics.UnlockItem(Cosmetics.Type.Water, waterId);
					Cosmetics.UseItem(Cosmetics.Type.Water, waterId);
					Cosmetics.UnlockItem(Cosmetics.Type.Pencil, pencilId);
					Cosmetics.UseItem(Cosmetics.Type.Pencil, pencilId);
				}
				if (onPurchase != null)
					onPurchase(this, paid);
			});
		}
	}
}
