// Stand-in for the Unity engine API (UnityEngine.Rendering): the renderer setting enums.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On = 1 }
    public enum LightProbeUsage { BlendProbes = 1 }
    public enum ReflectionProbeUsage { BlendProbes = 1 }
}
