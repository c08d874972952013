/*
 * Wraps DeltaDNA: Init starts the SDK once, and each Track method builds a named event or
 * transaction and adds its own parameters before passing it to RecordEvent. The event or
 * transaction constructor stamps the current coin balance, hint balance and level from
 * AppController. RecordEvent records it with DDNA and, when verbose logging is on, prints the name
 * and parameters as JSON. Init reads AlbezaController, and every Track call reads both
 * AlbezaController and AppController instances.
 */
using DeltaDNA;
using Five;
using Albeza;
using UnityEngine;

namespace Water
{
	/// <summary>
	/// Helpers that record DeltaDNA events. They read AlbezaController and AppController
	/// instances, so those must exist before any Track call.
	/// </summary>
	public static class DDNAExtension
	{
		// Currency
		public const string TxIAP = "iap";
		public const string TxCoins = "coins";
		public const string TxHints = "hints";

		// Items
		public const string ItemGlass = "glass";
		public const string ItemPencil = "pencil";
		public const string ItemWater = "water";
		public const string ItemHint = "hint";
		public const string ItemRevive = "revive";

		public static bool IsInitialized { get; internal set; }

		public static void Init()
		{
			// A second call returns here, so the SDK is started only once.
			if (IsInitialized)
				return;

			#region Option
			if (AlbezaController.Instance.verboseLog)
				DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.DEBUG);
			#endregion

			DDNA.Instance.StartSDK();
			// Set only after StartSDK returns, so if it throws the flag stays false and Init can
			// be called again.
			IsInitialized = true;
		}

		public class WaterGameEvent : GameEvent<WaterGameEvent>
		{
			public WaterGameEvent(string name) : base(name)
			{
				// Balances and level are read once at construction, so the event carries the
				// values as they were when the Track method ran.
				AddParam("coinsBalance", AppController.Instance.Coins);
				AddParam("hintsBalance", AppController.Instance.Hints);
				AddParam("userLevel", AppController.Instance.CurrentLevel);
			}
		}

		public class WaterTransaction : Transaction<WaterTransaction>
		{
			public WaterTransaction(
				string name,
				string type,
				Product productsReceived,
				Product productsSpent)
				: base(name, type, productsReceived, productsSpent)
			{
				// The same three shared parameters as WaterGameEvent, also read at construction.
				AddParam("coinsBalance", AppController.Instance.Coins);
				AddParam("hintsBalance", AppController.Instance.Hints);
				AddParam("userLevel", AppController.Instance.CurrentLevel);
			}
		}

		public static void TrackBonusCollected(string name, long coins, long hints)
		{
			var gameEvent = new WaterGameEvent("bonusCollected")
				.AddParam("bonusName", name)
				.AddParam("coinsEarned", coins)
				.AddParam("hintsEarned", hints);

			RecordEvent(gameEvent);
		}

		public static void TrackLevelStarted(string levelId, string levelName, string levelType)
		{
			var gameEvent = new WaterGameEvent("levelStarted")
				.AddParam("levelID", levelId)
				.AddParam("levelName", levelName)
				.AddParam("levelType", levelType);

			RecordEvent(gameEvent);
		}

		public static void TrackLevelCompleted(string levelId, string levelName, string levelType, int stars, long coins, long hints)
		{
			var gameEvent = new WaterGameEvent("levelCompleted")
				.AddParam("levelID", levelId)
				.AddParam("levelName", levelName)
				.AddParam("levelType", levelType)
				.AddParam("stars", stars)
				.AddParam("coinsEarned", coins)
				.AddParam("hintsEarned", hints);

			RecordEvent(gameEvent);
		}

		public static void TrackLevelFailed(string levelId, string levelName, string levelType)
		{
			var gameEvent = new WaterGameEvent("levelFailed")
				.AddParam("levelID", levelId)
				.AddParam("levelName", levelName)
				.AddParam("levelType", levelType);

			RecordEvent(gameEvent);
		}

		public static void TrackLevelAbandoned(string levelId, string levelName, string levelType)
		{
			var gameEvent = new WaterGameEvent("levelAbandoned")
				.AddParam("levelID", levelId)
				.AddParam("levelName", levelName)
				.AddParam("levelType", levelType);

			RecordEvent(gameEvent);
		}

		public static void TrackHintUsed(string levelId, string levelName, string levelType)
		{
			var gameEvent = new WaterGameEvent("hintUsed")
				.AddParam("levelID", levelId)
				.AddParam("levelName", levelName)
				.AddParam("levelType", levelType);

			RecordEvent(gameEvent);
		}

		/// <summary>
		/// One item received in a transaction; TrackTransaction adds its name, type and amount to
		/// the received Product.
		/// </summary>
		public struct ProductData
		{
			public string name;
			public string type;
			public int amount;
		}

