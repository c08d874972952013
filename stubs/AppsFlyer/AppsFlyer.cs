// Stand-in for the AppsFlyer SDK: each call writes one line with its name and the values it got; no network.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class AppsFlyer
{
	public static void initSDK(string devKey, string appId)
	{
		Debug.Log("AppsFlyer initSDK " + JsonSerializer.Serialize(new { devKey, appId }));
	}

	public static void startSDK()
	{
		Debug.Log("AppsFlyer startSDK");
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Debug.Log("AppsFlyer trackRichEvent " + eventName + " " + JsonSerializer.Serialize(eventValues));
	}

	public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> additionalParameters)
	{
		Debug.Log("AppsFlyer validateReceipt " + JsonSerializer.Serialize(new { publicKey, purchaseData, signature, price, currency, additionalParameters }));
	}
}
