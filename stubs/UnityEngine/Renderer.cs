// Stand-in for the Unity engine API (UnityEngine.Renderer, MeshRenderer, LineRenderer): holders of what is set on
// them. Reading `material(s)` gives this renderer its own copies of the shared materials, as Unity does.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        // A renderer placed in a scene has a material; a blank one gets the default material.
        [SerializeField] private Material[] m_Materials = new Material[] { Material.CreateDefault() };
        [SerializeField] private ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        [SerializeField] private LightProbeUsage m_LightProbeUsage = LightProbeUsage.BlendProbes;
        [SerializeField] private ReflectionProbeUsage m_ReflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        [SerializeField] private Transform m_ProbeAnchor;
        // Instance id of the renderer whose material copies m_Materials holds (a clone made by Instantiate differs).
        private int m_MaterialsInstancedFor;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public ShadowCastingMode shadowCastingMode { get { return m_ShadowCastingMode; } set { m_ShadowCastingMode = value; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public LightProbeUsage lightProbeUsage { get { return m_LightProbeUsage; } set { m_LightProbeUsage = value; } }
        public ReflectionProbeUsage reflectionProbeUsage { get { return m_ReflectionProbeUsage; } set { m_ReflectionProbeUsage = value; } }
        public Transform probeAnchor { get { return m_ProbeAnchor; } set { m_ProbeAnchor = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] materials = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                materials[0] = value;
                m_Materials = materials;
                m_MaterialsInstancedFor = 0;
            }
        }

        public Material material
        {
            get { InstanceMaterials(); return sharedMaterial; }
            set { sharedMaterial = value; m_MaterialsInstancedFor = GetInstanceID(); }
        }

        /// <summary>
        /// materials can only be read here, while Unity's Renderer also lets the whole array be
        /// set.
        /// </summary>
        public Material[] materials
        {
            get { InstanceMaterials(); return (Material[])m_Materials.Clone(); }
        }

        private void InstanceMaterials()
        {
            if (m_MaterialsInstancedFor == GetInstanceID()) return;
            Material[] materials = new Material[m_Materials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                if (m_Materials[i] == null) continue;
                materials[i] = new Material(m_Materials[i]);
                materials[i].name = m_Materials[i].name + " (Instance)";
            }
            m_Materials = materials;
            m_MaterialsInstancedFor = GetInstanceID();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        // Unity gives a new line two points, (0,0,0) and (0,0,1).
        [SerializeField] private Vector3[] m_Positions = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;

        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Vector3[] positions = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(m_Positions, positions, Mathf.Min(positions.Length, m_Positions.Length));
                m_Positions = positions;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }
    }
}
