/*
 * Level item for a movable capsule. Its height and physics mass both come from a length stored as
 * JSON, and it carries a free-form custom data string.
 */
using System;
using UnityEngine;

namespace Water.Items
{
    public class Capsule1 : Item, ICustomData
    {
        public Data data;
        public Rigidbody2D rb;
        public SpriteRenderer spriteRenderer;
        public CapsuleCollider2D capsuleCollider;

        /// <summary>
        /// Re-applies the size in the editor whenever the data changes.
        /// </summary>
        public override void OnDataUpdatedInEditor()
        {
            Start();
        }

        /// <summary>
        /// Mass is 0.2 per unit of length, so length 5 gives mass 1. The sprite and collider both
        /// take that length as height and keep the sprite's width.
        /// </summary>
        void Start()
        {
            rb.mass = data.length * 0.2f;

            var size = new Vector2(spriteRenderer.size.x, data.length);

            spriteRenderer.size = size;
            capsuleCollider.size = size;
        }

        /// <summary>
        /// Null or empty input leaves the current data unchanged.
        /// </summary>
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
            public float length;
            public string customData;
        }
    }
}
