/*
 * Plays event levels through GameTest's LoadGame and CompleteLevel, then checks coins, panels,
 * cosmetics and tracked JSON lines. A Valentine level pays 25 coins and then locks the next level
 * behind a one-day timer, which a ready rewarded ad or the timer's end lifts. The last level of
 * each event grants that event's cosmetic set.
 */
using System;
using Albeza;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows.Views;
using Xunit;

namespace Water.Tests
{
	public class EventViewTests : GameTest
	{
		[Fact]
		public void ValentineLevel_PaysItsCoins_ThenWaitsADay_WhichOnlyAWatchedAdSkips()
		{
			var view = LoadGame<ValentineFlowView>("valentine2019", "ValentineFlow", 1);
			Assert.Equal("Level 1", view.levelText.text);

			CompleteLevel();
			Assert.Equal(25, AppController.Instance.Coins);
			Assert.True(view.panelNextLevel.gameObject.activeSelf);
			Assert.False(view.buttonNextLevel.gameObject.activeSelf);
			// Either text passes because the clock may cross a second boundary between finishing
			// the level and this read.
			Assert.Contains(view.panelNextLevelTimerText.text, new[] { "24:00:00", "23:59:59" });

			var readyAd = AlbezaController.Instance.rewardedAdUnitId;
			// With a random unit id no ad is ready, so NextLevel keeps the player on level 1. The
			// saved id is put back for the second try.
			AlbezaController.Instance.rewardedAdUnitId = Guid.NewGuid().ToString();
			view.NextLevel();
			Step(10);
			Assert.Equal(1, GameController.Instance.CurrentLevel);

			AlbezaController.Instance.rewardedAdUnitId = readyAd;
			view.NextLevel();
			Step(10);
			Assert.Equal(2, GameController.Instance.CurrentLevel);
			// A skip by ad clears the stored wait start to 0.
			Assert.Equal(0, Events.GetEvent("valentine2019").GetProgressLong("timestamp"));
		}

		[Fact]
		public void ValentineWait_EndsAfterADay_ThenNextNeedsNoAd()
		{
			var view = LoadGame<ValentineFlowView>("valentine2019", "ValentineFlow", 1);
			CompleteLevel();

			// Moves the wait's start back 86400 seconds, one day, in the same whole-second count,
			// so the next step finds the timer over.
			Events.GetEvent("valentine2019").SetProgressLong("timestamp", DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - 86400, false);
			Step();
			Assert.False(view.panelNextLevel.gameObject.activeSelf);
			Assert.True(view.buttonNextLevel.gameObject.activeSelf);
			Assert.Equal("00:00:00", view.panelNextLevelTimerText.text);

			// Once the wait is over, NextLevel advances without a ready ad.
			AlbezaController.Instance.rewardedAdUnitId = Guid.NewGuid().ToString();
			view.NextLevel();
			Step(10);
			Assert.Equal(2, GameController.Instance.CurrentLevel);
		}

		[Fact]
		public void ValentineLastLevel_GivesTheCupidCosmetics_AndTracksHints()
		{
			var view = LoadGame<ValentineFlowView>("valentine2019", "ValentineFlow", 14);
			// A hint is granted first so ShowHint has one to use and logs the hintUsed event.
			AppController.Instance.AddHints(1, "test");
			view.ShowHint();
			var hint = LastJson("DDNA ");
			Assert.Equal("hintUsed", hint.GetProperty("eventName").GetString());
			// The level id joins the game class and the level number with an underscore:
			// ValentineFlow and 14 give ValentineFlow_14.
			Assert.Equal("ValentineFlow_14", hint.GetProperty("eventParams").GetProperty("levelID").GetString());

			CompleteLevel();
			Assert.True(view.rewardGrandPrize.gameObject.activeSelf);
			Assert.False(view.rewardText.gameObject.activeSelf);
			Assert.True(view.buttonOk.gameObject.activeSelf);
			Assert.Equal("glass-cupid", Cosmetics.GetUsedItem(Cosmetics.Type.Glass));
			Assert.Equal("pencil-cupid", Cosmetics.GetUsedItem(Cosmetics.Type.Pencil));
			Assert.True(Cosmetics.IsUnlocked(Cosmetics.Type.Water, "water-cupid"));
		}

		[Fact]
		public void EasterLastLevel_GivesTheChickenCosmetics_AndAnAdTakesThePlayerHome()
		{
			// Main is registered because the ad after the last Easter level returns the player to
			// the Main scene.
			SceneManager.Register("Main", () => Engine.Build<MainController>());
			var view = LoadGame<EasterFlowView>("easter2019", "ValentineFlow", 14);

			CompleteLevel();
			Assert.True(view.rewardGrandPrize.gameObject.activeSelf);
			Assert.Equal("water-chicken", Cosmetics.GetUsedItem(Cosmetics.Type.Water));
			Assert.Equal(1f, Events.GetProgress("easter2019", "level"));

			view.NextLevel();
			Step(5);
			Assert.Equal("easter2019", LastJson("AppsFlyer trackRichEvent af_view_reward").GetProperty("param_10").GetString());
			Assert.NotNull(MainController.Instance);
			Assert.Equal("glass: glass-chicken, water: water-chicken, pencil: pencil-chicken", MainController.Instance.objectsText.text);
		}

		[Fact]
		public void EasterLevel_PaysItsCoins_AndNextLoadsTheNextLevel()
		{
			var view = LoadGame<EasterFlowView>("easter2019", "ValentineFlow", 13);
			Assert.Equal("Level 13", view.levelText.text);

			CompleteLevel();
			Assert.Equal("25", view.rewardText.text);
			Assert.Equal(25, AppController.Instance.Coins);

			view.NextLevel();
			Step(10);
			// Next on level 13 loads level 14 of the same game class.
			Assert.Equal("ValentineFlow_14", GameController.Instance.LevelID);
		}
	}
}
