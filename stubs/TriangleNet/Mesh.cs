// Stand-in for Triangle.NET (TriangleNet.Mesh and TriangleNet.Behavior): constrained Delaunay triangulation of one closed outline, with refinement.
using System;
using System.Collections.Generic;
using TriangleNet.Data;
using TriangleNet.Geometry;

namespace TriangleNet
{
    /// <summary>Meshing options. MinAngle (degrees) is the quality goal of Refine.</summary>
    public class Behavior
    {
        public double MinAngle = 20.0;
    }

    /// <summary>
    /// Triangulate: the segments' closed outline is ear-clipped (so no triangle lies outside it), then edges are
    /// flipped until every non-segment edge is locally Delaunay (a constrained Delaunay triangulation).
    /// Refine: triangles over the area limit, or under MinAngle while still large, get their longest edge split at
    /// its midpoint (with the neighbour across it), followed by Delaunay flips around the new point. Segment
    /// midpoints stay on the outline, so the mesh stays inside it. Triangles are counter-clockwise.
    /// </summary>
    public class Mesh
    {
        public Behavior behavior = new Behavior();

        /// <summary>Hole seed points; the outline is never holed here, so this stays empty.</summary>
        public List<Vertex> Holes = new List<Vertex>();

        // Hard cap on the number of vertices refinement may reach.
        private const int k_MaxVertices = 200000;

        private readonly List<Vertex> m_Vertices = new List<Vertex>();
        private readonly List<int[]> m_Tris = new List<int[]>();
        // Directed edge (a -> b) -> index of the triangle holding it in counter-clockwise order.
        private readonly Dictionary<long, int> m_EdgeTri = new Dictionary<long, int>();
        // Undirected constraint segments.
        private readonly HashSet<long> m_Segments = new HashSet<long>();

        public ICollection<Vertex> Vertices
        {
            get { return m_Vertices; }
        }

        public ICollection<Triangle> Triangles
        {
            get
            {
                List<Triangle> list = new List<Triangle>(m_Tris.Count);
                foreach (int[] t in m_Tris)
                {
                    list.Add(new Triangle(m_Vertices[t[0]], m_Vertices[t[1]], m_Vertices[t[2]]));
                }
                return list;
            }
        }

        /// <summary>Gives the vertices IDs 0..n-1 in Vertices order.</summary>
        public void Renumber()
        {
            for (int i = 0; i < m_Vertices.Count; i++)
            {
                m_Vertices[i].ID = i;
            }
        }

        // ---------------------------------------------------------------- triangulation

        public void Triangulate(InputGeometry input)
        {
            m_Vertices.Clear();
            m_Tris.Clear();
            m_EdgeTri.Clear();
            m_Segments.Clear();

            // Merge points at the same position.
            int[] unique = new int[input.Count];
            Dictionary<(double, double), int> byPosition = new Dictionary<(double, double), int>();
            for (int i = 0; i < input.Count; i++)
            {
                var key = (input.m_X[i], input.m_Y[i]);
                int index;
                if (!byPosition.TryGetValue(key, out index))
                {
                    index = AddVertex(input.m_X[i], input.m_Y[i]);
                    byPosition[key] = index;
                }
                unique[i] = index;
            }

            List<int> loop = BuildLoop(input, unique);
            if (loop.Count < 3)
            {
                return;
            }

            double signedArea = 0.0;
            for (int i = 0; i < loop.Count; i++)
            {
                Vertex a = m_Vertices[loop[i]], b = m_Vertices[loop[(i + 1) % loop.Count]];
                signedArea += a.X * b.Y - b.X * a.Y;
            }
            if (signedArea < 0.0)
            {
                loop.Reverse();
            }

            for (int i = 0; i < loop.Count; i++)
            {
                m_Segments.Add(UndirectedKey(loop[i], loop[(i + 1) % loop.Count]));
            }

            EarClip(loop);
            MakeDelaunay();
        }

