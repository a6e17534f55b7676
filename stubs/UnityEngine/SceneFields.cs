// Stand-in for the Unity engine's scene loading of serialized fields (no public Unity counterpart), used by the host
// and tests: Set writes a field by name up the class chain (any access level); FillBlanks gives every still-null
// serialized field of an engine component type a blank component on a new child GameObject named after the field
// (Transform/RectTransform fields: that child's transform), as a scene has every such reference filled. Null
// serialized arrays become empty arrays and null Lists empty lists; strings and fields of the game's own types stay.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public static class SceneFields
    {
        const BindingFlags k_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Set(object component, string fieldName, object value)
        {
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(fieldName, k_Fields);
                if (f == null) continue;
                f.SetValue(component, value);
                return;
            }
            throw new ArgumentException("No field '" + fieldName + "' on " + component.GetType().FullName);
        }

        static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

        static bool IsEngineComponent(Type t)
        {
            return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && IsEngineType(t)
                && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
        }

        // Unity serializes public fields and [SerializeField] ones, unless [NonSerialized]; [HideInInspector] ones
        // cannot be set in a scene.
        static bool IsSceneSet(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || f.Name.StartsWith("<")) return false;
            if (f.IsDefined(typeof(HideInInspector), true)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        public static void FillBlanks(Component c)
        {
            for (Type t = c.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(k_Fields))
                {
                    if (!IsSceneSet(f) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (IsEngineComponent(ft))
                    {
                        GameObject child = new GameObject(f.Name);
                        child.transform.SetParent(c.transform, false);
                        Component blank = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
                        f.SetValue(c, blank);
                    }
                    else if (ft.IsArray)
                    {
                        f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                    {
                        f.SetValue(c, (IList)Activator.CreateInstance(ft));
                    }
                }
            }
        }
    }
}
