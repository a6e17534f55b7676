// Stand-in for Triangle.NET (TriangleNet.Data.Vertex and TriangleNet.Data.Triangle): the mesh's output elements.
namespace TriangleNet.Data
{
    /// <summary>A mesh vertex: position and ID (dense from 0 after Mesh.Renumber()).</summary>
    public class Vertex
    {
        private readonly double m_X;
        private readonly double m_Y;

        public Vertex(double x, double y)
        {
            m_X = x;
            m_Y = y;
        }

        public double X
        {
            get { return m_X; }
        }

        public double Y
        {
            get { return m_Y; }
        }

        public int ID { get; internal set; }
    }

    /// <summary>A mesh triangle; P0, P1, P2 are the IDs of its corners in counter-clockwise order.</summary>
    public class Triangle
    {
        private readonly Vertex m_V0;
        private readonly Vertex m_V1;
        private readonly Vertex m_V2;

        internal Triangle(Vertex v0, Vertex v1, Vertex v2)
        {
            m_V0 = v0;
            m_V1 = v1;
            m_V2 = v2;
        }

        public int P0
        {
            get { return m_V0.ID; }
        }

        public int P1
        {
            get { return m_V1.ID; }
        }

        public int P2
        {
            get { return m_V2.ID; }
        }

        public double Area
        {
            get
            {
                return 0.5 * ((m_V1.X - m_V0.X) * (m_V2.Y - m_V0.Y) - (m_V2.X - m_V0.X) * (m_V1.Y - m_V0.Y));
            }
        }
    }
}
