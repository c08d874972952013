/*
 * Exercises the winter-event flow view through the GameTest helpers. Each fact loads a level with
 * LoadGame, drives play with CompleteLevel, DrawLine, Retry and Step, then checks the view's
 * widgets, the controller singletons, event progress, saved counters and logged lines. RemoteVars
 * entries, added before or during a test, change how a hint is paid for and when the tutorial hand
 * appears. Steps are advanced after button calls so that scene changes and UI refreshes land
 * before the asserts.
 */
using System;
using Albeza;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows.Views;
using Xunit;

namespace Water.Tests
{
	public class WinterViewTests : GameTest
	{
		[Fact]
		public void WinterLevel_CompletesWithEventProgressAndItsReward_ThenNextPlaysTheNextLevel()
		{
			var view = LoadGame<WinterFlowView>("winter2018", "WinterFlow", 3);
			Assert.Equal("Level 3", view.levelText.text);

			CompleteLevel();
			Assert.Equal(1f, Events.GetProgress("winter2018", "level"));
			Assert.True(view.panelResult.gameObject.activeSelf);
			Assert.True(view.rewardHint.gameObject.activeSelf);
			Assert.Equal("2", view.rewardText.text);
			Assert.Equal(Vector3.one, view.buttonNextLevel.localScale);
			Assert.False(view.buttonOk.gameObject.activeSelf);

			// The loaded level was 3, so the next level loads as "WinterFlow_4"; the 25 steps give
			// the scene switch time to finish.
			view.NextLevel();
			Step(25);
			Assert.Equal(2, AppController.Instance.Hints);
			Assert.Equal("WinterFlow_4", GameController.Instance.LevelID);
			Assert.Equal("2", PanelHints.Instance.balanceText.text);
		}

		[Fact]
		public void WinterLastLevel_PaysCoins_AndGoesHomeWithTheEventCompleted()
		{
			SceneManager.Register("Main", () => Engine.Build<MainController>());
			// Nine prior steps of progress plus completing level 10 make the event count as
			// completed, which sends the player home rather than on to another level.
			Events.IncrementProgress("winter2018", "level", 9, true);
			var view = LoadGame<WinterFlowView>("winter2018", "WinterFlow", 10);

			CompleteLevel();
			Assert.True(view.buttonOk.gameObject.activeSelf);
			view.NextLevel();
			Step(20);

			Assert.Equal(40, AppController.Instance.Coins);
			Assert.NotNull(MainController.Instance);
			Assert.Null(GameController.Instance);
			Assert.True(Events.IsCompleted("winter2018"));
		}

		[Fact]
		public void Hint_IsPaidWithAHintFirst_ThenWithCoins_ElseOpensTheShop_AndIsGivenOncePerLevel()
		{
			var view = LoadGame<WinterFlowView>("winter2018", "WinterFlow", 1);
			AppController.Instance.AddHints(1, "test");
			Step();
			Assert.True(view.buttonHintInventory.gameObject.activeSelf);
			Assert.True(view.buttonHintWatchAds.forceEnabled);

			view.ShowHint();
			Assert.Equal(0, AppController.Instance.Hints);
			Assert.True(DrawController.Instance.IsHintShown);
			view.ShowHint();
			Assert.Single(Lines("MNPopup Hint: The hint for this level is already shown."));

			DrawController.Instance.ClearHints();
			RemoteVars.Add("hint", "price", 30);
			AppController.Instance.AddCoins(20, "test");
			Step();
			Assert.True(view.buttonHintBuy.gameObject.activeSelf);
			// With a price of 30 and only 20 coins, the shop is opened instead. No Shop scene is
			// registered here, so the attempt is only logged and no coins are spent.
			view.ShowHint();
			Step();
			Assert.Single(Lines("Scene Shop is not registered"));
			Assert.False(DrawController.Instance.IsHintShown);
			Assert.Equal(20, AppController.Instance.Coins);

			AppController.Instance.AddCoins(20, "test");
			// Coins are now 20 + 20 = 40, and paying the price of 30 leaves 10.
			view.ShowHint();
			Assert.Equal(10, AppController.Instance.Coins);
			Assert.Equal(30, LastJson("Tracker player.useHint").GetProperty("price").GetInt32());

			RemoteVars.Add("skip", "mode", 2);
			// The level's hint was given just above, so with skip mode 2 set, exactly one popup
			// line is expected.
			view.ShowHint();
			Assert.Single(Lines("MNPopup"));
		}

		[Fact]
		public void Hint_InVideoMode_IsGivenForAWatchedAd_AndEveryOfferIsCounted()
		{
			RemoteVars.Add("hint", "mode", 1);
			var view = LoadGame<WinterFlowView>("winter2018", "WinterFlow", 1);
			Step();
			Assert.True(view.buttonHintVideo.gameObject.activeSelf);

			view.ShowHint();
			Assert.True(DrawController.Instance.IsHintShown);

			DrawController.Instance.ClearHints();
			// Once an ad unit id is set, the hint is no longer granted straight away. The saved
			// counters then show two offers pushed but only one watch.
			AlbezaController.Instance.rewardedAdUnitId = Guid.NewGuid().ToString();
			view.ShowHint();
			Assert.False(DrawController.Instance.IsHintShown);
			Assert.Equal(2, SecurePrefs.GetLong("tracker_hint_push"));
			Assert.Equal(1, SecurePrefs.GetLong("tracker_hint_watch"));
		}

		[Fact]
		public void Hint_WithoutTheLevelsMetadata_ShowsAnError()
		{
			// Only the level and draw controllers exist and no level is loaded, so the hint
			// request has no level data and reports an error.
			Engine.Build<LevelController>();
			Engine.Build<DrawController>();

			Engine.Build<WinterFlowView>().ShowHint();

			Assert.Single(Lines("MNPopup Error: Something went wrong."));
		}

		[Fact]
		public void Countdown_ShowsTheLastSeconds_AndTheHandPointsAtTheHintAfterTwoRetries()
		{
			RemoteVars.Add("hint", "hand", 5);
			var view = LoadGame<WinterFlowView>("winter2018", "WinterFlow", 1);
			Assert.False(view.panelTimer.gameObject.activeSelf);
			Assert.False(view.tutorialHandHint.gameObject.activeSelf);
			// A 2.5-second simulation shows "3" on the countdown after one step.
			GameController.Instance.simulationDuration = 2.5f;
			DrawLine();
			Step();
			Assert.True(view.panelTimer.gameObject.activeSelf);
			Assert.Equal("3", view.panelTimerText.text);

			UnityEngine.Object.FindObjectsOfType<Items.Glass>()[0].rb.simulated = false;
			Step();
			view.Retry();
			Step(5);

			// retryCount is static, so it keeps counting across the view instance that the retry
			// rebuilds.
			Assert.Equal(2, WinterFlowView.retryCount);
			Assert.True(((WinterFlowView)GameController.Instance.view).tutorialHandHint.gameObject.activeSelf);
		}
	}
}
