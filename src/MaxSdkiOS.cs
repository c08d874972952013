/*
 * The static constructor runs InitCallbacks once, before the class is first used.
 */
using UnityEngine;

public class MaxSdkiOS : MaxSdkBase
{
	static MaxSdkiOS()
	{
		InitCallbacks();
	}
}
