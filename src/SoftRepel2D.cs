/*
 * While another collider on one of repelByLayers stays inside the trigger, pushes the referenced
 * rigidbody straight away from it with a constant force of repelForce.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
    public class SoftRepel2D : MonoBehaviour
    {
        [Serializable]
        public class References
        {
            public Rigidbody2D rigidbody2d;
        }

        public References references = new References();

        public LayerMask repelByLayers = -1;
        public float repelForce = 10f;

        void OnTriggerStay2D(Collider2D other)
        {
            // For example, layer 8 gives bit 256, which must be set in the mask; the default of -1
            // matches every layer.
            if (enabled && ((1 << other.gameObject.layer) & repelByLayers.value) != 0)
            {
                Vector2 repellance = references.rigidbody2d.transform.position - other.transform.position;
                Vector2 force = repellance.normalized * repelForce;
                references.rigidbody2d.AddForce(force);
            }
        }
    }
}
