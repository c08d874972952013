using Five;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
	/// <summary>
	/// The home screen (scene "Main").
	/// </summary>
	public class MainController : SceneSingleton<MainController>
	{
		public TextMeshProUGUI objectsText;
		public RectTransform buttonPromo;
		public PanelCosmeticPromoBundle promoBundle;

		private void Start()
		{
			UpdateObjects();
			UpdatePromoVisibility();
		}

		public void LoadScene(string sceneName)
		{
			SceneManager.LoadScene(sceneName);
		}

		/// <summary>
		/// Shows the cosmetics in use.
		/// </summary>
		public void UpdateObjects()
		{
			objectsText.text = "glass: " + Cosmetics.GetUsedItem(Cosmetics.Type.Glass)
				+ ", water: " + Cosmetics.GetUsedItem(Cosmetics.Type.Water)
				+ ", pencil: " + Cosmetics.GetUsedItem(Cosmetics.Type.Pencil);
		}

		/// <summary>
		/// The promo button shows only while the promo bundle is not bought.
		/// </summary>
		public void UpdatePromoVisibility()
		{
			buttonPromo.gameObject.SetActive(!promoBundle.IsBought);
		}
	}
}
