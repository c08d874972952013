using System;
using System.Collections.Generic;

namespace Five
{
	/// <summary>
	/// Values by collection and name. There is no config server here, so what is registered is what
	/// is read.
	/// </summary>
	public static class RemoteVars
	{
		private static readonly Dictionary<(string, string), object> values = new Dictionary<(string, string), object>();

		public static void Add(string collection, string name, object value)
		{
			values[(collection, name)] = value;
		}

		/// <summary>
		/// The registered value converted to T, or default(T) when none is registered.
		/// </summary>
		public static T Get<T>(string collection, string name)
		{
			object value;
			return values.TryGetValue((collection, name), out value) ? (T)Convert.ChangeType(value, typeof(T)) : default(T);
		}
	}
}
