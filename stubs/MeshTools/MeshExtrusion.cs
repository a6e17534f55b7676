// Stand-in for the editor mesh helper MeshExtrusion (global namespace): extrudes a mesh through a list of section matrices.
using System.Collections.Generic;
using UnityEngine;

public static class MeshExtrusion
{
    // One ring of the extrusion: between section s and s + 1 at fraction f, boundary vertices pulled in by inset.
    private struct Ring
    {
        public int m_Section;
        public float m_Fraction;
        public float m_Inset;
        public float m_V;
    }

    /// <summary>
    /// Builds dst (may be src itself: src is read fully first) as the solid swept by src through the sections:
    /// a front cap (src's triangles, src's winding) at the first section, a back cap (reversed) at the last, and
    /// side walls along src's boundary edges between consecutive sections, facing outward. Caps and walls have
    /// their own vertices so the edge between them stays sharp.
    /// bevelVerts (0..0.9) pulls the boundary vertices of the two end rings toward their ring's centre; bevelTris
    /// (0..0.45) adds a ring that far into the first and last gaps, so the bevel gets its own strip of
    /// triangles. invertFaces flips every triangle; skipCaps leaves the caps out; generateUVs copies src's uv to
    /// the caps and gives the walls (src u, position along the sweep).
    /// </summary>
    public static void ExtrudeMesh(Mesh srcMesh, Mesh extrudedMesh, Matrix4x4[] extrusion, float bevelTris, float bevelVerts, bool invertFaces, bool skipCaps, bool generateUVs)
    {
        if (extrusion == null || extrusion.Length < 2)
        {
            Debug.LogError("MeshExtrusion.ExtrudeMesh(): needs at least 2 sections");
            return;
        }
        Vector3[] srcVertices = srcMesh.vertices;
        int[] srcTriangles = srcMesh.triangles;
        int n = srcVertices.Length;
        Vector2[] srcUV = srcMesh.uv;
        bool hasUV = generateUVs && srcUV != null && srcUV.Length == n && n > 0;

        // Boundary edges: directed edges whose reverse is in no triangle; the third corner marks the inside.
        HashSet<long> directed = new HashSet<long>();
        for (int t = 0; t + 2 < srcTriangles.Length; t += 3)
        {
            for (int k = 0; k < 3; k++) directed.Add(Key(srcTriangles[t + k], srcTriangles[t + (k + 1) % 3]));
        }
        List<int[]> boundary = new List<int[]>();
        HashSet<long> seenUndirected = new HashSet<long>();
        for (int t = 0; t + 2 < srcTriangles.Length; t += 3)
        {
            for (int k = 0; k < 3; k++)
            {
                int a = srcTriangles[t + k], b = srcTriangles[t + (k + 1) % 3], c = srcTriangles[t + (k + 2) % 3];
                if (directed.Contains(Key(b, a))) continue;
                if (!seenUndirected.Add(a < b ? Key(a, b) : Key(b, a))) continue;
                boundary.Add(new int[] { a, b, c });
            }
        }
        bool[] onBoundary = new bool[n];
        foreach (int[] e in boundary)
        {
            onBoundary[e[0]] = true;
            onBoundary[e[1]] = true;
        }

        // Rings along the sweep.
        float inset = Mathf.Clamp(bevelVerts, 0f, 0.9f);
        float bevelStep = Mathf.Clamp(bevelTris, 0f, 0.45f);
        int last = extrusion.Length - 1;
        List<Ring> rings = new List<Ring>();
        rings.Add(MakeRing(0, 0f, inset));
        if (bevelStep > 0f) rings.Add(MakeRing(0, bevelStep, 0f));
        for (int s = 1; s < last; s++) rings.Add(MakeRing(s, 0f, 0f));
        if (bevelStep > 0f) rings.Add(MakeRing(last - 1, 1f - bevelStep, 0f));
        rings.Add(MakeRing(last, 0f, inset));
        for (int r = 0; r < rings.Count; r++)
        {
            Ring ring = rings[r];
            ring.m_V = rings.Count > 1 ? (float)r / (rings.Count - 1) : 0f;
            rings[r] = ring;
        }

        Vector3[][] ringPositions = new Vector3[rings.Count][];
        for (int r = 0; r < rings.Count; r++)
        {
            ringPositions[r] = RingPositions(srcVertices, onBoundary, extrusion, rings[r]);
        }

        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> triangles = new List<int>();

        if (!skipCaps)
        {
            // Front cap at the first ring keeps src's winding; back cap at the last ring is reversed.
            for (int cap = 0; cap < 2; cap++)
            {
                Vector3[] positions = ringPositions[cap == 0 ? 0 : rings.Count - 1];
                int offset = vertices.Count;
                for (int i = 0; i < n; i++)
                {
                    vertices.Add(positions[i]);
                    uv.Add(hasUV ? srcUV[i] : Vector2.zero);
                }
                for (int t = 0; t + 2 < srcTriangles.Length; t += 3)
                {
                    if (cap == 0)
                    {
                        AddTriangle(triangles, offset + srcTriangles[t], offset + srcTriangles[t + 1], offset + srcTriangles[t + 2]);
                    }
                    else
                    {
                        AddTriangle(triangles, offset + srcTriangles[t], offset + srcTriangles[t + 2], offset + srcTriangles[t + 1]);
                    }
                }
            }
        }

        // Side walls: one quad per boundary edge per gap between rings.
        for (int r = 0; r + 1 < rings.Count; r++)
        {
            Vector3[] near = ringPositions[r], far = ringPositions[r + 1];
            foreach (int[] e in boundary)
            {
                int a = e[0], b = e[1], c = e[2];
                int offset = vertices.Count;
                vertices.Add(near[a]);
                vertices.Add(near[b]);
                vertices.Add(far[b]);
                vertices.Add(far[a]);
                float ua = hasUV ? srcUV[a].x : 0f, ub = hasUV ? srcUV[b].x : 1f;
                uv.Add(new Vector2(ua, rings[r].m_V));
                uv.Add(new Vector2(ub, rings[r].m_V));
                uv.Add(new Vector2(ub, rings[r + 1].m_V));
                uv.Add(new Vector2(ua, rings[r + 1].m_V));

                // Face outward: away from the inner corner c of the edge's triangle.
                Vector3 normal = Vector3.Cross(near[b] - near[a], far[b] - near[a]);
                Vector3 outward = (near[a] + near[b]) * 0.5f - near[c];
                if (Vector3.Dot(normal, outward) >= 0f)
                {
                    AddTriangle(triangles, offset, offset + 1, offset + 2);
                    AddTriangle(triangles, offset, offset + 2, offset + 3);
                }
                else
                {
                    AddTriangle(triangles, offset, offset + 2, offset + 1);
                    AddTriangle(triangles, offset, offset + 3, offset + 2);
                }
            }
        }

        if (invertFaces)
        {
            for (int i = 0; i + 2 < triangles.Count; i += 3)
            {
                int swap = triangles[i + 1];
                triangles[i + 1] = triangles[i + 2];
                triangles[i + 2] = swap;
            }
        }

        extrudedMesh.Clear();
        extrudedMesh.vertices = vertices.ToArray();
        if (generateUVs) extrudedMesh.uv = uv.ToArray();
        extrudedMesh.triangles = triangles.ToArray();
    }

