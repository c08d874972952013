using System;
using UnityEngine;

namespace Albeza
{
	/// <summary>
	/// Ads through the MAX SDK, input lock, haptics and saving.
	/// </summary>
	public class AlbezaController : Singleton<AlbezaController>
	{
		public bool verboseLog;

		[Header("Ad units")]
		public string rewardedAdUnitId;
		public string interstitialAdUnitId;

		public bool IsInputEnabled { get; private set; } = true;

		public bool IsRewardedAdAvailable
		{
			get { return MaxSdk.IsRewardedAdReady(rewardedAdUnitId); }
		}

		protected override void Awake()
		{
			base.Awake();
			MaxSdk.LoadRewardedAd(rewardedAdUnitId);
			MaxSdk.LoadInterstitial(interstitialAdUnitId);
		}

		/// <summary>
		/// onRewarded runs only when the ad was ready and was watched. The next ad is loaded after
		/// each show.
		/// </summary>
		public void ShowRewardedAd(Action onRewarded, string placement)
		{
			if (IsRewardedAdAvailable)
				AppsFlyerExtension.TrackViewRewardedVideo(placement);
			MaxSdk.ShowRewardedAd(rewardedAdUnitId, onRewarded);
			MaxSdk.LoadRewardedAd(rewardedAdUnitId);
		}

		public void ShowInterstitial(string placement)
		{
			AppsFlyerExtension.TrackViewInterstitial(placement);
			MaxSdk.ShowInterstitial(interstitialAdUnitId);
			MaxSdk.LoadInterstitial(interstitialAdUnitId);
		}

		public void DisableInput()
		{
			IsInputEnabled = false;
		}

		public void EnableInput()
		{
			IsInputEnabled = true;
		}

		public void TriggerTaptic(float intensity)
		{
			Handheld.Vibrate();
		}

		public void SaveProgress()
		{
			PlayerPrefs.Save();
		}
	}
}

namespace Albeza.Five
{
}
