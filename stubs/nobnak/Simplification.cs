// Stand-in for nobnak.Geometry (nobnak.Geometry.Simplification): mesh simplification by edge collapse with a cost queue.
using System.Collections.Generic;
using UnityEngine;

namespace nobnak.Geometry
{
    /// <summary>
    /// Edge-collapse simplification. Every edge gets a cost (its squared length, weighted so that the outline
    /// of an open mesh goes last, and its straight runs before its corners, and collapses that would fold or flatten
    /// a face later still); costs.RemoveFront() gives the cheapest edge still in the mesh, and CollapseEdge
    /// merges its two vertices, removing the faces that held the edge. ToMesh gives the compacted result.
    /// </summary>
    public class Simplification
    {
        /// <summary>A candidate collapse: merge V1 into V0 and put V0 at Target.</summary>
        public class EdgeCost
        {
            public readonly int V0;
            public readonly int V1;
            public readonly float Cost;
            public readonly Vector3 Target;
            internal readonly int m_Version0;
            internal readonly int m_Version1;

            internal EdgeCost(int v0, int v1, float cost, Vector3 target, int version0, int version1)
            {
                V0 = v0;
                V1 = v1;
                Cost = cost;
                Target = target;
                m_Version0 = version0;
                m_Version1 = version1;
            }
        }

        /// <summary>The faces of the mesh and, for each vertex, the live faces that use it.</summary>
        public class FaceDatabase
        {
            internal readonly List<int[]> m_Faces = new List<int[]>();
            internal readonly List<bool> m_Alive = new List<bool>();
            internal HashSet<int>[] m_VertexFaces;

            /// <summary>Number of live faces.</summary>
            public int FaceCount { get; internal set; }

            internal void Kill(int face)
            {
                if (!m_Alive[face]) return;
                m_Alive[face] = false;
                foreach (int v in m_Faces[face]) m_VertexFaces[v].Remove(face);
                FaceCount--;
            }
        }

        /// <summary>Min-priority queue of edge costs; entries made stale by earlier collapses are skipped.</summary>
        public class CostQueue
        {
            private readonly Simplification m_Owner;
            private readonly PriorityQueue<EdgeCost, float> m_Queue = new PriorityQueue<EdgeCost, float>();

            internal CostQueue(Simplification owner)
            {
                m_Owner = owner;
            }

            internal void Add(EdgeCost edge)
            {
                m_Queue.Enqueue(edge, edge.Cost);
            }

            /// <summary>Removes and returns the cheapest edge that still exists; null when none is left.</summary>
            public EdgeCost RemoveFront()
            {
                while (m_Queue.Count > 0)
                {
                    EdgeCost edge = m_Queue.Dequeue();
                    if (m_Owner.IsValid(edge)) return edge;
                }
                return null;
            }
        }

        public FaceDatabase faceDb;
        public CostQueue costs;

        private readonly Vector3[] m_Positions;
        private readonly bool[] m_VertexAlive;
        private readonly int[] m_Versions;
        // Cost multiplier for collapsing an edge whose two ends are both on the outline through the inside (pinching),
        // or an outline edge between two corners.
        private readonly float m_PinchWeight;
        // Cost multiplier for collapsing an outline edge.
        private readonly float m_BoundaryWeight;

        /// <summary>
        /// pinchWeight and boundaryWeight multiply the squared length of edges that would change the outline of
        /// an open mesh (the game passes 1000 and 10), so the outline is kept as long as possible.
        /// </summary>
        public Simplification(Vector3[] vertices, int[] triangles, float pinchWeight, float boundaryWeight)
        {
            m_PinchWeight = Mathf.Max(1f, pinchWeight);
            m_BoundaryWeight = Mathf.Max(1f, boundaryWeight);
            m_Positions = (Vector3[])vertices.Clone();
            m_VertexAlive = new bool[vertices.Length];
            m_Versions = new int[vertices.Length];

            faceDb = new FaceDatabase();
            faceDb.m_VertexFaces = new HashSet<int>[vertices.Length];
            for (int i = 0; i < vertices.Length; i++) faceDb.m_VertexFaces[i] = new HashSet<int>();

            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                if (a < 0 || b < 0 || c < 0 || a >= vertices.Length || b >= vertices.Length || c >= vertices.Length) continue;
                if (a == b || b == c || c == a) continue;
                int face = faceDb.m_Faces.Count;
                faceDb.m_Faces.Add(new int[] { a, b, c });
                faceDb.m_Alive.Add(true);
                faceDb.m_VertexFaces[a].Add(face);
                faceDb.m_VertexFaces[b].Add(face);
                faceDb.m_VertexFaces[c].Add(face);
                m_VertexAlive[a] = m_VertexAlive[b] = m_VertexAlive[c] = true;
                faceDb.FaceCount++;
            }

