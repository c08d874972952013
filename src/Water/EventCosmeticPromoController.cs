/*
 * Shows a cosmetic promo window in its own scene: Start punches its scale, Escape or Close unloads
 * sceneName, and a successful bundle purchase refreshes the main screen and closes the window.
 */
using DG.Tweening;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
	public class EventCosmeticPromoController : SceneSingleton<EventCosmeticPromoController>
	{
		public RectTransform window;
		public PanelCosmeticPromoBundle promoBundle;

		[Header("Created by Inspector")]
		public string sceneName;

		protected override void Awake()
		{
			base.Awake();

			// Hooked in Awake so it is in place before Start; a failed purchase leaves the window
			// open.
			promoBundle.onPurchase = (panel, success) =>
			{
				if (success)
				{
					MainController.Instance.UpdateObjects();
					MainController.Instance.UpdatePromoVisibility();
					Close();
				}
			};
		}

		private void Start()
		{
			window.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10).SetEase(Ease.OutBack);
		}

		private void Update()
		{
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				Close();
			}
		}

		public void Close()
		{
			SceneManager.UnloadSceneAsync(sceneName);
		}
	}
}
