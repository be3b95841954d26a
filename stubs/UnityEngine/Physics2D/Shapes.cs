// Stand-in for UnityEngine (Unity engine): the plane geometry behind Physics2D's queries (not a Unity name).
using System;

namespace UnityEngine.StandIn
{
    internal static class Shapes
    {
        internal static bool Contains(Collider2D c, Vector2 p)
        {
            Vector2 center; float r;
            if (c.IsCircle(out center, out r)) return (p - center).sqrMagnitude <= r * r;
            return InPolygon(c.WorldPolygon(), p);
        }

        static bool InPolygon(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }

        static Vector2 Closest(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            float t = len == 0f ? 0f : Mathf.Clamp01(Vector2.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        static float EdgeDistance(Vector2[] poly, Vector2 p)
        {
            float best = float.MaxValue;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                best = Math.Min(best, (Closest(poly[j], poly[i], p) - p).magnitude);
            return best;
        }

        internal static bool OverlapCircle(Collider2D c, Vector2 center, float radius)
        {
            Vector2 cc; float r;
            if (c.IsCircle(out cc, out r)) return (cc - center).sqrMagnitude <= (r + radius) * (r + radius);
            Vector2[] poly = c.WorldPolygon();
            return InPolygon(poly, center) || EdgeDistance(poly, center) <= radius;
        }

        internal static bool OverlapPolygon(Collider2D c, Vector2[] other)
        {
            Vector2 cc; float r;
            if (c.IsCircle(out cc, out r)) return InPolygon(other, cc) || EdgeDistance(other, cc) <= r;
            return PolygonsOverlap(c.WorldPolygon(), other);
        }

        static bool PolygonsOverlap(Vector2[] a, Vector2[] b)
        {
            if (a.Length == 0 || b.Length == 0) return false;
            if (InPolygon(a, b[0]) || InPolygon(b, a[0])) return true;
            for (int i = 0, j = a.Length - 1; i < a.Length; j = i++)
                for (int k = 0, l = b.Length - 1; k < b.Length; l = k++)
                    if (SegmentsCross(a[j], a[i], b[l], b[k])) return true;
            return false;
        }

        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        static bool SegmentsCross(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2)
        {
            Vector2 r = p2 - p, s = q2 - q;
            float d = Cross(r, s);
            if (Math.Abs(d) < 1e-12f) return false;
            float t = Cross(q - p, s) / d, u = Cross(q - p, r) / d;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            Vector2 ca; float ra;
            if (a.IsCircle(out ca, out ra)) return OverlapCircle(b, ca, ra);
            return OverlapPolygon(b, a.WorldPolygon());
        }

        internal static Vector2 ContactPoint(Collider2D self, Collider2D other)
        {
            // This gives the point halfway between the two transforms, whatever the shapes are.
            // Unity reports points where the colliders' surfaces actually touch.
            Vector2 a = self.transform.position, b = other.transform.position;
            return (a + b) / 2f;
        }

        // Where the ray (unit direction) first meets the shape within distance; 0 when it starts inside.
        internal static bool Raycast(Collider2D c, Vector2 o, Vector2 d, float distance, out float t)
        {
            t = 0f;
            Vector2 cc; float r;
            if (c.IsCircle(out cc, out r))
            {
                Vector2 m = o - cc;
                if (m.sqrMagnitude <= r * r) return true;
                float b = Vector2.Dot(m, d), disc = b * b - (m.sqrMagnitude - r * r);
                if (b > 0f || disc < 0f) return false;
                t = -b - (float)Math.Sqrt(disc);
                return t <= distance;
            }
            Vector2[] poly = c.WorldPolygon();
            if (InPolygon(poly, o)) return true;
            float best = float.MaxValue;
            Vector2 rr = d * distance;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 s = poly[i] - poly[j];
                float den = Cross(rr, s);
                if (Math.Abs(den) < 1e-12f) continue;
                float tt = Cross(poly[j] - o, s) / den, u = Cross(poly[j] - o, rr) / den;
                if (tt >= 0f && tt <= 1f && u >= 0f && u <= 1f) best = Math.Min(best, tt * distance);
            }
            if (best == float.MaxValue) return false;
            t = best;
            return true;
        }
    }
}
