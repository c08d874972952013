using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Water;

namespace Albeza
{
	/// <summary>
	/// Game analytics. Each event is written as one JSON line, which stands for the upload. It also
	/// measures play time.
	/// </summary>
	public class Tracker : Singleton<Tracker>
	{
		private const string PrefsFirstLaunch = "tracker_first_launch";
		private const string PrefsPlayTime = "tracker_play_time";

		public static bool IsReady { get; private set; }

		/// <summary>
		/// Ticks since the first launch on this device.
		/// </summary>
		public static long PlayTimeTotal
		{
			get { return DateTime.UtcNow.Ticks - SecurePrefs.GetLong(PrefsFirstLaunch); }
		}

		/// <summary>
		/// Ticks of play, summed frame by frame.
		/// </summary>
		public static long PlayTimeActive
		{
			get { return SecurePrefs.GetLong(PrefsPlayTime); }
		}

		protected override void Awake()
		{
			base.Awake();
			if (!PlayerPrefs.HasKey(PrefsFirstLaunch))
				SecurePrefs.SetLong(PrefsFirstLaunch, DateTime.UtcNow.Ticks);
			IsReady = true;
		}

		private void Update()
		{
			SecurePrefs.AddLong(PrefsPlayTime, (long)(Time.deltaTime * TimeSpan.TicksPerSecond));
		}

		/// <summary>
		/// The payloads are merged into one; a later key overwrites an earlier one.
		/// </summary>
		public void Log(string eventName, params Dictionary<string, object>[] payloads)
		{
			var merged = payloads.SelectMany(p => p).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
			Debug.Log("Tracker " + eventName + " " + JsonSerializer.Serialize(merged));
		}

		public void UpdateUserProperties()
		{
			Log("user", PayloadBasic());
		}

		public static Dictionary<string, object> PayloadBasic()
		{
			return new Dictionary<string, object>
			{
				{ "level", AppController.Instance.CurrentLevel },
				{ "coins", AppController.Instance.Coins },
				{ "hints", AppController.Instance.Hints }
			};
		}
	}
}
