/*
 * Tests of SpawnOnCollision2D. A rock with a body and a circle collider flies into a box and, on
 * contact, copies the Sparks prefab, which GameObject.Find then locates under its clone name. One
 * test checks where the copy appears, the other how it is turned.
 */
using SOLRETOR;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class EngineTests : GameTest
    {
        /// <summary>
        /// A rock flying at the given velocity that spawns sparks where it hits.
        /// </summary>
        static SpawnOnCollision2D NewRock(Vector2 velocity)
        {
            // The Sparks prefab is held outside the scene, so only the copy made on impact can be
            // found by name.
            var rock = new GameObject("Rock");
            rock.AddComponent<CircleCollider2D>();
            rock.AddComponent<Rigidbody2D>().velocity = velocity;
            var spawner = rock.AddComponent<SpawnOnCollision2D>();
            spawner.prefabToSpawn = Player.NewPrefab("Sparks");
            return spawner;
        }

        [Fact]
        public void CollisionSpawnsThePrefabWhereTheBodyIs()
        {
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(3f, 0f, 0f);
            wall.AddComponent<BoxCollider2D>();

            // Moving at 5 toward a wall centred at x 3, the rock hits it within the 60 frames.
            // With ThisTransform, the sparks must appear at the rock, between x 1 and x 3.
            var spawner = NewRock(new Vector2(5f, 0f));
            spawner.location = SpawnOnCollision2D.Location.ThisTransform;

            RunFrames(60);

            var sparks = GameObject.Find("Sparks(Clone)");
            Assert.NotNull(sparks);
            Assert.InRange(sparks.transform.position.x, 1f, 3f);
            Assert.Empty(errors);
        }

        [Fact]
        public void CollisionNormalRotationFollowsTheNormal()
        {
            var floor = new GameObject("Floor");
            floor.transform.position = new Vector3(0f, -3f, 0f);
            floor.AddComponent<BoxCollider2D>();

            // The rock falls onto a floor below it, so the contact normal points up, which is 90
            // degrees about z.
            var spawner = NewRock(new Vector2(0f, -5f));
            spawner.rotation = SpawnOnCollision2D.Rotation.CollisionNormal;

            RunFrames(60);

            var sparks = GameObject.Find("Sparks(Clone)");
            Assert.NotNull(sparks);
            Assert.Equal(90f, sparks.transform.eulerAngles.z, 1);
            Assert.Empty(errors);
        }
    }
}
