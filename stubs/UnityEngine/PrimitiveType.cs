// Stand-in for the Unity engine API (UnityEngine.PrimitiveType): the shapes GameObject.CreatePrimitive builds.
namespace UnityEngine
{
    public enum PrimitiveType { Cube = 3 }
}
