// Stand-in for the Unity engine API (UnityEngine.Material, Shader): a material holds the colours and texture offsets
// set on it (by property name); a shader is known by name only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            m_Shader = shader;
            m_Colors["_Color"] = Color.white; // the shaders' default main colour
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_TextureOffsets = new Dictionary<string, Vector2>(source.m_TextureOffsets);
            name = source.name;
        }

        internal static Material CreateDefault()
        {
            Material material = new Material(Shader.Find("Standard"));
            material.name = "Default-Material";
            return material;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public Color GetColor(string name)
        {
            Color value;
            return m_Colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetTextureOffset(string name, Vector2 value) { m_TextureOffsets[name] = value; }
    }
}
