// Stand-in helper for the Unity engine API's 2D physics: a collider's shape in world space (closed polygons, circles) with the point, ray, overlap and penetration tests Physics2D uses.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class Shape2D
    {
        internal readonly List<Vector2[]> Polygons = new List<Vector2[]>();
        internal readonly List<Vector2> CircleCentres = new List<Vector2>();
        internal readonly List<float> CircleRadii = new List<float>();
        internal Vector2 Min;
        internal Vector2 Max;
        internal bool Empty = true;

        internal void Finish()
        {
            Min = new Vector2(float.MaxValue, float.MaxValue);
            Max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2[] p in Polygons) foreach (Vector2 v in p) Grow(v, 0f);
            for (int i = 0; i < CircleCentres.Count; i++) Grow(CircleCentres[i], CircleRadii[i]);
        }

        private void Grow(Vector2 v, float r)
        {
            Empty = false;
            Min = new Vector2(System.Math.Min(Min.x, v.x - r), System.Math.Min(Min.y, v.y - r));
            Max = new Vector2(System.Math.Max(Max.x, v.x + r), System.Math.Max(Max.y, v.y + r));
        }

        private static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        internal static bool PointInPolygon(Vector2[] poly, Vector2 p)
        {
            if (poly.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[i], b = poly[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        internal bool ContainsPoint(Vector2 p)
        {
            if (Empty || p.x < Min.x || p.y < Min.y || p.x > Max.x || p.y > Max.y) return false;
            foreach (Vector2[] poly in Polygons) if (PointInPolygon(poly, p)) return true;
            for (int i = 0; i < CircleCentres.Count; i++) if ((p - CircleCentres[i]).sqrMagnitude <= CircleRadii[i] * CircleRadii[i]) return true;
            return false;
        }

        /// <summary>Nearest hit of the ray origin + t*dir (dir unit length), 0 &lt;= t &lt;= maxDistance. A ray starting inside a closed
        /// part hits at 0 (Unity's queriesStartInColliders default).</summary>
        internal bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance)
        {
            distance = float.PositiveInfinity;
            if (Empty) return false;
            if (ContainsPoint(origin))
            {
                distance = 0f;
                return true;
            }
            if (dir.sqrMagnitude < 1e-12f) return false;
            foreach (Vector2[] poly in Polygons) RaySegments(poly, origin, dir, maxDistance, ref distance);
            for (int i = 0; i < CircleCentres.Count; i++)
            {
                Vector2 m = origin - CircleCentres[i];
                float r = CircleRadii[i];
                float b = Vector2.Dot(m, dir);
                float c = m.sqrMagnitude - r * r;
                float disc = b * b - c;
                if (disc < 0f) continue;
                float t = -b - (float)System.Math.Sqrt(disc);
                if (t >= 0f && t <= maxDistance && t < distance) distance = t;
            }
            return !float.IsPositiveInfinity(distance);
        }

        private static void RaySegments(Vector2[] pts, Vector2 o, Vector2 d, float maxDistance, ref float best)
        {
            int n = pts.Length;
            // As in Box2D, only an edge the ray enters through is a hit (one from a point on an edge going out is not).
            float area = 0f;
            for (int i = 0; i < n; i++) area += Cross(pts[i], pts[(i + 1) % n]);
            for (int i = 0; i < n; i++)
            {
                Vector2 p = pts[i], q = pts[(i + 1) % n];
                Vector2 e = q - p;
                float denom = Cross(d, e);
                if (System.Math.Abs(denom) < 1e-12f || denom * area > 0f) continue;
                Vector2 w = p - o;
                float t = Cross(w, e) / denom;
                float u = Cross(w, d) / denom;
                if (t < 0f || t > maxDistance || u < 0f || u > 1f || t >= best) continue;
                best = t;
            }
        }

        private static int Orient(Vector2 a, Vector2 b, Vector2 c)
        {
            float v = Cross(b - a, c - a);
            if (System.Math.Abs(v) < 1e-9f) return 0;
            return v > 0f ? 1 : -1;
        }

        private static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            return p.x <= System.Math.Max(a.x, b.x) && p.x >= System.Math.Min(a.x, b.x) && p.y <= System.Math.Max(a.y, b.y) && p.y >= System.Math.Min(a.y, b.y);
        }

        internal static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            int o1 = Orient(a, b, c), o2 = Orient(a, b, d), o3 = Orient(c, d, a), o4 = Orient(c, d, b);
            if (o1 != o2 && o3 != o4) return true;
            if (o1 == 0 && OnSegment(a, b, c)) return true;
            if (o2 == 0 && OnSegment(a, b, d)) return true;
            if (o3 == 0 && OnSegment(c, d, a)) return true;
            if (o4 == 0 && OnSegment(c, d, b)) return true;
            return false;
        }

        internal static float SegmentDistanceSq(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            float t = len > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len) : 0f;
            return (a + ab * t - p).sqrMagnitude;
        }

        private static IEnumerable<Vector2[]> Segments(Vector2[] pts)
        {
            int n = pts.Length;
            int count = n > 2 ? n : n - 1;
            for (int i = 0; i < count; i++) yield return new Vector2[] { pts[i], pts[(i + 1) % n] };
        }

        private IEnumerable<Vector2[]> AllSegments()
        {
            foreach (Vector2[] p in Polygons) foreach (Vector2[] s in Segments(p)) yield return s;
        }

        private bool AnyVertexInside(Shape2D other)
        {
            foreach (Vector2[] p in Polygons) if (p.Length > 0 && other.ContainsPoint(p[0])) return true;
            for (int i = 0; i < CircleCentres.Count; i++) if (other.ContainsPoint(CircleCentres[i])) return true;
            return false;
        }

        /// <summary>True when the two shapes touch or overlap.</summary>
        internal static bool Overlap(Shape2D a, Shape2D b)
        {
            if (a.Empty || b.Empty) return false;
            if (a.Max.x < b.Min.x || b.Max.x < a.Min.x || a.Max.y < b.Min.y || b.Max.y < a.Min.y) return false;
            // One inside the other (no edges cross): a vertex or centre of one lies in the other's closed parts.
            if (a.AnyVertexInside(b) || b.AnyVertexInside(a)) return true;
            List<Vector2[]> segB = new List<Vector2[]>(b.AllSegments());
            foreach (Vector2[] sa in a.AllSegments())
            {
                foreach (Vector2[] sb in segB) if (SegmentsIntersect(sa[0], sa[1], sb[0], sb[1])) return true;
                for (int i = 0; i < b.CircleCentres.Count; i++) if (SegmentDistanceSq(sa[0], sa[1], b.CircleCentres[i]) <= b.CircleRadii[i] * b.CircleRadii[i]) return true;
            }
            for (int i = 0; i < a.CircleCentres.Count; i++)
            {
                foreach (Vector2[] sb in segB) if (SegmentDistanceSq(sb[0], sb[1], a.CircleCentres[i]) <= a.CircleRadii[i] * a.CircleRadii[i]) return true;
                for (int j = 0; j < b.CircleCentres.Count; j++)
                {
                    float r = a.CircleRadii[i] + b.CircleRadii[j];
                    if ((a.CircleCentres[i] - b.CircleCentres[j]).sqrMagnitude <= r * r) return true;
                }
            }
            return false;
        }

        // ---- penetration (contacts) ----
        /// <summary>Deepest overlap of a into b, found from a's vertices and circles against b's parts and b's against a's:
        /// normal is the direction that pushes a out of b, depth is how far (negative: the gap). False when the shapes are
        /// farther apart than skin.</summary>
        internal static bool Penetration(Shape2D a, Shape2D b, float skin, out Vector2 normal, out float depth, out Vector2 point)
        {
            normal = Vector2.zero;
            point = Vector2.zero;
            depth = float.NegativeInfinity;
            if (a.Empty || b.Empty) return false;
            if (a.Max.x + skin < b.Min.x || b.Max.x + skin < a.Min.x || a.Max.y + skin < b.Min.y || b.Max.y + skin < a.Min.y) return false;
            a.PointsInto(b, 1f, ref normal, ref depth, ref point);
            b.PointsInto(a, -1f, ref normal, ref depth, ref point);
            return depth > -skin;
        }

        // Each vertex (radius 0) and circle of this shape against other; sign -1 turns the normal for the other side.
        private void PointsInto(Shape2D other, float sign, ref Vector2 normal, ref float depth, ref Vector2 point)
        {
            foreach (Vector2[] p in Polygons) foreach (Vector2 v in p) other.PointDepth(v, 0f, sign, ref normal, ref depth, ref point);
            for (int i = 0; i < CircleCentres.Count; i++) other.PointDepth(CircleCentres[i], CircleRadii[i], sign, ref normal, ref depth, ref point);
        }

        private void PointDepth(Vector2 p, float r, float sign, ref Vector2 normal, ref float depth, ref Vector2 point)
        {
            foreach (Vector2[] poly in Polygons)
            {
                bool inside = PointInPolygon(poly, p);
                float area = 0f, nearest = float.PositiveInfinity;
                Vector2 escape = Vector2.zero;
                for (int i = 0; i < poly.Length; i++) area += Cross(poly[i], poly[(i + 1) % poly.Length]);
                for (int i = 0; i < poly.Length; i++)
                {
                    Vector2 q = poly[i], e = poly[(i + 1) % poly.Length] - q;
                    float t = Mathf.Clamp01(Vector2.Dot(p - q, e) / e.sqrMagnitude);
                    Vector2 away = p - (q + e * t);
                    float d = away.magnitude;
                    if (d >= nearest) continue;
                    nearest = d;
                    // Inside: out through the nearest edge, along its outward normal; outside: away from the nearest point.
                    escape = inside ? (area > 0f ? new Vector2(e.y, -e.x) : new Vector2(-e.y, e.x)).normalized : (d > 1e-6f ? away / d : escape);
                }
                if (escape != Vector2.zero) Candidate(inside ? r + nearest : r - nearest, escape * sign, p, ref normal, ref depth, ref point);
            }
            for (int i = 0; i < CircleCentres.Count; i++)
            {
                Vector2 away = p - CircleCentres[i];
                float d = away.magnitude;
                Candidate(r + CircleRadii[i] - d, (d > 1e-6f ? away / d : Vector2.up) * sign, p, ref normal, ref depth, ref point);
            }
        }

        // The deepest point of all decides the contact.
        private static void Candidate(float d, Vector2 n, Vector2 p, ref Vector2 normal, ref float depth, ref Vector2 point)
        {
            if (d > depth) { depth = d; normal = n; point = p; }
        }
    }
}
