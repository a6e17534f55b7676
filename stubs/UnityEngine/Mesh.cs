// Stand-in for the Unity engine API (UnityEngine.Mesh, MeshFilter): a mesh holds its vertex channels and
// triangles (getters return copies, as Unity does); normals and bounds are really recalculated.

namespace UnityEngine
{
    /// <summary>
    /// Keeps each vertex channel and the triangle list in private arrays, and the properties copy
    /// them in and out. Lengths and indices are checked, and an array that does not fit is not
    /// stored: an error is logged instead. Unlike Unity, this stub has only the position, normal,
    /// first UV and color channels (no tangents and no uv2 or later), and bounds has no setter.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];
        private Bounds m_Bounds;

        public Mesh() { name = ""; }

        // A copy of every channel, used when a MeshFilter makes its own instance of a shared mesh.
        internal Mesh CloneMesh()
        {
            Mesh copy = new Mesh();
            copy.name = name;
            copy.m_Vertices = (Vector3[])m_Vertices.Clone();
            copy.m_Normals = (Vector3[])m_Normals.Clone();
            copy.m_UV = (Vector2[])m_UV.Clone();
            copy.m_Colors = (Color[])m_Colors.Clone();
            copy.m_Triangles = (int[])m_Triangles.Clone();
            copy.m_Bounds = m_Bounds;
            return copy;
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                Vector3[] vertices = value == null ? new Vector3[0] : value;
                foreach (int index in m_Triangles)
                {
                    if (index >= vertices.Length)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
                }
                m_Vertices = (Vector3[])vertices.Clone();
                // Channels of another length no longer fit the vertices and are dropped.
                int count = m_Vertices.Length;
                if (m_Normals.Length != count) m_Normals = new Vector3[0];
                if (m_UV.Length != count) m_UV = new Vector2[0];
                if (m_Colors.Length != count) m_Colors = new Color[0];
            }
        }

        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = SetChannel(value, m_Normals, "normals"); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = SetChannel(value, m_UV, "uv"); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = SetChannel(value, m_Colors, "colors"); } }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++) result[i] = m_Colors[i];
                return result;
            }
            set
            {
                if (value == null) { m_Colors = new Color[0]; return; }
                Color[] result = new Color[value.Length];
                for (int i = 0; i < result.Length; i++) result[i] = value[i];
                m_Colors = SetChannel(result, m_Colors, "colors32");
            }
        }

        // Unity refuses a channel whose length differs from the vertex count (an empty array clears it).
        private T[] SetChannel<T>(T[] value, T[] current, string channel)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return current;
            }
            return (T[])value.Clone();
        }

        /// Setting the triangles recalculates the bounds.
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                int[] triangles = value == null ? new int[0] : value;
                if (!CheckTriangles(triangles)) return;
                m_Triangles = (int[])triangles.Clone();
                RecalculateBounds();
            }
        }

        private bool CheckTriangles(int[] triangles)
        {
            if (triangles.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int index in triangles)
            {
                if (index < 0 || index >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + triangles.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            }
            return true;
        }

        public Bounds bounds { get { return m_Bounds; } }

        public void Clear() { Clear(true); }

        /// <summary>
        /// keepVertexLayout is ignored in this stub: every channel is emptied and the bounds are
        /// zeroed either way. In Unity, true keeps the vertex attribute layout.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// Each vertex gets the normalised sum of the face normals of the triangles using it (area weighted,
        /// clockwise winding faces the viewer as in Unity). Vertices used by no triangle get a zero normal.
        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                Vector3 a = m_Vertices[m_Triangles[i]];
                Vector3 b = m_Vertices[m_Triangles[i + 1]];
                Vector3 c = m_Vertices[m_Triangles[i + 2]];
                Vector3 faceNormal = Vector3.Cross(b - a, c - a);
                normals[m_Triangles[i]] += faceNormal;
                normals[m_Triangles[i + 1]] += faceNormal;
                normals[m_Triangles[i + 2]] += faceNormal;
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
            m_Normals = normals;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        // Instance id of the filter that owns m_Mesh as its own instance (Unity's `mesh` copies a shared mesh once).
        private int m_MeshInstancedFor;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_MeshInstancedFor = 0; } }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                }
                else if (m_MeshInstancedFor != GetInstanceID())
                {
                    string originalName = m_Mesh.name;
                    m_Mesh = m_Mesh.CloneMesh();
                    m_Mesh.name = originalName + " Instance";
                }
                m_MeshInstancedFor = GetInstanceID();
                return m_Mesh;
            }
            set { m_Mesh = value; m_MeshInstancedFor = GetInstanceID(); }
        }
    }
}