    private static Ring MakeRing(int section, float fraction, float inset)
    {
        Ring ring = new Ring();
        ring.m_Section = section;
        ring.m_Fraction = fraction;
        ring.m_Inset = inset;
        return ring;
    }

    private static Vector3[] RingPositions(Vector3[] src, bool[] onBoundary, Matrix4x4[] extrusion, Ring ring)
    {
        Vector3[] positions = new Vector3[src.Length];
        int next = Mathf.Min(ring.m_Section + 1, extrusion.Length - 1);
        Vector3 centre = Vector3.zero;
        for (int i = 0; i < src.Length; i++)
        {
            Vector3 p = extrusion[ring.m_Section].MultiplyPoint(src[i]);
            if (ring.m_Fraction > 0f)
            {
                p = Vector3.Lerp(p, extrusion[next].MultiplyPoint(src[i]), ring.m_Fraction);
            }
            positions[i] = p;
            centre += p;
        }
        if (ring.m_Inset > 0f && src.Length > 0)
        {
            centre /= src.Length;
            for (int i = 0; i < src.Length; i++)
            {
                if (onBoundary[i]) positions[i] = Vector3.Lerp(positions[i], centre, ring.m_Inset);
            }
        }
        return positions;
    }

    private static void AddTriangle(List<int> triangles, int a, int b, int c)
    {
        triangles.Add(a);
        triangles.Add(b);
        triangles.Add(c);
    }

    private static long Key(int a, int b)
    {
        return ((long)a << 32) | (uint)b;
    }
}
