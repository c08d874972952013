using UnityEngine;

namespace Water.Items
{
	/// <summary>
	/// Something a level places. Its data travels as a JSON string in the level file.
	/// </summary>
	public class Item : MonoBehaviour
	{
		public virtual void Deserialize(string data)
		{
		}

		/// <summary>
		/// The base item keeps no data.
		/// </summary>
		public virtual string Serialize()
		{
			return string.Empty;
		}

		/// <summary>
		/// The level editor calls this after changing the data, so the item can show it.
		/// </summary>
		public virtual void OnDataUpdatedInEditor()
		{
		}
	}
}
