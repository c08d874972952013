/*
 * Builds a new WaitForSeconds for a coroutine to yield on.
 */
using UnityEngine;

public static class Wait
{
	public static WaitForSeconds For(float seconds)
	{
		return new WaitForSeconds(seconds);
	}
}
