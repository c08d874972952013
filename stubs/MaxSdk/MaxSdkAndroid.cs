// Stand-in for the MAX ad SDK (AppLovin): ads are "loaded" at once and ready until shown; no ad network.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaxSdkBase
{
	/// <summary>
	/// The object that receives the SDK's callbacks while it lives.
	/// </summary>
	public static GameObject CallbacksObject { get; private set; }

	protected static void InitCallbacks()
	{
		if (CallbacksObject == null)
			CallbacksObject = new GameObject("MaxSdkCallbacks");
	}
}

public class MaxSdkAndroid : MaxSdkBase
{
	private static readonly HashSet<string> loadedAds = new HashSet<string>();

	static MaxSdkAndroid()
	{
		InitCallbacks();
	}

	public static void LoadRewardedAd(string adUnitIdentifier)
	{
		loadedAds.Add(adUnitIdentifier);
	}

	public static bool IsRewardedAdReady(string adUnitIdentifier)
	{
		return loadedAds.Contains(adUnitIdentifier);
	}

	/// <summary>
	/// A ready ad is shown, stops being ready and grants its reward; one that is not ready grants nothing.
	/// </summary>
	public static void ShowRewardedAd(string adUnitIdentifier, Action onRewarded)
	{
		if (!loadedAds.Remove(adUnitIdentifier))
			return;
		Debug.Log("MAX rewarded ad shown: " + adUnitIdentifier);
		onRewarded();
	}

	public static void LoadInterstitial(string adUnitIdentifier)
	{
		loadedAds.Add("interstitial:" + adUnitIdentifier);
	}

	public static void ShowInterstitial(string adUnitIdentifier)
	{
		if (loadedAds.Remove("interstitial:" + adUnitIdentifier))
			Debug.Log("MAX interstitial shown: " + adUnitIdentifier);
	}
}
