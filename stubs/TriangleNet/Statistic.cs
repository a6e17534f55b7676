// Stand-in for Triangle.NET (TriangleNet.Tools.Statistic): area and angle measures of a mesh.
using System;
using TriangleNet.Data;

namespace TriangleNet.Tools
{
    public class Statistic
    {
        public double LargestArea { get; private set; }
        public double SmallestArea { get; private set; }
        public double SmallestAngle { get; private set; }
        public double LargestAngle { get; private set; }

        /// <summary>Count of triangle corners per angle bin of sampleDegrees width (index 0 = smallest angles).</summary>
        public int[] AngleHistogram { get; private set; }

        public void Update(Mesh mesh, int sampleDegrees)
        {
            if (sampleDegrees < 1) sampleDegrees = 1;
            AngleHistogram = new int[(180 + sampleDegrees - 1) / sampleDegrees];
            LargestArea = 0.0;
            SmallestArea = double.MaxValue;
            SmallestAngle = 180.0;
            LargestAngle = 0.0;
            int count = 0;
            foreach (Triangle t in mesh.Triangles)
            {
                count++;
                double area = Math.Abs(t.Area);
                if (area > LargestArea) LargestArea = area;
                if (area < SmallestArea) SmallestArea = area;
                for (int i = 0; i < 3; i++)
                {
                    Vertex a = t.GetVertex(i), b = t.GetVertex((i + 1) % 3), c = t.GetVertex((i + 2) % 3);
                    double ux = b.X - a.X, uy = b.Y - a.Y, vx = c.X - a.X, vy = c.Y - a.Y;
                    double angle = Math.Abs(Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy)) * 180.0 / Math.PI;
                    if (angle < SmallestAngle) SmallestAngle = angle;
                    if (angle > LargestAngle) LargestAngle = angle;
                    int bin = Math.Min(AngleHistogram.Length - 1, (int)(angle / sampleDegrees));
                    AngleHistogram[bin]++;
                }
            }
            if (count == 0)
            {
                SmallestArea = 0.0;
                SmallestAngle = 0.0;
            }
        }
    }
}
