// Stand-in for the Unity engine (UnityEngine): assets, Resources, JsonUtility, PlayerPrefs, Debug and the device.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		/// <summary>
		/// A TextAsset reads Resources/&lt;path&gt;.json from the output folder; a GameObject is the
		/// prefab of the component class named by the path's last part.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T) == typeof(GameObject))
			{
				var type = Engine.FindComponentType(path.Substring(path.LastIndexOf('/') + 1));
				return type == null ? null : new GameObject(type) as T;
			}
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) as T : null;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; }
	}

	public class AudioClip : Object
	{
	}

	public class Texture2D : Object
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public int width { get; }
		public int height { get; }

		/// <summary>
		/// A blank (transparent) PNG of the texture's size.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			var header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 6;
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal))
				zlib.Write(new byte[(width * 4 + 1) * height]);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", Array.Empty<byte>());
			return png.ToArray();
		}

		private static void WriteChunk(Stream png, string type, byte[] data)
		{
			var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			var number = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
			png.Write(number);
			png.Write(body);
			uint crc = uint.MaxValue;
			foreach (var b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
			}
			BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
			png.Write(number);
		}
	}

	/// <summary>
	/// Public fields of [Serializable] types, through System.Text.Json.
	/// </summary>
	public static class JsonUtility
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static T FromJson<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, options);
		}

		public static string ToJson(object obj)
		{
			// System.Text.Json with IncludeFields also writes public properties and nested types
			// without [Serializable], which Unity's JsonUtility leaves out.
			return JsonSerializer.Serialize(obj, obj.GetType(), options);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Water")).FullName; }
		}
	}

	public static class Screen
	{
		/// <summary>
		/// These can be set and stay fixed until set again, unlike Unity, where Screen.width and
		/// Screen.height are read-only and report the real screen.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}

	public static class Handheld
	{
		public static void Vibrate()
		{
			Debug.Log("Handheld.Vibrate");
		}
	}

	/// <summary>
	/// Kept in memory; Save writes them to a file in persistentDataPath, read back on first use in a
	/// new process.
	/// </summary>
	public static class PlayerPrefs
	{
		private sealed class Values
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		private static Values values;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Values Prefs
		{
			get { return values ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Values>(File.ReadAllText(FilePath)) : new Values(); }
		}

		public static int GetInt(string key)
		{
			return Prefs.ints.GetValueOrDefault(key);
		}

		public static void SetInt(string key, int value)
		{
			Prefs.ints[key] = value;
		}

		public static float GetFloat(string key)
		{
			return Prefs.floats.GetValueOrDefault(key);
		}

		public static void SetFloat(string key, float value)
		{
			Prefs.floats[key] = value;
		}

		public static string GetString(string key)
		{
			return Prefs.strings.GetValueOrDefault(key, string.Empty);
		}

		public static void SetString(string key, string value)
		{
			Prefs.strings[key] = value;
		}

		public static bool HasKey(string key)
		{
			return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			values = new Values();
		}

		/// <summary>
		/// Nothing reaches the file unless Save is called, while Unity also writes PlayerPrefs when
		/// the application quits.
		/// </summary>
		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
		}
	}
}
