// Stand-in for the Unity engine API (UnityEngine.LayerMask): a 32-bit layer mask, converted to and from int.
namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
    }
}
