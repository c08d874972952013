/*
 * Builds AppsFlyer rich-event payloads for retention, playtime, session, achievement, progression,
 * currency, purchase and ad milestones, and sends them through TrackEvent. Game-specific values
 * such as level, segment and currency totals come from the Config delegates given to Init. The
 * default Config returns empty strings, and AddParam drops empty values, so those keys are left
 * out until Init is called. Init also starts a coroutine on AlbezaController.Instance that polls
 * active playtime and fires each playtime milestone event once it is first crossed. The public
 * event methods send through TrackEvent, which forwards only after AppsFlyerLauncher reports
 * launch; the receipt-validating TrackIAP overload is the exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Albeza.Five;

using Five.Module.Launcher;

using UnityEngine;

namespace Albeza
{
	public static class AppsFlyerExtension
	{
		/// <summary>
		/// Delegates are called each time an event is built, so every payload shows the game state
		/// at that moment rather than values captured at Init. Each delegate must be non-null once
		/// passed to Init, because the event methods call them without a check. A delegate that
		/// returns null or empty leaves its parameter out.
		/// </summary>
		public struct Config
		{
			public Func<string> paramSegmentClass;
			public Func<string> paramCompletedLevel;
			public Func<string> paramTotalAchievementsUnlocked;
			/// <summary>
			/// Receives the virtualCurrencyName argument of the calling event method, which may
			/// itself be null or empty, and its result becomes credits_remaining.
			/// </summary>
			public Func<string, string> paramCreditsRemaining;				// add vc name to param
			public Func<string> paramSoftCurrencySpent;
			public Func<string> paramSoftCurrencyEarned;
			public Func<string> paramHardCurrencyEarned;
			public Func<string> paramHardCurrencySpent;
		}

		/// <summary>
		/// SecurePrefs key that holds the highest playtime milestone already reported, in minutes:
		/// 5, 30, 60, 120 or 180.
		/// </summary>
		private const string PrefsPlaytime = "afx:playtime";

		/// <summary>
		/// Default used until Init replaces it. Every delegate returns an empty string, so AddParam
		/// omits all config-derived keys and events still send without throwing.
		/// </summary>
		private static Config config = new Config()
		{
			paramSegmentClass = () => { return string.Empty; },
			paramCompletedLevel = () => { return string.Empty; },
			paramTotalAchievementsUnlocked = () => { return string.Empty; },
			paramCreditsRemaining = (string vcName) => { return string.Empty; },	// Add vc name
			paramSoftCurrencySpent = () => { return string.Empty; },
			paramSoftCurrencyEarned = () => { return string.Empty; },
			paramHardCurrencyEarned = () => { return string.Empty; },
			paramHardCurrencySpent = () => { return string.Empty; }
		};

		/// <summary>
		/// Whole days of Tracker.PlayTimeTotal, treated as ticks. Integer division truncates, so 36
		/// hours of ticks gives 1, and anything under 24 hours gives 0.
		/// </summary>
		private static long DaysInstalled { get { return Tracker.PlayTimeTotal / TimeSpan.TicksPerDay; } }

		/// <summary>
		/// Replaces the whole Config, so any delegate not set in the passed struct is null rather
		/// than falling back to the default. Requires AlbezaController.Instance to exist, because
		/// the playtime coroutine is started on it. Each call starts another coroutine.
		/// </summary>
		public static void Init(Config config)
		{
			AppsFlyerExtension.config = config;

			AlbezaController.Instance.StartCoroutine(PlaytimeCoroutine());
		}

		/// <summary>
		/// Config is a struct, so the caller gets a copy. Changing its fields has no effect until
		/// it is passed back through Init.
		/// </summary>
		public static Config GetCurrentConfig()
		{
			return config;
		}



		/// <summary>
		/// Never exits on its own; it runs until Unity stops the coroutine on its host.
		/// </summary>
		private static IEnumerator PlaytimeCoroutine()
		{
			while (true)
			{
				// Check every 10 seconds...
				yield return Wait.For(10.0f);

				// Read once per pass, so several milestones can fire together. With a stored value
				// below 5 and 35 active minutes, both the 5- and 30-minute events fire, and the
				// stored value ends at 30.
				long lastPlaytime = SecurePrefs.GetLong(PrefsPlaytime);
				// Integer division gives whole active minutes, so 4 minutes 59 seconds counts as 4
				// and does not yet reach the 5-minute milestone.
				long playtimeActive = Tracker.PlayTimeActive / TimeSpan.TicksPerMinute;

				// Each milestone fires only while the stored value is below it, and writing the
				// milestone afterwards stops it from firing again on later passes. The checks run
				// in ascending order, so the last write in a pass is the highest milestone
				// crossed.
				if (lastPlaytime < 5 && playtimeActive >= 5)
				{
					TrackPlayTime5Minutes();

					SecurePrefs.SetLong(PrefsPlaytime, 5);
				}

				if (lastPlaytime < 30 && playtimeActive >= 30)
				{
					TrackPlayTime30Minutes();

					SecurePrefs.SetLong(PrefsPlaytime, 30);
				}

				if (lastPlaytime < 60 && playtimeActive >= 60)
				{
					TrackPlayTime60Minutes();

					SecurePrefs.SetLong(PrefsPlaytime, 60);
				}

				if (lastPlaytime < 120 && playtimeActive >= 120)
				{
					TrackPlayTime120Minutes();

					SecurePrefs.SetLong(PrefsPlaytime, 120);
				}

				if (lastPlaytime < 180 && playtimeActive >= 180)
				{
					TrackPlayTime180Minutes();

					SecurePrefs.SetLong(PrefsPlaytime, 180);
				}
			}
		}

		/// <summary>
		/// Skips null or empty values, so callers can pass unset config results straight in. A
		/// repeated name overwrites the earlier value instead of throwing as Dictionary.Add would.
		/// </summary>
		public static void AddParam(Dictionary<string, string> d, string name, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			d[name] = value;
		}

        /// <summary>
        /// Sends the event with an empty parameter dictionary. The 3-, 7-, 14-, 21- and 30-day
        /// variants below do the same under their own event names.
        /// </summary>
        public static void TrackRetained1Day()
        {
            var d = new Dictionary<string, string>();

            TrackEvent("af_day_1_retained", d);
        }
        
        
        public static void TrackRetained3Day()
        {
            var d = new Dictionary<string, string>();

            TrackEvent("af_day_3_retained", d);
        }
        
        public static void TrackRetained7Day()
        {
            var d = new Dictionary<string, string>();

            TrackEvent("af_day_7_retained", d);
        }
        
        public static void TrackRetained14Day()
        {
            var d = new Dictionary<string, string>();

            TrackEvent("af_day_14_retained", d);
        }
        
        public static void TrackRetained21Day()
        {
            var d = new Dictionary<string, string>();

            TrackEvent("af_day_21_retained", d);
        }
        
        public static void TrackRetained30Day()
        {
            var d = new Dictionary<string, string>();

            TrackEvent("af_day_30_retained", d);
        }
        
        /// <summary>
        /// Unlike the fixed-day events, carries current state: level, days, currency totals and
        /// achievement count.
        /// </summary>
        public static void TrackRetainedDay()
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_level", config.paramCompletedLevel());
            // DaysInstalled.ToString() is never empty, so param_2 is always present, even as "0".
            // For example, 50 hours of total play time in ticks gives "2".
            AddParam(d, "param_2", DaysInstalled.ToString());
            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());
            AddParam(d, "param_9", config.paramTotalAchievementsUnlocked());

            TrackEvent("af_days_retained", d);
        }

        /// <summary>
        /// Shared payload for the four numbered achievement events. A null or empty description
        /// leaves af_description out.
        /// </summary>
        private static void TrackAchievement(string eventName, string description)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "af_description", description);
            AddParam(d, "param_4", config.paramSegmentClass());
            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());

            TrackEvent(eventName, d);
        }
        public static void TrackAchievement1(string description)
        {
            TrackAchievement("af_achievement_1", description);
        }
        public static void TrackAchievement3(string description)
        {
            TrackAchievement("af_achievement_3", description);
        }
        public static void TrackAchievement6(string description)
        {
            TrackAchievement("af_achievement_6", description);
        }
        public static void TrackAchievement9(string description)
        {
            TrackAchievement("af_achievement_9", description);
        }

        /// <summary>
        /// Unlike the numbered achievement events, takes the achievement identifier as param_9 and
        /// reports credits for the given currency. credits_remaining is computed from the same
        /// virtualCurrencyName the caller passes, even when that name is empty.
        /// </summary>
        public static void TrackAchievementUnlocked(string description, string virtualCurrencyName, string creditsEarned, string achievement)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_description", description);
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);
            AddParam(d, "credits_earned", creditsEarned);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "param_4", config.paramSegmentClass());
            AddParam(d, "param_9", achievement);

            TrackEvent("af_achievement_unlocked", d);
        }

        
        /// <summary>
        /// Common payload for the playtime milestones. The public wrappers below can also be called
        /// directly, and doing so does not update the stored milestone that PlaytimeCoroutine
        /// checks.
        /// </summary>
        private static void TrackPlayTime(string eventName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "param_4", config.paramSegmentClass());
            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());
            
            TrackEvent(eventName, d);
        }
        public static void TrackPlayTime5Minutes()
        {
            TrackPlayTime("af_playtime_5minutes");
        }
        public static void TrackPlayTime30Minutes()
        {
            TrackPlayTime("af_playtime_30minutes");
        }
        public static void TrackPlayTime60Minutes()
        {
            TrackPlayTime("af_playtime_60minutes");
        }
        public static void TrackPlayTime120Minutes()
        {
            TrackPlayTime("af_playtime_120minutes");
        }
        public static void TrackPlayTime180Minutes()
        {
            TrackPlayTime("af_playtime_180minutes");
        }

        /// <summary>
        /// Same parameter set as TrackPlayTime, under session event names. Nothing in this class
        /// counts sessions, so callers decide when each one fires.
        /// </summary>
        private static void TrackSessions(string eventName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "param_4", config.paramSegmentClass());
            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());
            
            TrackEvent(eventName, d);
        }
        public static void TrackSessions1()
        {
            TrackSessions("af_playsession_1");
        }
        public static void TrackSessions10()
        {
            TrackSessions("af_playsession_10");
        }
        public static void TrackSessions25()
        {
            TrackSessions("af_playsession_25");
        }
        public static void TrackSessions50()
        {
            TrackSessions("af_playsession_50");
        }
        public static void TrackSessions100()
        {
            TrackSessions("af_playsession_100");
        }
        
        /// <summary>
        /// Every argument is already a string and is sent as given, and empty ones are dropped by
        /// AddParam. credits_remaining comes from the config delegate, not from creditsEarned.
        /// </summary>
        public static void TrackLevelAttempt(string level, string isSuccess, string score, string totalAttempts, string virtualCurrencyName, string creditsEarned)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_level", level);
            AddParam(d, "af_success", isSuccess);
            AddParam(d, "af_score", score);
            AddParam(d, "param_1", totalAttempts);
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);
            AddParam(d, "credits_earned", creditsEarned);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "param_4", config.paramSegmentClass());
            
            TrackEvent("af_level_attempt", d);
        }

        /// <summary>
        /// Sent as af_tutorial_completion whatever isSuccess holds, so a failed attempt is told
        /// apart only by af_success.
        /// </summary>
        public static void TrackTutorial(string isSuccess, string content, string virtualCurrencyName, string creditsEarned, string totalAttempts)
        {
            var d = new Dictionary<string, string>();
            
            AddParam(d, "af_success", isSuccess);
            AddParam(d, "af_content", content);
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);
            AddParam(d, "credits_earned", creditsEarned);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "param_1", totalAttempts);
            AddParam(d, "param_4", config.paramSegmentClass());
            
            TrackEvent("af_tutorial_completion", d);
        }
        /// <summary>
        /// Item, character and tower upgrades build identical payloads and differ only in event
        /// name.
        /// </summary>
        public static void TrackItemUpgrade(string content, string creditsUsed, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_content", content);
            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "credits_used", creditsUsed);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);
            AddParam(d, "param_4", config.paramSegmentClass());

            TrackEvent("af_item_upgrade", d);
        }
        public static void TrackCharacterUpgrade(string content, string creditsUsed, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_content", content);
            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "credits_used", creditsUsed);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);
            AddParam(d, "param_4", config.paramSegmentClass());

            TrackEvent("af_character_upgrade", d);
        }
        public static void TrackTowerUpgrade(string content, string creditsUsed, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_content", content);
            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "credits_used", creditsUsed);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);
            AddParam(d, "param_4", config.paramSegmentClass());

            TrackEvent("af_tower_upgrade", d);
        }
        public static void TrackDailyAward(string creditsEarned, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "credits_earned", creditsEarned);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "param_4", config.paramSegmentClass());
            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());
            
            TrackEvent("af_daily_award_collect", d);
        }
        /// <summary>
        /// Sends credits_remaining but not af_virtual_currency_name, so virtualCurrencyName here
        /// only feeds the config delegate.
        /// </summary>
        public static void TrackHintUsage(string level, string score, string totalAttempts, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_level", level);
            AddParam(d, "af_score", score);
            AddParam(d, "param_1", totalAttempts);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));

            TrackEvent("af_hint_usage", d);
        }
        /// <summary>
        /// Tracked under the event name af_spent_credits, with the spend plus the four currency
        /// totals from config.
        /// </summary>
        public static void TrackCurrencyUsage(string content, string creditsUsed, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_content", content);
            AddParam(d, "credits_used", creditsUsed);
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "af_level", config.paramCompletedLevel());
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);
            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());

            TrackEvent("af_spent_credits", d);
        }
        /// <summary>
        /// Receipt-validating overload. The payload goes to AppsFlyer.validateReceipt instead of
        /// TrackEvent, so no af_purchase rich event is sent here and the
        /// AppsFlyerLauncher.IsLaunched check is not applied. The af_purchase name appears only in
        /// the local verbose log.
        /// </summary>
        public static void TrackIAP(
            string publicKey, string purchaseData, string signature,
            string productId, string price, string quantity, string currency,
            string orderId, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();
            
            // price fills both af_revenue and af_price unchanged, and quantity is not multiplied
            // in: price "1.99" with quantity "3" still reports revenue "1.99".
            AddParam(d, "af_revenue", price);
            AddParam(d, "af_content", productId);
            AddParam(d, "af_price", price);
            AddParam(d, "af_quantity", quantity);
            AddParam(d, "af_currency", currency);
            AddParam(d, "af_order_id", orderId);

            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);

            AppsFlyer.validateReceipt(publicKey, purchaseData, signature, price, currency, d);

            LogEvent("af_purchase", d);
        }

        /// <summary>
        /// Overload without receipt data. The same payload goes through TrackEvent and is tracked
        /// as af_purchase once AppsFlyer is launched.
        /// </summary>
        public static void TrackIAP(
            string productId, string price, string quantity, string currency,
            string orderId, string virtualCurrencyName)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_revenue", price);
            AddParam(d, "af_content", productId);
            AddParam(d, "af_price", price);
            AddParam(d, "af_quantity", quantity);
            AddParam(d, "af_currency", currency);
            AddParam(d, "af_order_id", orderId);

            AddParam(d, "param_5", config.paramSoftCurrencyEarned());
            AddParam(d, "param_6", config.paramHardCurrencyEarned());
            AddParam(d, "param_7", config.paramSoftCurrencySpent());
            AddParam(d, "param_8", config.paramHardCurrencySpent());
            AddParam(d, "credits_remaining", config.paramCreditsRemaining(virtualCurrencyName));
            AddParam(d, "af_virtual_currency_name", virtualCurrencyName);

            TrackEvent("af_purchase", d);
        }

        /// <summary>
        /// Each ad event carries only the placement as param_10, so an empty placement sends the
        /// event with no parameters.
        /// </summary>
        public static void TrackViewBanner(string placement)
        {
            var d = new Dictionary<string, string>();
            AddParam(d, "param_10", placement);
            TrackEvent("af_view_banner", d);
        }
        public static void TrackViewInterstitial(string placement)
        {
            var d = new Dictionary<string, string>();
            AddParam(d, "param_10", placement);
            TrackEvent("af_view_inter", d);
        }
        public static void TrackViewRewardedVideo(string placement)
        {
            var d = new Dictionary<string, string>();
            AddParam(d, "param_10", placement);
            TrackEvent("af_view_reward", d);
        }
        public static void TrackClickBanner(string placement)
        {
            var d = new Dictionary<string, string>();
            AddParam(d, "param_10", placement);
            TrackEvent("af_click_banner", d);
        }
        public static void TrackClickInterstitial(string placement)
        {
            var d = new Dictionary<string, string>();
            AddParam(d, "param_10", placement);
            TrackEvent("af_click_inter", d);
        }
        public static void TrackClickRewardedVideo(string placement)
        {
            var d = new Dictionary<string, string>();
            AddParam(d, "param_10", placement);
            TrackEvent("af_click_reward", d);
        }

        /// <summary>
        /// param_2 is DaysInstalled, the same whole-day figure used by TrackRetainedDay, and is
        /// always present.
        /// </summary>
        public static void TrackInvite(string description, string totalAttempts)
        {
            var d = new Dictionary<string, string>();

            AddParam(d, "af_description", description);
            AddParam(d, "param_1", totalAttempts);
            AddParam(d, "param_2", DaysInstalled.ToString());

            TrackEvent("af_invite", d);
        }

        /// <summary>
        /// Forwards only when AppsFlyerLauncher.IsLaunched is true, so events raised before launch
        /// are not sent, and nothing here retries them. The unbraced if covers just the
        /// trackRichEvent call, so logging happens either way.
        /// </summary>
        public static void TrackEvent(string eventName, Dictionary<string, string> p)
		{
			if(AppsFlyerLauncher.IsLaunched)
            AppsFlyer.trackRichEvent(eventName, p);

			LogEvent(eventName, p);
		}

		/// <summary>
		/// Prints only when verboseLog is set on AlbezaController.Instance: first a header line
		/// with the event name, then one "key = value" line per parameter. An empty dictionary
		/// prints only the header.
		/// </summary>
		private static void LogEvent(string eventName, Dictionary<string, string> p)
		{
			if (AlbezaController.Instance.verboseLog)
			{
				Debug.Log("AppsFlyer.trackRichEvent " + eventName);
				StringBuilder logStr = new StringBuilder();
				foreach (var pair in p)
				{
					logStr.AppendLine(pair.Key + " = " + pair.Value);
				}
				if (logStr.Length > 0)
				{
					Debug.Log(logStr.ToString());
				}
			}
		}
	}
}
