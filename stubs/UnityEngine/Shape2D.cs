// Stand-in helper for the Unity engine API's 2D physics: a collider's shape in world space (closed polygons, open edge
// chains, circles) with the point, ray and overlap tests Physics2D uses.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class Shape2D
    {
        internal readonly List<Vector2[]> Polygons = new List<Vector2[]>();
        internal readonly List<Vector2[]> Chains = new List<Vector2[]>();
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
            foreach (Vector2[] c in Chains) foreach (Vector2 v in c) Grow(v, 0f);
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
        /// part hits at 0 with the normal against the ray when startInColliders, else the whole shape is skipped.</summary>
        internal bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, bool startInColliders, out float distance, out Vector2 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector2.zero;
            if (Empty) return false;
            if (ContainsPoint(origin))
            {
                if (!startInColliders) return false;
                distance = 0f;
                normal = -dir;
                return true;
            }
            if (dir.sqrMagnitude < 1e-12f) return false;
            foreach (Vector2[] poly in Polygons) RaySegments(poly, true, origin, dir, maxDistance, ref distance, ref normal);
            foreach (Vector2[] chain in Chains) RaySegments(chain, false, origin, dir, maxDistance, ref distance, ref normal);
            for (int i = 0; i < CircleCentres.Count; i++)
            {
                Vector2 m = origin - CircleCentres[i];
                float r = CircleRadii[i];
                float b = Vector2.Dot(m, dir);
                float c = m.sqrMagnitude - r * r;
                float disc = b * b - c;
                if (disc < 0f) continue;
                float t = -b - (float)System.Math.Sqrt(disc);
                if (t >= 0f && t <= maxDistance && t < distance)
                {
                    distance = t;
                    normal = (origin + dir * t - CircleCentres[i]).normalized;
                }
            }
            return !float.IsPositiveInfinity(distance);
        }

        private static void RaySegments(Vector2[] pts, bool closed, Vector2 o, Vector2 d, float maxDistance, ref float best, ref Vector2 normal)
        {
            int n = pts.Length;
            int count = closed ? n : n - 1;
            for (int i = 0; i < count; i++)
            {
                Vector2 p = pts[i], q = pts[(i + 1) % n];
                Vector2 e = q - p;
                float denom = Cross(d, e);
                if (System.Math.Abs(denom) < 1e-12f) continue;
                Vector2 w = p - o;
                float t = Cross(w, e) / denom;
                float u = Cross(w, d) / denom;
                if (t < 0f || t > maxDistance || u < 0f || u > 1f || t >= best) continue;
                best = t;
                Vector2 nrm = new Vector2(e.y, -e.x).normalized;
                if (Vector2.Dot(nrm, d) > 0f) nrm = -nrm;
                normal = nrm;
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

        private static IEnumerable<Vector2[]> Segments(Vector2[] pts, bool closed)
        {
            int n = pts.Length;
            int count = closed ? (n > 2 ? n : n - 1) : n - 1;
            for (int i = 0; i < count; i++) yield return new Vector2[] { pts[i], pts[(i + 1) % n] };
        }

        private IEnumerable<Vector2[]> AllSegments()
        {
            foreach (Vector2[] p in Polygons) foreach (Vector2[] s in Segments(p, true)) yield return s;
            foreach (Vector2[] c in Chains) foreach (Vector2[] s in Segments(c, false)) yield return s;
        }

        private bool AnyVertexInside(Shape2D other)
        {
            foreach (Vector2[] p in Polygons) if (p.Length > 0 && other.ContainsPoint(p[0])) return true;
            foreach (Vector2[] c in Chains) if (c.Length > 0 && other.ContainsPoint(c[0])) return true;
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
    }
}
