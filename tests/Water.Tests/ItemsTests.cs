/*
 * Checks level items against their serialized form. A level file loads into named items with their
 * positions, data and metadata. Capsules take their collider size and mass from their length.
 * Shapes round-trip their custom data through JSON.
 */
using System.Linq;
using UnityEngine;
using Water.Items;
using Xunit;

namespace Water.Tests
{
	public class ItemsTests : GameTest
	{
		/// <summary>
		/// Loads the prefab under Items/ named after the class, for example Items/Capsule1, and
		/// returns a new instance of it.
		/// </summary>
		private static T Spawn<T>() where T : Item
		{
			return Object.Instantiate(Resources.Load<GameObject>("Items/" + typeof(T).Name)).GetComponent<T>();
		}

		[Fact]
		public void LevelItems_LoadFromTheLevelFile_AndSaveBack()
		{
			var level = Engine.Build<LevelController>();

			var items = level.Load("WinterFlow", 2);

			Assert.Equal(new[] { "Pipe", "Glass" }, items.Select(i => i.name));
			var pipe = (Pipe)items[0];
			Assert.Equal(12, pipe.waterCount);
			Assert.Equal(new Vector3(1, 4, 0), pipe.transform.position);
			Assert.Equal("{\"target\":7}", items[1].Serialize());
			Assert.Equal(2, level.Metadata.hint.Length);

			AppController.Instance.ClearSpawnedObjects();
			// A destroyed object compares equal to null here, so this shows that
			// ClearSpawnedObjects destroyed the pipe.
			Assert.True(pipe == null);
		}

		[Fact]
		public void Capsules_AreSizedAndWeightedFromTheirLength_AndKeepTheirDataOnEmptyInput()
		{
			var capsule = Spawn<Capsule1>();
			capsule.spriteRenderer.size = new Vector2(2, 1);
			capsule.Deserialize("{\"length\":10,\"customData\":\"bonus\"}");
			// An empty string leaves the length and customData from the previous call in place.
			capsule.Deserialize("");
			Step();

			// A length of 10 gives a mass of 2. The size keeps the width 2 set above and takes the
			// length as its height.
			Assert.Equal(2f, capsule.rb.mass);
			Assert.Equal(new Vector2(2, 10), capsule.spriteRenderer.size);
			Assert.Equal(new Vector2(2, 10), capsule.capsuleCollider.size);
			Assert.Equal("bonus", capsule.GetCustomData());

			var fixedCapsule = Spawn<CapsuleStatic1>();
			fixedCapsule.Deserialize("{\"length\":4}");
			fixedCapsule.OnDataUpdatedInEditor();
			// The static capsule's collider takes only the length, with a width of 0.
			Assert.Equal(new Vector2(0, 4), fixedCapsule.capsuleCollider.size);
			Assert.Equal("{\"length\":4}", fixedCapsule.Serialize());
		}

		[Fact]
		public void Shapes_CarryCustomData_AndPlainObstaclesSaveNothing()
		{
			var egg = Spawn<EasterEgg3>();
			egg.Deserialize("{\"customData\":\"egg\"}");
			Assert.Equal("egg", ((ICustomData)egg).GetCustomData());
			Assert.Equal("{\"customData\":\"egg\"}", egg.Serialize());

			Assert.Equal(string.Empty, Spawn<HexagonStatic2>().Serialize());
		}
	}
}
