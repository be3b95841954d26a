// Stand-in for UnityEngine (Unity engine): the 2D colliders and Rigidbody2D; shapes for Physics2D's queries.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0f, 0f, value); } }
        // A force as a change of velocity over one fixed step (mass 1, no drag).
        public void AddForce(Vector2 force) { velocity += force * Time.fixedDeltaTime; }
        // A force in the body's own axes, as a change of velocity over one fixed step (mass 1, no drag).
        public void AddRelativeForce(Vector2 relativeForce) { velocity += (Vector2)(transform.rotation * relativeForce) * Time.fixedDeltaTime; }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        // The shape in world space: a circle when IsCircle says so, else the polygon of its world corners.
        internal abstract Vector2[] WorldPolygon();
        internal virtual bool IsCircle(out Vector2 center, out float radius) { center = Vector2.zero; radius = 0f; return false; }

        public Bounds bounds
        {
            get
            {
                Vector2 c; float r;
                if (IsCircle(out c, out r)) return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(r * 2f, r * 2f, 0f));
                Vector2[] p = WorldPolygon();
                if (p.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector2 min = p[0], max = p[0];
                foreach (Vector2 v in p) { min = Vector2.Min(min, v); max = Vector2.Max(max, v); }
                return new Bounds(new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, transform.position.z), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point) { return Shapes.Contains(this, point); }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int n = 0;
            foreach (Collider2D c in Physics2D.Enabled())
            {
                if (n >= results.Length) break;
                if (c == this || !contactFilter.Accepts(c) || !Shapes.Overlap(this, c)) continue;
                results[n++] = c;
            }
            return n;
        }

        internal Vector2 WorldPoint(Vector2 local) { return transform.TransformPoint(local + offset); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2[] WorldPolygon()
        {
            Vector2 h = size / 2f;
            return new[] { WorldPoint(new Vector2(-h.x, -h.y)), WorldPoint(new Vector2(h.x, -h.y)), WorldPoint(new Vector2(h.x, h.y)), WorldPoint(new Vector2(-h.x, h.y)) };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override bool IsCircle(out Vector2 center, out float r)
        {
            center = WorldPoint(Vector2.zero);
            Vector3 s = transform.lossyScale;
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            return true;
        }
        internal override Vector2[] WorldPolygon()
        {
            Vector2 c; float r;
            IsCircle(out c, out r);
            Vector2[] p = new Vector2[24];
            for (int i = 0; i < p.Length; i++)
            {
                float a = i * Mathf.PI * 2f / p.Length;
                p[i] = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
            return p;
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }

        internal bool Accepts(Collider2D c)
        {
            if (!useTriggers && c.isTrigger) return false;
            return !useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0;
        }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }
}
