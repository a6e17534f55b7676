// Stand-in for the editor mesh helper MeshHelper (global namespace): in-place subdivision and un-sharing of mesh vertices.
using System.Collections.Generic;
using UnityEngine;

public static class MeshHelper
{
    /// <summary>
    /// Splits every edge into `level` parts and every triangle into level x level triangles, in place (level 6:
    /// 36 triangles for each). Vertices on a shared edge are shared; uv, normals and colours are interpolated.
    /// Winding is kept.
    /// </summary>
    public static void Subdivide(Mesh mesh, int level)
    {
        if (level < 2)
        {
            return;
        }
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        int n0 = vertices.Length;
        Vector2[] uv = mesh.uv;
        Vector3[] normals = mesh.normals;
        Color[] colors = mesh.colors;
        bool hasUV = uv != null && uv.Length == n0 && n0 > 0;
        bool hasNormals = normals != null && normals.Length == n0 && n0 > 0;
        bool hasColors = colors != null && colors.Length == n0 && n0 > 0;

        List<Vector3> outVertices = new List<Vector3>(vertices);
        List<Vector2> outUV = hasUV ? new List<Vector2>(uv) : null;
        List<Vector3> outNormals = hasNormals ? new List<Vector3>(normals) : null;
        List<Color> outColors = hasColors ? new List<Color>(colors) : null;
        List<int> outTriangles = new List<int>(triangles.Length * level * level);
        // (low vertex, high vertex, steps from low vertex) -> shared edge vertex.
        Dictionary<(int, int, int), int> edgeVertices = new Dictionary<(int, int, int), int>();
        int[,] grid = new int[level + 1, level + 1];

        for (int t = 0; t + 2 < triangles.Length; t += 3)
        {
            int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
            for (int i = 0; i <= level; i++)
            {
                for (int j = 0; i + j <= level; j++)
                {
                    int index;
                    if (i == 0 && j == 0) index = a;
                    else if (i == level) index = b;
                    else if (j == level) index = c;
                    else if (j == 0) index = EdgeKey(edgeVertices, a, b, i, level);
                    else if (i == 0) index = EdgeKey(edgeVertices, a, c, j, level);
                    else if (i + j == level) index = EdgeKey(edgeVertices, b, c, j, level);
                    else index = -1;

                    if (index == -2 || index == -1)
                    {
                        // A new vertex: interior, or an edge vertex not made yet.
                        float wb = (float)i / level, wc = (float)j / level, wa = 1f - wb - wc;
                        index = outVertices.Count;
                        outVertices.Add(vertices[a] * wa + vertices[b] * wb + vertices[c] * wc);
                        if (hasUV) outUV.Add(uv[a] * wa + uv[b] * wb + uv[c] * wc);
                        if (hasNormals) outNormals.Add((normals[a] * wa + normals[b] * wb + normals[c] * wc).normalized);
                        if (hasColors) outColors.Add(colors[a] * wa + colors[b] * wb + colors[c] * wc);
                        if (j == 0 && i > 0) RememberEdge(edgeVertices, a, b, i, level, index);
                        else if (i == 0 && j > 0) RememberEdge(edgeVertices, a, c, j, level, index);
                        else if (i + j == level) RememberEdge(edgeVertices, b, c, j, level, index);
                    }
                    grid[i, j] = index;
                }
            }
            for (int i = 0; i < level; i++)
            {
                for (int j = 0; i + j < level; j++)
                {
                    outTriangles.Add(grid[i, j]);
                    outTriangles.Add(grid[i + 1, j]);
                    outTriangles.Add(grid[i, j + 1]);
                    if (i + j + 1 < level)
                    {
                        outTriangles.Add(grid[i + 1, j]);
                        outTriangles.Add(grid[i + 1, j + 1]);
                        outTriangles.Add(grid[i, j + 1]);
                    }
                }
            }
        }

        mesh.Clear();
        mesh.vertices = outVertices.ToArray();
        if (hasUV) mesh.uv = outUV.ToArray();
        if (hasNormals) mesh.normals = outNormals.ToArray();
        if (hasColors) mesh.colors = outColors.ToArray();
        mesh.triangles = outTriangles.ToArray();
    }

    // The shared vertex `step` parts along edge from -> to, or -2 if not made yet.
    private static int EdgeKey(Dictionary<(int, int, int), int> edgeVertices, int from, int to, int step, int level)
    {
        var key = from < to ? (from, to, step) : (to, from, level - step);
        int index;
        return edgeVertices.TryGetValue(key, out index) ? index : -2;
    }

    private static void RememberEdge(Dictionary<(int, int, int), int> edgeVertices, int from, int to, int step, int level, int index)
    {
        var key = from < to ? (from, to, step) : (to, from, level - step);
        edgeVertices[key] = index;
    }

    /// <summary>
    /// Gives every triangle corner its own vertex, in place, so each triangle shades flat. Colours are copied;
    /// uv only when withUVs. With recalculateNormals the mesh's normals are rebuilt afterwards (else dropped).
    /// </summary>
    public static void MakeAllVerticesUnique(Mesh mesh, bool recalculateNormals, bool withUVs)
    {
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        int n0 = vertices.Length;
        Vector2[] uv = mesh.uv;
        Color[] colors = mesh.colors;
        bool hasUV = withUVs && uv != null && uv.Length == n0 && n0 > 0;
        bool hasColors = colors != null && colors.Length == n0 && n0 > 0;

        Vector3[] outVertices = new Vector3[triangles.Length];
        Vector2[] outUV = hasUV ? new Vector2[triangles.Length] : null;
        Color[] outColors = hasColors ? new Color[triangles.Length] : null;
        int[] outTriangles = new int[triangles.Length];
        for (int i = 0; i < triangles.Length; i++)
        {
            int v = triangles[i];
            outVertices[i] = vertices[v];
            if (hasUV) outUV[i] = uv[v];
            if (hasColors) outColors[i] = colors[v];
            outTriangles[i] = i;
        }

        mesh.Clear();
        mesh.vertices = outVertices;
        if (hasUV) mesh.uv = outUV;
        if (hasColors) mesh.colors = outColors;
        mesh.triangles = outTriangles;
        if (recalculateNormals)
        {
            mesh.RecalculateNormals();
        }
    }
}
