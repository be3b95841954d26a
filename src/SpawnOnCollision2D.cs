/*
 * Spawns prefabToSpawn on every collision while enabled and places it according to the chosen
 * modes. The container is the assigned transform if there is one, otherwise the object found by
 * containerName, otherwise none. Position and rotation come from this object, the first contact
 * point, or a random angle; the world and local offsets are then added, and the spawned rigidbody
 * can be given random linear and angular velocity.
 */
using UnityEngine;

namespace SOLRETOR
{
    public class SpawnOnCollision2D : MonoBehaviour
    {
        public enum Velocity { Zero, RandomVelocity }
        public enum AngularVelocity { Zero, RandomAngularVelocity }
        public enum Location { FromPrefab, ThisTransform, CollisionPoint }
        public enum Rotation { FromPrefab, ThisTransform, RandomRotation, CollisionNormal }

        public GameObject prefabToSpawn;

        public string containerName;

        public Transform container;

        public Velocity velocity;

        public AngularVelocity angularVelocity;

        public float velocityScale = 1f;

        public float angularVelocityScale = 1f;

        public Vector3 locationWorldOffset;

        public Vector3 locationLocalOffset;

        public float rotationCorrection;

        public Location location = Location.CollisionPoint;

        public Rotation rotation = Rotation.ThisTransform;

        void OnCollisionEnter2D(Collision2D collision)
        {
            if (enabled)
            {
                Spawn(prefabToSpawn, collision);
            }
        }

        void Spawn(GameObject prefab, Collision2D collision)
        {
            var container = this.container;
            if (container == null && !string.IsNullOrEmpty(containerName))
            {
                var containerGO = GameObject.Find(containerName);
                if (containerGO != null)
                    container = containerGO.transform;
            }

            var inst = Instantiate(prefab, container);

            // FromPrefab sets nothing here, leaving the placement that Instantiate gave.
            switch (location)
            {
                case Location.ThisTransform: inst.transform.position = transform.position; break;
                case Location.CollisionPoint: inst.transform.position = collision.contacts[0].point; break;
            }

            switch (rotation)
            {
                case Rotation.ThisTransform:
                    inst.transform.rotation = transform.rotation;
                    // The correction applies only in this mode: a transform at 90 degrees with
                    // rotationCorrection 15 ends up at 105.
                    inst.transform.Rotate(new Vector3(0, 0, rotationCorrection));
                    break;
                case Rotation.RandomRotation: inst.transform.rotation = Quaternion.Euler(0f, 0f, SolretorRandom.value * 360f); break;
                case Rotation.CollisionNormal:
                    // The angle is measured from the +x axis, so a normal of (-1, 0) gives 180.
                    var collisionAngle = Vector2.Angle(new Vector2(1f, 0f), collision.contacts[0].normal);
                    // Vector2.Angle is unsigned, from 0 to 180, so normals pointing down give the
                    // same angle as those pointing up.
                    inst.transform.rotation = Quaternion.Euler(0f, 0f, collisionAngle);
                    break;
            }

            // The world offset is added before the local offset, and the local offset is relative
            // to the container.
            inst.transform.position += locationWorldOffset;
            inst.transform.localPosition += locationLocalOffset;

            if (velocity != Velocity.Zero || angularVelocity != AngularVelocity.Zero)
            {
                // A spawned object without a Rigidbody2D gets no velocity.
                var rb = inst.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    if (velocity == Velocity.RandomVelocity)
                        rb.velocity = velocityScale * new Vector2(SolretorRandom.value, SolretorRandom.value);

                    if (angularVelocity == AngularVelocity.RandomAngularVelocity)
                        rb.angularVelocity = angularVelocityScale * SolretorRandom.value;
                }
            }
        }
    }
}
