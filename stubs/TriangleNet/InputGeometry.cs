// Stand-in for Triangle.NET (TriangleNet.Geometry.InputGeometry): the points and constraint segments to triangulate.
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    /// <summary>Points (indexed in insertion order) and segments between them, forming the outline to triangulate.</summary>
    public class InputGeometry
    {
        internal readonly List<double> m_X;
        internal readonly List<double> m_Y;
        internal readonly List<int> m_SegmentStart = new List<int>();
        internal readonly List<int> m_SegmentEnd = new List<int>();

        public InputGeometry() : this(3)
        {
        }

        public InputGeometry(int capacity)
        {
            if (capacity < 0) capacity = 0;
            m_X = new List<double>(capacity);
            m_Y = new List<double>(capacity);
        }

        public int Count
        {
            get { return m_X.Count; }
        }

        public void AddPoint(double x, double y)
        {
            m_X.Add(x);
            m_Y.Add(y);
        }

        /// <summary>A constraint edge between the points with indices p0 and p1.</summary>
        public void AddSegment(int p0, int p1)
        {
            m_SegmentStart.Add(p0);
            m_SegmentEnd.Add(p1);
        }
    }
}
