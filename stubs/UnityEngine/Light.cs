// Stand-in for the Unity engine API (UnityEngine.Light, LightShadows): a light holds its shadow setting.
namespace UnityEngine
{
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;

        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
    }
}
