using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Water.Flows.Views;
using Water.Items;
using Xunit;

// The tests share the engine's static state.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Water.Tests
{
	/// <summary>
	/// Each test starts on a fresh engine and an empty device, after the game's boot (once per
	/// process), and reads what the game writes.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		private readonly TextWriter console = Console.Out;
		private readonly StringWriter output = new StringWriter();
		private readonly HashSet<WaterDrop> fallen = new HashSet<WaterDrop>();

		protected GameTest()
		{
			Engine.Reset();
			PlayerPrefs.DeleteAll();
			Store.PaidForTests = false;
			GameController.showHintOnRetry = false;
			WinterFlowView.ResetRetryCounter();
			foreach (var (collection, name) in new[] { ("hint", "mode"), ("hint", "price"), ("hint", "hand"), ("skip", "mode") })
				RemoteVars.Add(collection, name, 0);
			_ = AppController.Instance;
			Console.SetOut(output);
		}

		public void Dispose()
		{
			Console.SetOut(console);
		}

		protected string[] Lines(string prefix)
		{
			return output.ToString().Split('\n').Where(l => l.StartsWith(prefix)).ToArray();
		}

		/// <summary>
		/// The JSON object on the last line written that starts with prefix.
		/// </summary>
		protected JsonElement LastJson(string prefix)
		{
			var line = Lines(prefix).Last();
			return JsonDocument.Parse(line.Substring(line.IndexOf('{'))).RootElement;
		}

		protected static void Step(int frames = 1, float deltaTime = 0.1f)
		{
			for (int i = 0; i < frames; i++)
				Engine.Step(deltaTime);
		}

		/// <summary>
		/// The Game scene as its scene file holds it, with the event's view.
		/// </summary>
		protected static void RegisterGame<TView>(string eventId) where TView : BaseFlowView
		{
			SceneManager.Register("Game", () =>
			{
				dynamic view = Engine.Build<TView>();
				view.eventId = eventId;
				view.buttonHintWatchAds.gameObject.AddComponent<Button>();
				Engine.Build<GameController>().view = view;
				Engine.Build<LevelController>();
				Engine.Build<DrawController>();
				Engine.Build<PanelCoins>();
				Engine.Build<PanelHints>();
			});
		}

		protected static TView LoadGame<TView>(string eventId, string gameClass, long level) where TView : BaseFlowView
		{
			RegisterGame<TView>(eventId);
			GameController.SetGameInfo(gameClass, level);
			SceneManager.LoadScene("Game");
			Step(2);
			return (TView)GameController.Instance.view;
		}

		protected static void DrawLine()
		{
			Input.mousePosition = new Vector3(-1, 2, 0);
			Input.SetMouseButton(0, true);
			Step();
			Input.mousePosition = new Vector3(1, 1, 0);
			Step();
			Input.SetMouseButton(0, false);
			Step();
		}

		/// <summary>
		/// The physics: each new drop falls into the level's glass.
		/// </summary>
		protected void Pour(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				var glass = UnityEngine.Object.FindObjectsOfType<Glass>().Single();
				foreach (var drop in UnityEngine.Object.FindObjectsOfType<WaterDrop>().Where(fallen.Add))
					glass.gameObject.SendMessage("OnTriggerEnter2D", drop.GetComponent<Collider2D>());
				Step();
			}
		}

		/// <summary>
		/// Draws, pours until the level completes, and lets the result screen play.
		/// </summary>
		protected void CompleteLevel()
		{
			DrawLine();
			for (int i = 0; i < 50 && !GameController.Instance.IsCompleted; i++)
				Pour(1);
			Assert.True(GameController.Instance.IsCompleted);
			Step(80);
		}
	}
}