            costs = new CostQueue(this);
            QueueAllEdges();
        }

        /// <summary>
        /// Merges the edge's second vertex into its first, removing every face that held both.
        /// </summary>
        public void CollapseEdge(EdgeCost edge)
        {
            if (edge == null) return;
            int keep = edge.V0, remove = edge.V1;

            List<int> facesOfRemoved = new List<int>(faceDb.m_VertexFaces[remove]);
            foreach (int face in facesOfRemoved)
            {
                int[] f = faceDb.m_Faces[face];
                if (f[0] == keep || f[1] == keep || f[2] == keep)
                {
                    faceDb.Kill(face);
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (f[i] == remove) f[i] = keep;
                    }
                    faceDb.m_VertexFaces[keep].Add(face);
                }
            }
            faceDb.m_VertexFaces[remove].Clear();
            m_VertexAlive[remove] = false;
            m_Versions[remove]++;

            m_Positions[keep] = edge.Target;
            m_Versions[keep]++;
            if (faceDb.m_VertexFaces[keep].Count == 0)
            {
                m_VertexAlive[keep] = false;
                return;
            }
            // The neighbours' faces changed shape too, so their edges are costed again (older entries go stale).
            HashSet<int> neighbours = Neighbours(keep);
            foreach (int neighbour in neighbours) m_Versions[neighbour]++;
            foreach (int neighbour in neighbours)
            {
                QueueEdge(keep, neighbour);
                foreach (int second in Neighbours(neighbour))
                {
                    if (second != keep) QueueEdge(neighbour, second);
                }
            }
        }

        /// <summary>The simplified mesh, with only the vertices its faces use.</summary>
        public void ToMesh(out Vector3[] vertices, out int[] triangles)
        {
            int[] remap = new int[m_Positions.Length];
            for (int i = 0; i < remap.Length; i++) remap[i] = -1;
            List<Vector3> outVertices = new List<Vector3>();
            List<int> outTriangles = new List<int>();
            for (int face = 0; face < faceDb.m_Faces.Count; face++)
            {
                if (!faceDb.m_Alive[face]) continue;
                foreach (int v in faceDb.m_Faces[face])
                {
                    if (remap[v] < 0)
                    {
                        remap[v] = outVertices.Count;
                        outVertices.Add(m_Positions[v]);
                    }
                    outTriangles.Add(remap[v]);
                }
            }
            vertices = outVertices.ToArray();
            triangles = outTriangles.ToArray();
        }

        internal bool IsValid(EdgeCost edge)
        {
            if (edge == null) return false;
            if (!m_VertexAlive[edge.V0] || !m_VertexAlive[edge.V1]) return false;
            if (m_Versions[edge.V0] != edge.m_Version0 || m_Versions[edge.V1] != edge.m_Version1) return false;
            return SharedFaceCount(edge.V0, edge.V1) > 0;
        }

        internal void QueueAllEdges()
        {
            for (int face = 0; face < faceDb.m_Faces.Count; face++)
            {
                if (!faceDb.m_Alive[face]) continue;
                int[] f = faceDb.m_Faces[face];
                for (int i = 0; i < 3; i++)
                {
                    int a = f[i], b = f[(i + 1) % 3];
                    // Each undirected edge once per face side; duplicates are harmless.
                    if (a < b || SharedFaceCount(a, b) == 1) QueueEdge(a, b);
                }
            }
        }

        private void QueueEdge(int a, int b)
        {
            float lengthSq = (m_Positions[a] - m_Positions[b]).sqrMagnitude;
            bool edgeOnOutline = SharedFaceCount(a, b) == 1;
            bool aOnOutline = IsOnOutline(a), bOnOutline = IsOnOutline(b);

            int keep = a, remove = b;
            Vector3 target = (m_Positions[a] + m_Positions[b]) * 0.5f;
            float cost = lengthSq;
            if (edgeOnOutline)
            {
                // Along the outline, a point where it runs straight is merged into its neighbour, so the shape keeps
                // its corners.
                cost = lengthSq * m_BoundaryWeight;
                if (IsStraightOutlinePoint(b))
                {
                    target = m_Positions[a];
                }
                else if (IsStraightOutlinePoint(a))
                {
                    keep = b;
                    remove = a;
                    target = m_Positions[b];
                }
                else
                {
                    cost = lengthSq * m_PinchWeight;
                }
            }
            else if (aOnOutline && bOnOutline)
            {
                cost = lengthSq * m_PinchWeight;
            }
            else if (aOnOutline)
            {
                target = m_Positions[a];
            }
            else if (bOnOutline)
            {
                keep = b;
                remove = a;
                target = m_Positions[b];
            }
            if (FoldsOver(keep, remove, target))
            {
                cost *= m_PinchWeight * m_BoundaryWeight;
            }
            costs.Add(new EdgeCost(keep, remove, cost, target, m_Versions[keep], m_Versions[remove]));
        }

        private int SharedFaceCount(int a, int b)
        {
            int count = 0;
            HashSet<int> facesA = faceDb.m_VertexFaces[a], facesB = faceDb.m_VertexFaces[b];
            if (facesA.Count > facesB.Count)
            {
                HashSet<int> swap = facesA;
                facesA = facesB;
                facesB = swap;
            }
            foreach (int face in facesA)
            {
                if (facesB.Contains(face)) count++;
            }
            return count;
        }

        private HashSet<int> Neighbours(int v)
        {
            HashSet<int> result = new HashSet<int>();
            foreach (int face in faceDb.m_VertexFaces[v])
            {
                foreach (int w in faceDb.m_Faces[face])
                {
                    if (w != v) result.Add(w);
                }
            }
            return result;
        }

        // True when moving keep and remove to target would turn a face that stays round or flatten it.
        private bool FoldsOver(int keep, int remove, Vector3 target)
        {
            foreach (int v in new int[] { keep, remove })
            {
                foreach (int face in faceDb.m_VertexFaces[v])
                {
                    int[] f = faceDb.m_Faces[face];
                    if ((f[0] == keep || f[1] == keep || f[2] == keep) && (f[0] == remove || f[1] == remove || f[2] == remove)) continue;
                    Vector3 a = m_Positions[f[0]], b = m_Positions[f[1]], c = m_Positions[f[2]];
                    Vector3 before = Vector3.Cross(b - a, c - a);
                    if (f[0] == v) a = target;
                    if (f[1] == v) b = target;
                    if (f[2] == v) c = target;
                    Vector3 after = Vector3.Cross(b - a, c - a);
                    if (Vector3.Dot(before, after) <= 0.01f * before.sqrMagnitude) return true;
                }
            }
            return false;
        }

        // True when v has exactly two outline neighbours and lies on the line between them.
        private bool IsStraightOutlinePoint(int v)
        {
            List<int> ends = new List<int>();
            foreach (int w in Neighbours(v))
            {
                if (SharedFaceCount(v, w) == 1) ends.Add(w);
            }
            if (ends.Count != 2) return false;
            Vector3 toFirst = m_Positions[ends[0]] - m_Positions[v], toSecond = m_Positions[ends[1]] - m_Positions[v];
            return Vector3.Cross(toFirst, toSecond).sqrMagnitude <= 1e-8f * toFirst.sqrMagnitude * toSecond.sqrMagnitude
                && Vector3.Dot(toFirst, toSecond) < 0f;
        }

        private bool IsOnOutline(int v)
        {
            foreach (int w in Neighbours(v))
            {
                if (SharedFaceCount(v, w) == 1) return true;
            }
            return false;
        }
    }
}
