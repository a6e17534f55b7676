// Stand-in for the Unity engine API (UnityEngine.LayerMask): a 32-bit layer mask; layer names get fixed indices on first use
// (Unity's builtin layers keep their indices, other names take the free user slots from 8 upward in order of first use).
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        private static string[] s_Names;

        private static string[] Names
        {
            get
            {
                if (s_Names == null)
                {
                    s_Names = new string[32];
                    s_Names[0] = "Default";
                    s_Names[1] = "TransparentFX";
                    s_Names[2] = "Ignore Raycast";
                    s_Names[4] = "Water";
                    s_Names[5] = "UI";
                }
                return s_Names;
            }
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31) return "";
            return Names[layer] ?? "";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            string[] names = Names;
            for (int i = 0; i < 32; i++) if (names[i] == layerName) return i;
            for (int i = 8; i < 32; i++)
            {
                if (names[i] == null) { names[i] = layerName; return i; }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new System.ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
