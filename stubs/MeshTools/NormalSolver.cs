// Stand-in for the editor mesh helper NormalSolver (global namespace): vertex normals smoothed only across faces within an angle.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NormalSolver
{
    /// <summary>
    /// Writes mesh.normals. Each triangle corner takes the sum of the normals of all triangles touching its
    /// position (shared index or not) whose normal is within angle degrees of its own triangle's; a vertex
    /// index used by several triangles sums over all of them. Face normals are weighted by triangle area, or,
    /// with wholeTriangle, count equally whatever the triangle's size.
    /// </summary>
    public static void RecalculateNormals(Mesh mesh, float angle, bool wholeTriangle)
    {
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        int faceCount = triangles.Length / 3;
        double cosLimit = Math.Cos(angle * Math.PI / 180.0);

        Vector3[] faceUnit = new Vector3[faceCount];
        Vector3[] faceWeighted = new Vector3[faceCount];
        for (int f = 0; f < faceCount; f++)
        {
            Vector3 a = vertices[triangles[f * 3]], b = vertices[triangles[f * 3 + 1]], c = vertices[triangles[f * 3 + 2]];
            // Unity's front-face normal for a clockwise triangle: cross(b - a, c - a).
            Vector3 n = Vector3.Cross(b - a, c - a);
            faceUnit[f] = n.normalized;
            faceWeighted[f] = wholeTriangle ? faceUnit[f] : n;
        }

        // Corners grouped by position.
        Dictionary<(long, long, long), List<int>> cornersAt = new Dictionary<(long, long, long), List<int>>();
        for (int corner = 0; corner < faceCount * 3; corner++)
        {
            var key = PositionKey(vertices[triangles[corner]]);
            List<int> list;
            if (!cornersAt.TryGetValue(key, out list))
            {
                list = new List<int>();
                cornersAt[key] = list;
            }
            list.Add(corner);
        }

        Vector3[] normals = new Vector3[vertices.Length];
        foreach (List<int> corners in cornersAt.Values)
        {
            foreach (int corner in corners)
            {
                int face = corner / 3;
                Vector3 sum = Vector3.zero;
                foreach (int other in corners)
                {
                    int otherFace = other / 3;
                    // A face touching the same position twice counts once.
                    if (otherFace != face && IsEarlierCornerOfFace(corners, other)) continue;
                    if (otherFace == face || Vector3.Dot(faceUnit[face], faceUnit[otherFace]) >= cosLimit)
                    {
                        sum += faceWeighted[otherFace];
                    }
                }
                normals[triangles[corner]] += sum;
            }
        }
        for (int i = 0; i < normals.Length; i++)
        {
            normals[i] = normals[i].normalized;
        }
        mesh.normals = normals;
    }

    // True when another corner of the same face comes earlier in the list (so the face is skipped this time).
    private static bool IsEarlierCornerOfFace(List<int> corners, int corner)
    {
        foreach (int other in corners)
        {
            if (other == corner) return false;
            if (other / 3 == corner / 3) return true;
        }
        return false;
    }

    private static (long, long, long) PositionKey(Vector3 v)
    {
        const double cell = 1e-5;
        return ((long)Math.Round(v.x / cell), (long)Math.Round(v.y / cell), (long)Math.Round(v.z / cell));
    }
}
