using UnityEngine;

namespace Water
{
	/// <summary>
	/// Which cosmetic items the player has unlocked, and which one of each type is in use.
	/// </summary>
	public static class Cosmetics
	{
		public enum Type
		{
			Glass,
			Water,
			Pencil
		}

		public static void UnlockItem(Type type, string id)
		{
			PlayerPrefs.SetInt(UnlockedKey(type, id), 1);
		}

		public static bool IsUnlocked(Type type, string id)
		{
			return PlayerPrefs.GetInt(UnlockedKey(type, id)) == 1;
		}

		public static void UseItem(Type type, string id)
		{
			PlayerPrefs.SetString(UsedKey(type), id);
		}

		public static string GetUsedItem(Type type)
		{
			return PlayerPrefs.GetString(UsedKey(type));
		}

		private static string UnlockedKey(Type type, string id)
		{
			return "cosmetic_unlocked_" + type + "_" + id;
		}

		private static string UsedKey(Type type)
		{
			return "cosmetic_used_" + type;
		}
	}
}