		/// <summary>
		/// One spending entry. Any group may be filled, and TrackTransaction skips each field whose
		/// string is null or empty, so one entry can carry virtual currency, real currency and a
		/// receipt at once.
		/// </summary>
		public struct ProductSpent
		{
			// virtual
			public string virtualCurrency;
			public string virtualType;
			public int virtualAmount;

			// real
			public string realCurrency;
			public int realAmount;

			// IAP transaction receipt
			public string transactionId;
			public string productId;
			public string receipt;
			public string receiptSignature;
		}

		public static void TrackTransaction(string name, string type, ProductData product, ProductSpent productSpent)
		{
			// Wraps the single product and spending entry in one-element arrays and reuses the
			// array overload.
			TrackTransaction(name, type, new[] { product }, new[] { productSpent });
		}

		public static void TrackTransaction(string name, string type, ProductData[] products, ProductSpent[] productSpents)
		{
			var productsReceived = new Product();
			// A null array throws here; an empty one leaves the Product with no items.
			if (products.Length > 0)
			{
				for (var i = 0; i < products.Length; i++)
				{
					productsReceived.AddItem(products[i].name, products[i].type, products[i].amount);
				}
			}

			var productsSpent = new Product();
			if (productSpents.Length > 0)
			{
				for (var i = 0; i < productSpents.Length; i++)
				{
					var productSpent = productSpents[i];
					// Real currency is applied only when realCurrency is non-empty; for example,
					// an empty realCurrency with realAmount 199 adds nothing.
					if (!string.IsNullOrEmpty(productSpent.realCurrency))
					{
						productsSpent.SetRealCurrency(productSpent.realCurrency, productSpent.realAmount);
					}

					if (!string.IsNullOrEmpty(productSpent.virtualCurrency))
					{
						productsSpent.AddVirtualCurrency(productSpent.virtualCurrency, productSpent.virtualType, productSpent.virtualAmount);
					}
				}
			}

			var transaction = new WaterTransaction(name, type, productsReceived, productsSpent);
			// A second pass over the spending entries sets receipt details on the built
			// transaction. When several entries fill the same field, the setter is called for each
			// in order, so the last non-empty value is the one passed last.
			if (productSpents.Length > 0)
			{
				for (var i = 0; i < productSpents.Length; i++)
				{
					var productSpent = productSpents[i];
					if (!string.IsNullOrEmpty(productSpent.transactionId))
					{
						transaction.SetTransactionId(productSpent.transactionId);
					}

					if (!string.IsNullOrEmpty(productSpent.productId))
					{
						transaction.SetProductId(productSpent.productId);
					}

					if (!string.IsNullOrEmpty(productSpent.realCurrency))
					{
						// Any entry with a real currency sets the server to GOOGLE, regardless of
						// its receipt fields.
						transaction.SetServer("GOOGLE");
					}

					if (!string.IsNullOrEmpty(productSpent.receipt))
					{
						transaction.SetReceipt(productSpent.receipt);
					}

					if (!string.IsNullOrEmpty(productSpent.receiptSignature))
					{
						transaction.SetReceiptSignature(productSpent.receiptSignature);
					}
				}
			}

			RecordEvent(transaction);
		}

		public static void TrackOptions(string name, string value)
		{
			var gameEvent = new WaterGameEvent("options")
				.AddParam("optionName", name)
				.AddParam("changeValue", value);

			RecordEvent(gameEvent);
		}

		public static void TrackFtueStep(string name, int stepNumber)
		{
			var gameEvent = new WaterGameEvent("ftueStep")
				.AddParam("ftueStepName", name)
				.AddParam("ftueStepNumber", stepNumber);

			RecordEvent(gameEvent);
		}

		public static void TrackEquip(string name, string type)
		{
			var gameEvent = new WaterGameEvent("Equip")
				.AddParam("itemName", name)
				.AddParam("itemType", type);

			RecordEvent(gameEvent);
		}

		/// <summary>
		/// The constraint lets both WaterGameEvent and WaterTransaction pass through this one
		/// method.
		/// </summary>
		private static void RecordEvent<T>(T gameEvent) where T : GameEvent<T>
		{
			DDNA.Instance.RecordEvent(gameEvent);
			// The log line holds the event name and, only if parameters is not null, a newline and
			// their JSON; for example, a bonusCollected event logs its name followed by the JSON
			// of its parameters.
			if (AlbezaController.Instance.verboseLog)
				Debug.Log("DDNA RecordEvent: " + gameEvent.Name + (gameEvent.parameters != null ? "\n" + DeltaDNA.MiniJSON.Json.Serialize(gameEvent.parameters.AsDictionary()) : string.Empty));
		}
	}
}
