/*
 * Level item whose data is one custom data string serialized as JSON. Null or empty input to
 * Deserialize leaves the data as it was.
 */
using System;
using UnityEngine;

namespace Water.Items
{
    public class EasterEgg5 : Item, ICustomData
    {
        public Data data;

        public override void Deserialize(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                this.data = JsonUtility.FromJson<Data>(data);
            }
        }

        public override string Serialize()
        {
            return JsonUtility.ToJson(data);
        }

        public string GetCustomData()
        {
            return data.customData;
        }

        [Serializable]
        public struct Data
        {
            public string customData;
        }
    }
}
