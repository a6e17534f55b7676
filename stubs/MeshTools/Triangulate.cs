// Stand-in for the editor mesh helper Triangulate (global namespace): ear-clipping triangulation of a 2D polygon.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Triangulates a simple polygon given by its outline points (x, y; z ignored) in order.</summary>
public static class Triangulate
{
    /// <summary>
    /// Index triples into pts, wound clockwise in x/y (Unity's front face for a camera looking along +z).
    /// Either outline direction is accepted. Fewer than 3 points give no triangles.
    /// </summary>
    public static int[] Points(List<Vector3> pts)
    {
        List<int> result = new List<int>();
        int n = pts != null ? pts.Count : 0;
        if (n < 3)
        {
            return result.ToArray();
        }

        // Work on a counter-clockwise outline.
        List<int> poly = new List<int>(n);
        for (int i = 0; i < n; i++) poly.Add(i);
        if (SignedArea(pts) < 0f) poly.Reverse();

        int guard = 0;
        int cursor = 0;
        while (poly.Count > 3 && guard++ < 100000)
        {
            int count = poly.Count;
            int ear = -1;
            for (int k = 0; k < count; k++)
            {
                int i = (cursor + k) % count;
                if (IsEar(pts, poly, i))
                {
                    ear = i;
                    break;
                }
            }
            if (ear < 0)
            {
                // Degenerate or self-touching outline: clip the most convex corner so the loop always ends.
                float best = float.MinValue;
                for (int i = 0; i < count; i++)
                {
                    float c = Cross(pts[poly[(i + count - 1) % count]], pts[poly[i]], pts[poly[(i + 1) % count]]);
                    if (c > best)
                    {
                        best = c;
                        ear = i;
                    }
                }
            }
            int prev = poly[(ear + count - 1) % count], cur = poly[ear], next = poly[(ear + 1) % count];
            if (Cross(pts[prev], pts[cur], pts[next]) > 0f)
            {
                AddClockwise(result, prev, cur, next);
            }
            poly.RemoveAt(ear);
            cursor = ear > 0 ? ear - 1 : 0;
        }
        if (poly.Count == 3 && Cross(pts[poly[0]], pts[poly[1]], pts[poly[2]]) > 0f)
        {
            AddClockwise(result, poly[0], poly[1], poly[2]);
        }
        return result.ToArray();
    }

    // a, b, c are counter-clockwise; written as a, c, b.
    private static void AddClockwise(List<int> result, int a, int b, int c)
    {
        result.Add(a);
        result.Add(c);
        result.Add(b);
    }

    private static bool IsEar(List<Vector3> pts, List<int> poly, int i)
    {
        int n = poly.Count;
        int ia = poly[(i + n - 1) % n], ib = poly[i], ic = poly[(i + 1) % n];
        Vector3 a = pts[ia], b = pts[ib], c = pts[ic];
        if (Cross(a, b, c) <= 0f)
        {
            return false;
        }
        for (int k = 0; k < n; k++)
        {
            int ip = poly[k];
            if (ip == ia || ip == ib || ip == ic) continue;
            Vector3 p = pts[ip];
            if ((p.x == a.x && p.y == a.y) || (p.x == b.x && p.y == b.y) || (p.x == c.x && p.y == c.y)) continue;
            if (Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f)
            {
                return false;
            }
        }
        return true;
    }

    private static float Cross(Vector3 a, Vector3 b, Vector3 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y);
    }

    private static float SignedArea(List<Vector3> pts)
    {
        float area = 0f;
        for (int i = 0; i < pts.Count; i++)
        {
            Vector3 a = pts[i], b = pts[(i + 1) % pts.Count];
            area += a.x * b.y - b.x * a.y;
        }
        return area * 0.5f;
    }
}