        // Follows the segments from the first one into a closed loop of unique vertex indices.
        private List<int> BuildLoop(InputGeometry input, int[] unique)
        {
            List<int> loop = new List<int>();
            int segmentCount = input.m_SegmentStart.Count;
            if (segmentCount == 0)
            {
                // No segments: the points in order are the outline.
                for (int i = 0; i < unique.Length; i++) loop.Add(unique[i]);
            }
            else
            {
                Dictionary<int, int> next = new Dictionary<int, int>();
                for (int s = 0; s < segmentCount; s++)
                {
                    int a = input.m_SegmentStart[s], b = input.m_SegmentEnd[s];
                    if (a < 0 || b < 0 || a >= unique.Length || b >= unique.Length) continue;
                    if (!next.ContainsKey(a)) next[a] = b;
                }
                int start = input.m_SegmentStart[0];
                int current = start;
                HashSet<int> seen = new HashSet<int>();
                while (current >= 0 && current < unique.Length && seen.Add(current))
                {
                    loop.Add(unique[current]);
                    int following;
                    if (!next.TryGetValue(current, out following)) break;
                    current = following;
                }
            }

            // Drop repeats of the same position (consecutive, or the closing point).
            List<int> cleaned = new List<int>();
            HashSet<int> used = new HashSet<int>();
            foreach (int v in loop)
            {
                if (used.Add(v)) cleaned.Add(v);
            }
            return cleaned;
        }

        private void EarClip(List<int> loop)
        {
            List<int> poly = new List<int>(loop);
            int guard = 0;
            int cursor = 0;
            while (poly.Count > 3 && guard++ < 100000)
            {
                int n = poly.Count;
                int ear = -1;
                for (int k = 0; k < n; k++)
                {
                    int i = (cursor + k) % n;
                    if (IsEar(poly, i))
                    {
                        ear = i;
                        break;
                    }
                }
                if (ear < 0)
                {
                    // No clean ear (self-touching or degenerate outline): take the most convex corner.
                    double best = double.MinValue;
                    for (int i = 0; i < n; i++)
                    {
                        double c = Orient(poly[(i + n - 1) % n], poly[i], poly[(i + 1) % n]);
                        if (c > best)
                        {
                            best = c;
                            ear = i;
                        }
                    }
                }
                int prev = poly[(ear + n - 1) % n], cur = poly[ear], nxt = poly[(ear + 1) % n];
                if (Orient(prev, cur, nxt) > 0.0)
                {
                    AddTriangle(prev, cur, nxt);
                }
                poly.RemoveAt(ear);
                cursor = ear > 0 ? ear - 1 : 0;
            }
            if (poly.Count == 3 && Orient(poly[0], poly[1], poly[2]) > 0.0)
            {
                AddTriangle(poly[0], poly[1], poly[2]);
            }
        }

        private bool IsEar(List<int> poly, int i)
        {
            int n = poly.Count;
            int a = poly[(i + n - 1) % n], b = poly[i], c = poly[(i + 1) % n];
            if (Orient(a, b, c) <= 0.0)
            {
                return false;
            }
            for (int k = 0; k < n; k++)
            {
                int p = poly[k];
                if (p == a || p == b || p == c) continue;
                if (Orient(a, b, p) >= 0.0 && Orient(b, c, p) >= 0.0 && Orient(c, a, p) >= 0.0)
                {
                    return false;
                }
            }
            return true;
        }

        // Flips every non-segment edge that is not locally Delaunay.
        private void MakeDelaunay()
        {
            Stack<long> edges = new Stack<long>();
            foreach (long key in m_EdgeTri.Keys) edges.Push(key);
            long guard = 0;
            long limit = 50L * (m_EdgeTri.Count + 10) * (m_EdgeTri.Count + 10);
            while (edges.Count > 0 && guard++ < limit)
            {
                long key = edges.Pop();
                int a = (int)(key >> 32), b = (int)(key & 0xffffffff);
                int c, d;
                if (TryFlip(a, b, out c, out d))
                {
                    edges.Push(DirectedKey(a, d));
                    edges.Push(DirectedKey(d, b));
                    edges.Push(DirectedKey(b, c));
                    edges.Push(DirectedKey(c, a));
                }
            }
        }

