/*
 * Reads the JSON lines the tracking wrappers write to the captured console. DDNA events carry the
 * player's balances and level, and transactions split products and spend entries into their JSON
 * fields. AppsFlyer events drop empty values, add credits from the game, go out only after the
 * launcher has run, and send each playtime milestone once. A purchase with a receipt goes to
 * validation instead of a purchase event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;
using Albeza;
using UnityEngine;
using Xunit;

namespace Water.Tests
{
	public class TrackingTests : GameTest
	{
		[Fact]
		public void DDNAGameEvents_CarryTheBalancesAndLevel_AndTheSdkStartsOnce()
		{
			Assert.True(DDNAExtension.IsInitialized);
			// A second Init after boot must not start the SDK again, so no "DDNA started" line
			// appears.
			DDNAExtension.Init();
			AppController.Instance.AddCoins(30, "test");
			AppController.Instance.AddHints(2, "test");

			DDNAExtension.TrackLevelStarted("WinterFlow_3", "Level 3", "WinterFlow");

			Assert.Empty(Lines("DDNA started"));
			var gameEvent = LastJson("DDNA ");
			Assert.Equal("levelStarted", gameEvent.GetProperty("eventName").GetString());
			var values = gameEvent.GetProperty("eventParams");
			Assert.Equal(30, values.GetProperty("coinsBalance").GetInt64());
			Assert.Equal(2, values.GetProperty("hintsBalance").GetInt64());
			// userLevel is 1 on the empty device GameTest sets up.
			Assert.Equal(1, values.GetProperty("userLevel").GetInt64());
			Assert.Equal("WinterFlow_3", values.GetProperty("levelID").GetString());
		}

		[Fact]
		public void DDNATransactions_CarryTheProducts_AndReceiptFieldsFromEverySpendEntry()
		{
			DDNAExtension.TrackTransaction("hint pack", "PURCHASE",
				new[] { new DDNAExtension.ProductData { name = "hints", type = "hint", amount = 5 } },
				new[]
				{
					new DDNAExtension.ProductSpent { realCurrency = "USD", realAmount = 199, transactionId = "t-1", productId = "hints5", receipt = "r-1", receiptSignature = "s-1" },
					new DDNAExtension.ProductSpent { virtualCurrency = "coins", virtualType = "GRIND", virtualAmount = 50, productId = "hints5b" }
				});

			var values = LastJson("DDNA ").GetProperty("eventParams");
			Assert.Equal(5, values.GetProperty("productsReceived").GetProperty("items")[0].GetProperty("itemAmount").GetInt32());
			var spent = values.GetProperty("productsSpent");
			Assert.Equal(199, spent.GetProperty("realCurrency").GetProperty("realCurrencyAmount").GetInt32());
			Assert.Equal("coins", spent.GetProperty("virtualCurrencies")[0].GetProperty("virtualCurrencyName").GetString());
			// The receipt and transaction id come from the entry that holds them, while productID
			// takes hints5b from the last entry.
			Assert.Equal("GOOGLE", values.GetProperty("transactionServer").GetString());
			Assert.Equal("r-1", values.GetProperty("transactionReceipt").GetString());
			Assert.Equal("t-1", values.GetProperty("transactionID").GetString());
			Assert.Equal("hints5b", values.GetProperty("productID").GetString());
		}

		[Fact]
		public void AppsFlyerEvents_DropEmptyValues_AndReadCreditsFromTheGame()
		{
			AppController.Instance.AddCoins(12, "test");

			// TxCoins makes credits_remaining read the coin balance, 12 here. Empty values are
			// left out, not sent as empty strings, as the missing keys below show.
			AppsFlyerExtension.TrackLevelAttempt("3", "true", "", "2", DDNAExtension.TxCoins, "5");

			var values = LastJson("AppsFlyer trackRichEvent af_level_attempt");
			Assert.Equal("12", values.GetProperty("credits_remaining").GetString());
			Assert.Equal("3", values.GetProperty("af_level").GetString());
			Assert.False(values.TryGetProperty("af_score", out _));
			Assert.False(values.TryGetProperty("param_4", out _));
		}

		[Fact]
		public void AppsFlyerEvents_BeforeLaunch_AreNotSent()
		{
			// A fresh copy of the game, whose boot has not run.
			var fresh = new AssemblyLoadContext("before launch", true);
			// The engine's assembly is loaded into the new context first so the game copy binds to
			// its own engine. Console is shared across contexts, so this copy's lines still reach
			// the captured output.
			fresh.LoadFromAssemblyPath(typeof(Engine).Assembly.Location);
			var game = fresh.LoadFromAssemblyPath(typeof(AppController).Assembly.Location);
			void Track() => game.GetType("Albeza.AppsFlyerExtension").GetMethod("TrackEvent").Invoke(null, new object[] { "af_test", new Dictionary<string, string>() });

			Track();
			Assert.Empty(Lines("AppsFlyer trackRichEvent af_test"));

			// Running Launch in the fresh copy is what lets the same call go out.
			game.GetType("Five.Module.Launcher.AppsFlyerLauncher").GetMethod("Launch").Invoke(null, null);
			Track();
			Assert.Single(Lines("AppsFlyer trackRichEvent af_test"));
			// Unloading works because the context was made collectible.
			fresh.Unload();
		}

		[Fact]
		public void AppsFlyerPlaytimeMilestones_AreSentOnceEach()
		{
			AppsFlyerExtension.Init(AppsFlyerExtension.GetCurrentConfig());
			_ = Tracker.Instance;

			// 310 one-second frames pass the five-minute mark once.
			Step(310, 1f);
			Assert.Single(Lines("AppsFlyer trackRichEvent af_playtime_5minutes"));

			// As after a relaunch.
			AppsFlyerExtension.Init(AppsFlyerExtension.GetCurrentConfig());
			// A second Init does not resend the milestone already sent, and 330 s are far short of
			// thirty minutes.
			Step(20, 1f);
			Assert.Single(Lines("AppsFlyer trackRichEvent af_playtime_5minutes"));
			Assert.Empty(Lines("AppsFlyer trackRichEvent af_playtime_30minutes"));
		}

		[Fact]
		public void AppsFlyerPurchase_WithAReceipt_IsValidated_AndWithoutOne_IsSentAsAnEvent()
		{
			AppsFlyerExtension.TrackIAP("key", "purchase-data", "signature", "hints5", "1.99", "1", "USD", "order-1", DDNAExtension.TxHints);

			var validation = LastJson("AppsFlyer validateReceipt");
			Assert.Equal("signature", validation.GetProperty("signature").GetString());
			var values = validation.GetProperty("additionalParameters");
			Assert.Equal("1.99", values.GetProperty("af_revenue").GetString());
			Assert.Equal("order-1", values.GetProperty("af_order_id").GetString());
			// TxHints reads the hint balance, which is still 0 on a fresh device.
			Assert.Equal("0", values.GetProperty("credits_remaining").GetString());
			Assert.Empty(Lines("AppsFlyer trackRichEvent af_purchase"));

			// The overload without key, purchase data and signature has no receipt, so it is
			// tracked as an af_purchase event.
			AppsFlyerExtension.TrackIAP("hints5", "1.99", "1", "USD", "order-2", DDNAExtension.TxHints);
			Assert.Equal("order-2", LastJson("AppsFlyer trackRichEvent af_purchase").GetProperty("af_order_id").GetString());
		}
	}
}
