// Stand-in for the DeltaDNA SDK (DeltaDNA): events are built as the SDK's callers expect and written as one line each; no upload.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA
	{
		private Logger.Level loggingLevel = Logger.Level.WARNING;

		public static DDNA Instance { get; } = new DDNA();

		public void SetLoggingLevel(Logger.Level level)
		{
			// Only StartSDK's line reports the level here, and RecordEvent logs at every level,
			// whereas the DeltaDNA SDK uses it to filter its own log output.
			loggingLevel = level;
		}

		public void StartSDK()
		{
			Debug.Log("DDNA started, logging level " + loggingLevel);
		}

		/// <summary>
		/// Writes "DDNA " and the event (name, parameters, products) as JSON on one line: that
		/// stands for the upload.
		/// </summary>
		public void RecordEvent<T>(T gameEvent) where T : GameEvent<T>
		{
			Debug.Log("DDNA " + MiniJSON.Json.Serialize(new Dictionary<string, object>
			{
				{ "eventName", gameEvent.Name },
				{ "eventParams", gameEvent.parameters.AsDictionary() }
			}));
		}
	}

	public class Logger
	{
		public enum Level
		{
			DEBUG,
			INFO,
			WARNING,
			ERROR
		}
	}

	public class Params
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal void Add(string key, object value)
		{
			values[key] = value;
		}

		public Dictionary<string, object> AsDictionary()
		{
			return values.ToDictionary(p => p.Key, p => p.Value is Product product ? product.AsDictionary() : p.Value);
		}
	}

	public class GameEvent<T> where T : GameEvent<T>
	{
		public GameEvent(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public Params parameters { get; } = new Params();

		public T AddParam(string key, object value)
		{
			parameters.Add(key, value);
			return (T)this;
		}
	}

	public class Transaction<T> : GameEvent<T> where T : Transaction<T>
	{
		public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base(name)
		{
			AddParam("transactionType", type);
			AddParam("productsReceived", productsReceived);
			AddParam("productsSpent", productsSpent);
		}

		public T SetTransactionId(string transactionId)
		{
			return AddParam("transactionID", transactionId);
		}

		public T SetProductId(string productId)
		{
			return AddParam("productID", productId);
		}

		public T SetServer(string server)
		{
			return AddParam("transactionServer", server);
		}

		public T SetReceipt(string receipt)
		{
			return AddParam("transactionReceipt", receipt);
		}

		public T SetReceiptSignature(string receiptSignature)
		{
			return AddParam("transactionReceiptSignature", receiptSignature);
		}
	}

	public class Product
	{
		private readonly List<object> items = new List<object>();
		private readonly List<object> virtualCurrencies = new List<object>();
		private object realCurrency;

		public Product AddItem(string name, string type, int amount)
		{
			items.Add(new Dictionary<string, object> { { "itemName", name }, { "itemType", type }, { "itemAmount", amount } });
			return this;
		}

		public Product SetRealCurrency(string type, int amount)
		{
			realCurrency = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
			return this;
		}

		public Product AddVirtualCurrency(string name, string type, int amount)
		{
			virtualCurrencies.Add(new Dictionary<string, object> { { "virtualCurrencyName", name }, { "virtualCurrencyType", type }, { "virtualCurrencyAmount", amount } });
			return this;
		}

		internal Dictionary<string, object> AsDictionary()
		{
			var product = new Dictionary<string, object>();
			if (items.Count > 0)
				product["items"] = items;
			if (realCurrency != null)
				product["realCurrency"] = realCurrency;
			if (virtualCurrencies.Count > 0)
				product["virtualCurrencies"] = virtualCurrencies;
			return product;
		}
	}
}

namespace DeltaDNA.MiniJSON
{
	public static class Json
	{
		public static string Serialize(object obj)
		{
			return JsonSerializer.Serialize(obj);
		}
	}
}