        // Flips edge a-b if it is not a segment, has triangles on both sides and fails the in-circle test.
        private bool TryFlip(int a, int b, out int c, out int d)
        {
            c = -1;
            d = -1;
            int t1, t2;
            if (!m_EdgeTri.TryGetValue(DirectedKey(a, b), out t1) || !m_EdgeTri.TryGetValue(DirectedKey(b, a), out t2))
            {
                return false;
            }
            if (m_Segments.Contains(UndirectedKey(a, b)))
            {
                return false;
            }
            c = Apex(t1, a, b);
            d = Apex(t2, b, a);
            if (!InCircle(a, b, c, d))
            {
                return false;
            }
            if (Orient(a, d, c) <= 0.0 || Orient(d, b, c) <= 0.0)
            {
                return false;
            }
            SetTriangle(t1, a, d, c);
            SetTriangle(t2, d, b, c);
            return true;
        }

        // ---------------------------------------------------------------- refinement

        /// <summary>Quality refinement to MinAngle; with halfArea, also no triangle above half the current largest area.</summary>
        public void Refine(bool halfArea)
        {
            double largest = 0.0;
            for (int t = 0; t < m_Tris.Count; t++) largest = Math.Max(largest, Area(t));
            double maxArea = halfArea ? largest * 0.5 : double.PositiveInfinity;
            RefineTo(maxArea, largest / 64.0);
        }

        /// <summary>Refines until no triangle is larger than maxArea (0 or less: no area limit), keeping MinAngle.</summary>
        public void Refine(double maxArea)
        {
            if (double.IsNaN(maxArea) || maxArea <= 0.0)
            {
                maxArea = double.PositiveInfinity;
            }
            double largest = 0.0;
            for (int t = 0; t < m_Tris.Count; t++) largest = Math.Max(largest, Area(t));
            double qualityFloor = double.IsPositiveInfinity(maxArea) ? largest / 64.0 : maxArea / 16.0;
            RefineTo(maxArea, qualityFloor);
        }

        // Splits bad triangles until none is left. A small angle is only fixed while the triangle is larger than
        // qualityFloor, which bounds the work at sharp corners of the outline where no split can help.
        private void RefineTo(double maxArea, double qualityFloor)
        {
            double minAngle = behavior != null ? behavior.MinAngle : 0.0;
            if (minAngle > 33.0) minAngle = 33.0;
            double sinMin = Math.Sin(minAngle * Math.PI / 180.0);
            bool changed = true;
            while (changed && m_Vertices.Count < k_MaxVertices)
            {
                changed = false;
                int count = m_Tris.Count;
                for (int t = 0; t < count && m_Vertices.Count < k_MaxVertices; t++)
                {
                    double area = Area(t);
                    bool tooLarge = area > maxArea;
                    bool badShape = area > qualityFloor && SmallestAngleSine(t) < sinMin;
                    if (tooLarge || badShape)
                    {
                        SplitLongestEdge(t);
                        changed = true;
                    }
                }
            }
        }

        private void SplitLongestEdge(int t)
        {
            int[] tri = m_Tris[t];
            int longest = 0;
            double best = -1.0;
            for (int i = 0; i < 3; i++)
            {
                double len = SquaredLength(tri[i], tri[(i + 1) % 3]);
                if (len > best)
                {
                    best = len;
                    longest = i;
                }
            }
            int a = tri[longest], b = tri[(longest + 1) % 3], c = tri[(longest + 2) % 3];
            Vertex va = m_Vertices[a], vb = m_Vertices[b];
            int m = AddVertex((va.X + vb.X) * 0.5, (va.Y + vb.Y) * 0.5);

            int t2;
            bool hasNeighbour = m_EdgeTri.TryGetValue(DirectedKey(b, a), out t2);
            int d = hasNeighbour ? Apex(t2, b, a) : -1;

            SetTriangle(t, a, m, c);
            AddTriangle(m, b, c);
            if (hasNeighbour)
            {
                SetTriangle(t2, b, m, d);
                AddTriangle(m, a, d);
            }
            if (m_Segments.Remove(UndirectedKey(a, b)))
            {
                m_Segments.Add(UndirectedKey(a, m));
                m_Segments.Add(UndirectedKey(m, b));
            }

            Legalize(m, c, a);
            Legalize(m, b, c);
            if (hasNeighbour)
            {
                Legalize(m, d, b);
                Legalize(m, a, d);
            }
        }

