/*
 * Every half second, enables the button and shows it fully when a rewarded ad is available or
 * forceEnabled is set; otherwise it disables the button and fades it to 35% opacity.
 */
using Five;
using Albeza;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
	[RequireComponent(typeof(CanvasGroup))]
	public class ButtonWatchAds : MonoBehaviour
	{
		[HideInInspector] public bool forceEnabled;

		private CanvasGroup canvasGroup;
		private Button button;

		private float rewardedAdCheckerInterval = 0.5f;
		private float rewardedAdCheckerCounter;

		private void Start()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			button = GetComponent<Button>();
		}

		private void OnEnable()
		{
			// Starting at the full interval makes the first Update refresh the state at once.
			rewardedAdCheckerCounter = rewardedAdCheckerInterval;
		}

		private void Update()
		{
			rewardedAdCheckerCounter += Time.deltaTime;
			if (rewardedAdCheckerCounter >= rewardedAdCheckerInterval)
			{
				rewardedAdCheckerCounter -= rewardedAdCheckerInterval;
				button.interactable = AlbezaController.Instance.IsRewardedAdAvailable || forceEnabled;
				canvasGroup.interactable = button.interactable;
				canvasGroup.alpha = canvasGroup.interactable ? 1 : 0.35f;
			}
		}
	}
}
