/*
 * Keeps the player's coin, hint and level counts in SecurePrefs and logs each balance change to
 * the Tracker. Each log holds the basic payload plus the change. Ad calls pass through to
 * AlbezaController, and the shop opens as an additive scene. Level objects are collected so that
 * one call can destroy them all. Awake sets the singleton first and boots the services only for
 * the first instance in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Albeza;
using Five.Module.Launcher;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
	/// <summary>
	/// The player's balances and level, ads, and the objects a level spawns. Its first Awake boots
	/// the game's services.
	/// </summary>
	public class AppController : Singleton<AppController>
	{
		private const string PrefsCoins = "coins";
		private const string PrefsHints = "hints";
		private const string PrefsLevel = "level";

		private static bool isBooted;
		private readonly List<GameObject> spawnedObjects = new List<GameObject>();

		public long Coins
		{
			get { return SecurePrefs.GetLong(PrefsCoins); }
		}

		public long Hints
		{
			get { return SecurePrefs.GetLong(PrefsHints); }
		}

		public long CurrentLevel
		{
			// A missing or zero level key reads 0, so the first level is 1. Any stored value below
			// 1 also reads as 1.
			get { return Math.Max(1, SecurePrefs.GetLong(PrefsLevel)); }
		}

		/// <summary>
		/// Once per process, since Events.Init throws on a second call.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// Later instances still become the singleton through base.Awake, but they skip the
			// boot.
			if (isBooted)
				return;
			isBooted = true;

			Events.Init();
			DDNAExtension.Init();
			AppsFlyerLauncher.Launch();
			// The callbacks read the balances on each call, so AppsFlyer gets the values current
			// at that time. Credits are given only for the coin and hint currency names.
			AppsFlyerExtension.Init(new AppsFlyerExtension.Config
			{
				paramSegmentClass = () => string.Empty,
				paramCompletedLevel = () => CurrentLevel.ToString(),
				paramTotalAchievementsUnlocked = () => string.Empty,
				paramCreditsRemaining = vcName => vcName == DDNAExtension.TxCoins ? Coins.ToString() : vcName == DDNAExtension.TxHints ? Hints.ToString() : string.Empty,
				paramSoftCurrencySpent = () => string.Empty,
				paramSoftCurrencyEarned = () => string.Empty,
				paramHardCurrencyEarned = () => string.Empty,
				paramHardCurrencySpent = () => string.Empty
			});
			// The tracker measures play time from the start.
			_ = Tracker.Instance;
		}

		/// <summary>
		/// A negative amount lowers the balance and is logged with its sign.
		/// </summary>
		public void AddCoins(long amount, string source, string item = null)
		{
			// The balance is written before logging, so the logged coins value already includes
			// the amount.
			SecurePrefs.AddLong(PrefsCoins, amount);
			LogBalance("player.coins", amount, source, item);
		}

		public void AddHints(long amount, string source)
		{
			SecurePrefs.AddLong(PrefsHints, amount);
			LogBalance("player.hints", amount, source, null);
		}

		public void LogPlayChallengeEvent()
		{
			Tracker.Instance.Log("player.playChallenge", Tracker.PayloadBasic());
		}

		public void OpenShop()
		{
			SceneManager.LoadScene("Shop", LoadSceneMode.Additive);
		}

		public void ShowRewardedAd(Action onRewarded, string placement)
		{
			AlbezaController.Instance.ShowRewardedAd(onRewarded, placement);
		}

		public void ShowInterstitialAd()
		{
			AlbezaController.Instance.ShowInterstitial("game");
		}

		public void RegisterSpawnedObject(GameObject obj)
		{
			spawnedObjects.Add(obj);
		}

		public void ClearSpawnedObjects()
		{
			// Each registered object is destroyed, then the list is emptied so the next level
			// starts a fresh list.
			spawnedObjects.ForEach(Destroy);
			spawnedObjects.Clear();
		}

		public void SaveLevelPreview(long level, Texture2D texture, string prefix)
		{
			// Writes prefix + level + ".png" in the persistent data folder. For example, prefix
			// "thumb_" and level 3 give thumb_3.png. An existing file is overwritten.
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, prefix + level + ".png"), texture.EncodeToPNG());
		}

		public static Dictionary<string, object> PayloadHint(int price)
		{
			return new Dictionary<string, object> { { "price", price } };
		}

		private void LogBalance(string eventName, long amount, string source, string item)
		{
			// This is merged after the basic payload, so AddCoins(10, "level") logs level, coins,
			// hints, amount 10 and source "level". Item is added only when given.
			var change = new Dictionary<string, object> { { "amount", amount }, { "source", source } };
			if (item != null)
				change["item"] = item;
			Tracker.Instance.Log(eventName, Tracker.PayloadBasic(), change);
		}
	}
}
