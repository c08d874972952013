using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Five
{
	/// <summary>
	/// Texts from Resources/Localization.json. "{name}" in a text is replaced by args[name]; an
	/// unknown key reads as the key itself.
	/// </summary>
	public static class Localization
	{
		private static Dictionary<string, string> texts;

		public static string GetText(string key)
		{
			if (texts == null)
				texts = JsonUtility.FromJson<Table>(Resources.Load<TextAsset>("Localization").text).entries.ToDictionary(e => e.key, e => e.text);
			string text;
			return texts.TryGetValue(key, out text) ? text : key;
		}

		public static string GetText(string key, Dictionary<string, string> args)
		{
			return args.Aggregate(GetText(key), (text, arg) => text.Replace("{" + arg.Key + "}", arg.Value));
		}

		[Serializable]
		private class Table
		{
			public Entry[] entries;
		}

		[Serializable]
		private class Entry
		{
			public string key;
			public string text;
		}
	}
}
