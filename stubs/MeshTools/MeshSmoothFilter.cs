// Stand-in for the editor mesh helper MeshSmoothFilter (global namespace): mesh cloning, Laplacian and HC (Vollmer) smoothing.
using System.Collections.Generic;
using UnityEngine;

public static class MeshSmoothFilter
{
    /// <summary>A new Mesh with copies of the vertices, triangles, uv, normals and colours.</summary>
    public static Mesh CloneMesh(Mesh mesh)
    {
        Mesh clone = new Mesh();
        clone.name = mesh.name;
        Vector3[] vertices = mesh.vertices;
        int n = vertices != null ? vertices.Length : 0;
        clone.vertices = vertices != null ? (Vector3[])vertices.Clone() : new Vector3[0];
        Vector2[] uv = mesh.uv;
        if (uv != null && uv.Length == n && n > 0) clone.uv = (Vector2[])uv.Clone();
        Vector3[] normals = mesh.normals;
        if (normals != null && normals.Length == n && n > 0) clone.normals = (Vector3[])normals.Clone();
        Color[] colors = mesh.colors;
        if (colors != null && colors.Length == n && n > 0) clone.colors = (Color[])colors.Clone();
        int[] triangles = mesh.triangles;
        clone.triangles = triangles != null ? (int[])triangles.Clone() : new int[0];
        return clone;
    }

    /// <summary>Each vertex moves to the average of its neighbours (vertices sharing a triangle edge with it).</summary>
    public static Vector3[] laplacianFilter(Vector3[] sv, int[] t)
    {
        List<int>[] neighbours = Neighbours(sv.Length, t);
        Vector3[] result = new Vector3[sv.Length];
        for (int i = 0; i < sv.Length; i++)
        {
            if (neighbours[i].Count == 0)
            {
                result[i] = sv[i];
                continue;
            }
            Vector3 sum = Vector3.zero;
            foreach (int j in neighbours[i]) sum += sv[j];
            result[i] = sum / neighbours[i].Count;
        }
        return result;
    }

    /// <summary>
    /// One pass of HC smoothing (Vollmer et al.): a Laplacian step, then each vertex is pushed back by beta of its
    /// own offset (from alpha x original + (1 - alpha) x previous) and (1 - beta) of its neighbours' mean offset,
    /// which stops the shrinking of plain Laplacian smoothing.
    /// </summary>
    public static Vector3[] hcFilter(Vector3[] sv, int[] t, float alpha, float beta)
    {
        List<int>[] neighbours = Neighbours(sv.Length, t);
        Vector3[] p = laplacianFilter(sv, t);
        Vector3[] b = new Vector3[sv.Length];
        for (int i = 0; i < sv.Length; i++)
        {
            // The original and the previous positions are both the input of this pass.
            b[i] = p[i] - (sv[i] * alpha + sv[i] * (1f - alpha));
        }
        for (int i = 0; i < sv.Length; i++)
        {
            if (neighbours[i].Count == 0) continue;
            Vector3 mean = Vector3.zero;
            foreach (int j in neighbours[i]) mean += b[j];
            mean /= neighbours[i].Count;
            p[i] = p[i] - (b[i] * beta + mean * (1f - beta));
        }
        return p;
    }

    private static List<int>[] Neighbours(int vertexCount, int[] t)
    {
        HashSet<int>[] sets = new HashSet<int>[vertexCount];
        for (int i = 0; i < vertexCount; i++) sets[i] = new HashSet<int>();
        for (int i = 0; i + 2 < t.Length; i += 3)
        {
            for (int k = 0; k < 3; k++)
            {
                int a = t[i + k], c = t[i + (k + 1) % 3];
                if (a < 0 || c < 0 || a >= vertexCount || c >= vertexCount || a == c) continue;
                sets[a].Add(c);
                sets[c].Add(a);
            }
        }
        List<int>[] lists = new List<int>[vertexCount];
        for (int i = 0; i < vertexCount; i++) lists[i] = new List<int>(sets[i]);
        return lists;
    }
}