        // Restores the Delaunay property around the new point m, starting from edge u -> v of a triangle with apex m.
        private void Legalize(int m, int u, int v)
        {
            Stack<(int, int)> stack = new Stack<(int, int)>();
            stack.Push((u, v));
            int guard = 0;
            while (stack.Count > 0 && guard++ < 100000)
            {
                var edge = stack.Pop();
                int c, w;
                // TryFlip(u, v) expects the triangle holding u -> v to have apex m.
                int t;
                if (!m_EdgeTri.TryGetValue(DirectedKey(edge.Item1, edge.Item2), out t) || Apex(t, edge.Item1, edge.Item2) != m)
                {
                    continue;
                }
                if (TryFlip(edge.Item1, edge.Item2, out c, out w))
                {
                    stack.Push((edge.Item1, w));
                    stack.Push((w, edge.Item2));
                }
            }
        }

        // ---------------------------------------------------------------- helpers

        private int AddVertex(double x, double y)
        {
            Vertex v = new Vertex(x, y);
            v.ID = m_Vertices.Count;
            m_Vertices.Add(v);
            return m_Vertices.Count - 1;
        }

        private void AddTriangle(int a, int b, int c)
        {
            m_Tris.Add(null);
            SetTriangle(m_Tris.Count - 1, a, b, c);
        }

        private void SetTriangle(int t, int a, int b, int c)
        {
            int[] old = m_Tris[t];
            if (old != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    long key = DirectedKey(old[i], old[(i + 1) % 3]);
                    int owner;
                    if (m_EdgeTri.TryGetValue(key, out owner) && owner == t) m_EdgeTri.Remove(key);
                }
            }
            m_Tris[t] = new int[] { a, b, c };
            m_EdgeTri[DirectedKey(a, b)] = t;
            m_EdgeTri[DirectedKey(b, c)] = t;
            m_EdgeTri[DirectedKey(c, a)] = t;
        }

        private int Apex(int t, int a, int b)
        {
            int[] tri = m_Tris[t];
            for (int i = 0; i < 3; i++)
            {
                if (tri[i] != a && tri[i] != b) return tri[i];
            }
            return tri[0];
        }

        private static long DirectedKey(int a, int b)
        {
            return ((long)a << 32) | (uint)b;
        }

        private static long UndirectedKey(int a, int b)
        {
            return a < b ? DirectedKey(a, b) : DirectedKey(b, a);
        }

        private double Orient(int a, int b, int c)
        {
            Vertex va = m_Vertices[a], vb = m_Vertices[b], vc = m_Vertices[c];
            return (vb.X - va.X) * (vc.Y - va.Y) - (vc.X - va.X) * (vb.Y - va.Y);
        }

        // True when d lies strictly inside the circumcircle of the counter-clockwise triangle a, b, c.
        private bool InCircle(int a, int b, int c, int d)
        {
            Vertex va = m_Vertices[a], vb = m_Vertices[b], vc = m_Vertices[c], vd = m_Vertices[d];
            double adx = va.X - vd.X, ady = va.Y - vd.Y;
            double bdx = vb.X - vd.X, bdy = vb.Y - vd.Y;
            double cdx = vc.X - vd.X, cdy = vc.Y - vd.Y;
            double det = (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy)
                       - (bdx * bdx + bdy * bdy) * (adx * cdy - cdx * ady)
                       + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady);
            double scale = (adx * adx + ady * ady + bdx * bdx + bdy * bdy + cdx * cdx + cdy * cdy);
            return det > 1e-12 * scale * scale;
        }

        private double SquaredLength(int a, int b)
        {
            double dx = m_Vertices[a].X - m_Vertices[b].X, dy = m_Vertices[a].Y - m_Vertices[b].Y;
            return dx * dx + dy * dy;
        }

        private double Area(int t)
        {
            int[] tri = m_Tris[t];
            return 0.5 * Orient(tri[0], tri[1], tri[2]);
        }

        // Sine of the smallest angle: 2 * area / (product of the two longest edges).
        private double SmallestAngleSine(int t)
        {
            int[] tri = m_Tris[t];
            double l0 = Math.Sqrt(SquaredLength(tri[0], tri[1]));
            double l1 = Math.Sqrt(SquaredLength(tri[1], tri[2]));
            double l2 = Math.Sqrt(SquaredLength(tri[2], tri[0]));
            double shortest = Math.Min(l0, Math.Min(l1, l2));
            double product = l0 * l1 * l2 / Math.Max(shortest, 1e-300);
            if (product <= 0.0) return 0.0;
            return 2.0 * Area(t) / product;
        }
    }
}
