// Stand-in for the app store's billing: every purchase answers unpaid; only a test may make it answer paid.
using System;
using UnityEngine;

public static class Store
{
	/// <summary>
	/// Tests only: makes Purchase answer paid. Nothing in the game or the example sets it.
	/// </summary>
	public static bool PaidForTests { private get; set; }

	public static void Purchase(string productId, Action<bool> done)
	{
		Debug.Log("Store purchase " + productId + ": " + (PaidForTests ? "paid" : "unpaid"));
		done(PaidForTests);
	}
}
