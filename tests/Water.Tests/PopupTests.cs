/*
 * Runs event popups as additive scenes over Main. The challenge popup starts the event's next
 * level in the Game scene and closes on Play or Escape. The cosmetic promo unlocks its bundle only
 * once the store reports payment. The watch-ads button rechecks ad readiness on a half-second
 * beat. Each scene is registered with a builder that sets the fields its scene file would hold.
 */
using Albeza;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Water.Flows.Views;
using Xunit;

namespace Water.Tests
{
	public class PopupTests : GameTest
	{
		private static void RegisterPopup()
		{
			SceneManager.Register("Popup", () =>
			{
				var popup = Engine.Build<EventChallengeController>();
				popup.eventId = "winter2018";
				popup.gameClass = "WinterFlow";
				popup.sceneName = "Popup";
			});
		}

		[Fact]
		public void ChallengePlay_StartsTheEventsNextLevelInTheGameScene_AndCloses()
		{
			RegisterGame<WinterFlowView>("winter2018");
			RegisterPopup();
			SceneManager.Register("Main", () => Engine.Build<MainController>());
			SceneManager.LoadScene("Main");
			SceneManager.LoadScene("Popup", LoadSceneMode.Additive);
			Step();
			// Four levels of progress make Play open level 5, giving WinterFlow_5.
			Events.IncrementProgress("winter2018", "level", 4, true);

			EventChallengeController.Instance.Play();
			Step();

			Assert.Equal("WinterFlow_5", GameController.Instance.LevelID);
			Assert.Null(EventChallengeController.Instance);
			// Starting the game replaces Main as well as closing the popup.
			Assert.Null(MainController.Instance);
		}

		[Fact]
		public void ChallengeEscape_Closes()
		{
			RegisterPopup();
			SceneManager.LoadScene("Popup", LoadSceneMode.Additive);
			Step();
			Assert.NotNull(EventChallengeController.Instance);

			Input.SetKeyUp(KeyCode.Escape);
			// The Escape key-up is seen only during the next step and is then cleared, so a second
			// step lets the close take effect.
			Step(2);

			Assert.Null(EventChallengeController.Instance);
		}

		[Fact]
		public void PromoPurchase_WhenPaid_UnlocksTheBundle_RefreshesMain_AndCloses_ElseStays()
		{
			void SetBundle(PanelCosmeticPromoBundle bundle)
			{
				bundle.productId = "bundle";
				bundle.glassId = "glass-gold";
				bundle.waterId = "water-gold";
				bundle.pencilId = "pencil-gold";
			}
			SceneManager.Register("Main", () => SetBundle(Engine.Build<MainController>().promoBundle));
			SceneManager.Register("Promo", () =>
			{
				var promo = Engine.Build<EventCosmeticPromoController>();
				promo.sceneName = "Promo";
				SetBundle(promo.promoBundle);
			});
			SceneManager.LoadScene("Main");
			SceneManager.LoadScene("Promo", LoadSceneMode.Additive);
			Step();
			var main = MainController.Instance;
			var purchase = EventCosmeticPromoController.Instance.promoBundle;

			// Store.PaidForTests is false from GameTest's setup, so this purchase does not go
			// through and nothing changes.
			purchase.Purchase();
			Step();
			Assert.NotNull(EventCosmeticPromoController.Instance);
			Assert.False(Cosmetics.IsUnlocked(Cosmetics.Type.Glass, "glass-gold"));
			Assert.True(main.buttonPromo.gameObject.activeSelf);

			// Once paid, the promo unlocks all three items, equips them on Main, hides Main's
			// promo button and closes.
			Store.PaidForTests = true;
			purchase.Purchase();
			Step();
			Assert.Null(EventCosmeticPromoController.Instance);
			Assert.True(Cosmetics.IsUnlocked(Cosmetics.Type.Pencil, "pencil-gold"));
			Assert.Equal("glass: glass-gold, water: water-gold, pencil: pencil-gold", main.objectsText.text);
			Assert.False(main.buttonPromo.gameObject.activeSelf);
		}

		[Fact]
		public void WatchAdsButton_IsEnabledOnlyWhileAnAdIsReadyOrForced_CheckedEveryHalfSecond()
		{
			var button = Engine.Build<ButtonWatchAds>();
			button.gameObject.AddComponent<Button>();
			var group = button.GetComponent<CanvasGroup>();
			var albeza = AlbezaController.Instance;
			var readyAd = albeza.rewardedAdUnitId;
			albeza.rewardedAdUnitId = System.Guid.NewGuid().ToString();

			// The first check disables the button at alpha 0.35. forceEnabled counts only at the
			// next check, half a second on: 0.25 plus 0.125 is still short, and another 0.125
			// reaches it.
			Step(1, 0.25f);
			Assert.False(group.interactable);
			Assert.Equal(0.35f, group.alpha);

			button.forceEnabled = true;
			Step(1, 0.125f);
			Assert.False(group.interactable);
			Step(1, 0.125f);
			Assert.True(group.interactable);
			Assert.Equal(1f, group.alpha);

			button.forceEnabled = false;
			albeza.rewardedAdUnitId = readyAd;
			// Another 0.5 s brings the next check, which sees the restored ready ad.
			Step(1, 0.5f);
			Assert.True(button.GetComponent<Button>().interactable);
		}
	}
}
