/*
 * Adds typed getters, setters and read-add-write helpers over PlayerPrefs. Longs go through
 * strings because PlayerPrefs stores only int, float and string.
 */
using System.Globalization;
using UnityEngine;

/// <summary>
/// Typed values over PlayerPrefs. A long is kept as its decimal text; a missing key reads 0.
/// </summary>
public static class SecurePrefs
{
	public static int GetInt(string key)
	{
		return PlayerPrefs.GetInt(key);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static float GetFloat(string key)
	{
		return PlayerPrefs.GetFloat(key);
	}

	public static void SetFloat(string key, float value)
	{
		PlayerPrefs.SetFloat(key, value);
	}

	/// <summary>
	/// Reads, adds and writes back, then returns the new total. A missing key reads PlayerPrefs'
	/// float default of 0, so the first call stores the value itself.
	/// </summary>
	public static float AddFloat(string key, float value)
	{
		var sum = GetFloat(key) + value;
		SetFloat(key, sum);
		return sum;
	}

	public static long GetLong(string key)
	{
		long value;
		// Text that is empty, not a whole number, or outside the long range fails the parse and
		// also reads 0.
		return long.TryParse(PlayerPrefs.GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
	}

	public static void SetLong(string key, long value)
	{
		PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Same read-add-write as AddFloat. For example, AddLong(k, 5) on a new key stores "5" and
	/// returns 5.
	/// </summary>
	public static long AddLong(string key, long value)
	{
		var sum = GetLong(key) + value;
		SetLong(key, sum);
		return sum;
	}
}
