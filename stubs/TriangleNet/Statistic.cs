// Stand-in for Triangle.NET (TriangleNet.Tools.Statistic): the largest triangle area of a mesh.
using System;
using TriangleNet.Data;

namespace TriangleNet.Tools
{
    public class Statistic
    {
        public double LargestArea { get; private set; }

        public void Update(Mesh mesh, int sampleDegrees)
        {
            LargestArea = 0.0;
            foreach (Triangle t in mesh.Triangles)
            {
                double area = Math.Abs(t.Area);
                if (area > LargestArea) LargestArea = area;
            }
        }
    }
}
