/*
 * Level item for a fixed capsule whose sprite and collider height come from a length stored as
 * JSON. Unlike Capsule1 it has no rigidbody, mass or custom data.
 */
using System;
using UnityEngine;

namespace Water.Items
{
    public class CapsuleStatic1 : Item
    {
        public Data data;
        public SpriteRenderer spriteRenderer;
        public CapsuleCollider2D capsuleCollider;

        public override void OnDataUpdatedInEditor()
        {
            Start();
        }

        /// <summary>
        /// Width stays the sprite's own, and length 3 makes both sprite and collider 3 units tall.
        /// </summary>
        void Start()
        {
            var size = new Vector2(spriteRenderer.size.x, data.length);

            spriteRenderer.size = size;
            capsuleCollider.size = size;
        }

        /// <summary>
        /// Null or empty input keeps the current data.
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

        [Serializable]
        public struct Data
        {
            public float length;
        }
    }
}
