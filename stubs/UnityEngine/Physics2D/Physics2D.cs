// Stand-in for UnityEngine (Unity engine): Physics2D, overlap and ray queries over the enabled 2D colliders by
// layer mask; each fixed step moves rigidbodies by their velocity and sends the trigger and collision messages.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        // Enabled colliders on active objects of the scene, in creation order.
        internal static List<Collider2D> Enabled()
        {
            List<Collider2D> l = new List<Collider2D>();
            foreach (GameObject go in Scene.ActiveObjects())
                foreach (Component c in go.components)
                    if (c is Collider2D col && !col.destroyed && col.enabled) l.Add(col);
            return l;
        }

        static IEnumerable<Collider2D> Candidates(int layerMask)
        {
            foreach (Collider2D c in Enabled())
                if ((layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
        }

        static int Fill(IEnumerable<Collider2D> found, Collider2D[] results)
        {
            int n = 0;
            foreach (Collider2D c in found)
            {
                if (n >= results.Length) break;
                results[n++] = c;
            }
            return n;
        }

        static IEnumerable<Collider2D> AtPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in Candidates(layerMask))
                if (Shapes.Contains(c, point)) yield return c;
        }

        static IEnumerable<Collider2D> InCircle(Vector2 point, float radius, int layerMask)
        {
            foreach (Collider2D c in Candidates(layerMask))
                if (Shapes.OverlapCircle(c, point, radius)) yield return c;
        }

        static IEnumerable<Collider2D> InArea(Vector2 a, Vector2 b, int layerMask)
        {
            Vector2 min = Vector2.Min(a, b), max = Vector2.Max(a, b);
            Vector2[] box = { min, new Vector2(max.x, min.y), max, new Vector2(min.x, max.y) };
            foreach (Collider2D c in Candidates(layerMask))
                if (Shapes.OverlapPolygon(c, box)) yield return c;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { foreach (Collider2D c in AtPoint(point, layerMask)) return c; return null; }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) { return new List<Collider2D>(AtPoint(point, layerMask)).ToArray(); }
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask) { return Fill(AtPoint(point, layerMask), results); }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) { foreach (Collider2D c in InCircle(point, radius, layerMask)) return c; return null; }
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) { return Fill(InCircle(point, radius, layerMask), results); }
        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask) { return Fill(InArea(pointA, pointB, layerMask), results); }

        // Hits along the ray within distance, nearest first.
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (float.IsInfinity(distance) || distance > 1e6f) distance = 1e6f;
            foreach (Collider2D c in Candidates(layerMask))
            {
                float t;
                if (!Shapes.Raycast(c, origin, dir, distance, out t)) continue;
                hits.Add(new RaycastHit2D { collider = c, point = origin + dir * t, distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            List<RaycastHit2D> h = Cast(origin, direction, distance, layerMask);
            int n = Math.Min(h.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = h[i];
            return n;
        }

        // A 3D ray (from a camera) meets the colliders where it crosses their z; for 2D colliders seen along z
        // that is the colliders under the ray's point.
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                float z = c.transform.position.z;
                float t = Math.Abs(ray.direction.z) < 1e-6f ? 0f : (z - ray.origin.z) / ray.direction.z;
                if (t < 0f || t > distance) continue;
                Vector3 p = ray.origin + ray.direction * t;
                if (Shapes.Contains(c, p)) hits.Add(new RaycastHit2D { collider = c, point = p, distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // One fixed step: bodies move by their velocity, then pairs that touch get OnTrigger*2D (one of them a
        // trigger) or OnCollision*2D (neither), when one of the two has a Rigidbody2D; as in the engine, disabled
        // behaviours get them too.
        internal static void Step(float dt)
        {
            // Unlike Unity, no gravity and no collision response apply here: Dynamic and Kinematic
            // bodies alike just move by velocity and angularVelocity, so overlapping bodies pass
            // through each other.
            foreach (GameObject go in Scene.ActiveObjects())
                foreach (Component c in go.components.ToArray())
                    if (c is Rigidbody2D rb && !rb.destroyed && rb.bodyType != RigidbodyType2D.Static)
                    {
                        if (rb.velocity != Vector2.zero) rb.transform.position += (Vector3)(rb.velocity * dt);
                        if (rb.angularVelocity != 0f) rb.transform.Rotate(0f, 0f, rb.angularVelocity * dt);
                    }
            if (!Lifecycle.AnyContactReceivers()) { touching.Clear(); return; }
            List<Collider2D> all = Enabled();
            Rigidbody2D[] bodies = new Rigidbody2D[all.Count];
            Bounds[] boxes = new Bounds[all.Count];
            for (int i = 0; i < all.Count; i++) { bodies[i] = all[i].attachedRigidbody; boxes[i] = all[i].bounds; }
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    // Unity by default sends no collision messages for a pair where neither body
                    // is Dynamic (Kinematic against Kinematic or Static). This stub never checks
                    // bodyType, so it sends them for any pair where at least one collider has a
                    // Rigidbody2D of any type.
                    if ((bodies[i] == null && bodies[j] == null) || (bodies[i] != null && bodies[i] == bodies[j])) continue;
                    Vector3 a0 = boxes[i].min, a1 = boxes[i].max, b0 = boxes[j].min, b1 = boxes[j].max;
                    if (a0.x > b1.x || b0.x > a1.x || a0.y > b1.y || b0.y > a1.y) continue;
                    if (Shapes.Overlap(all[i], all[j])) now.Add((all[i], all[j]));
                }
            foreach (var p in now) Contact(p.Item1, p.Item2, touching.Contains(p) ? "Stay" : "Enter");
            foreach (var p in touching)
                if (!now.Contains(p) && Object.Alive(p.Item1) && Object.Alive(p.Item2)) Contact(p.Item1, p.Item2, "Exit");
            touching = now;
        }

        static void Contact(Collider2D a, Collider2D b, string phase)
        {
            if (a.isTrigger || b.isTrigger)
            {
                Send(a.gameObject, "OnTrigger" + phase + "2D", b);
                Send(b.gameObject, "OnTrigger" + phase + "2D", a);
                return;
            }
            Send(a.gameObject, "OnCollision" + phase + "2D", Collision(a, b));
            Send(b.gameObject, "OnCollision" + phase + "2D", Collision(b, a));
        }

        static Collision2D Collision(Collider2D self, Collider2D other)
        {
            Vector2 p = Shapes.ContactPoint(self, other);
            // The normal is the direction between the two transform positions, and the point comes
            // from Shapes.ContactPoint. In Unity both come from where the colliders' surfaces
            // actually touch, so they differ for off-centre or non-circular contacts.
            Vector2 n = ((Vector2)self.transform.position - (Vector2)other.transform.position).normalized;
            return new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { point = p, normal = n } } };
        }

        static void Send(GameObject go, string message, object arg)
        {
            if (!Object.Alive(go) || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && Lifecycle.Find(mb.GetType(), message, 1) != null) Lifecycle.InvokeWith(mb, message, arg);
        }

        internal static void Reset() { touching.Clear(); }
    }
}
