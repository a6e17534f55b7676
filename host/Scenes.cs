// The scene builders the host registers, one for each scene name in the LevelNames data: the main menu
// (StartScene), one generic mountain level for every normal level, the endless base and its sub-scenes.
// Also the plain wiring helpers the builders share (what a scene file holds: objects, components, field values).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        /// <summary>The scene names of the LevelNames data (a 32-bit count, then length-prefixed strings).</summary>
        public static List<string> ReadLevelNames()
        {
            List<string> names = new List<string>();
            BinaryReader reader = new BinaryReader(new MemoryStream(Resources.Load<TextAsset>("LevelNames").bytes));
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                names.Add(reader.ReadString());
            return names;
        }

        /// <summary>Registers every builder. The first name is the main menu.</summary>
        public static void RegisterAll()
        {
            List<string> names = ReadLevelNames();
            for (int i = 0; i < names.Count; i++)
            {
                string name = names[i];
                if (i == 0)
                    EngineLoop.RegisterSceneBuilder(name, StartScene.Build);
                else if (name == "EB_EndlessBase")
                    EngineLoop.RegisterSceneBuilder(name, EndlessScenes.BuildBase);
                else if (name.StartsWith("EL_"))
                    EngineLoop.RegisterSceneBuilder(name, () => EndlessScenes.BuildSubScene(name));
                else
                    EngineLoop.RegisterSceneBuilder(name, () => LevelScene.Build(name));
            }
        }

        /// <summary>Boots the game as Unity does: loads the first scene and runs its first frames.</summary>
        public static void Start()
        {
            RegisterAll();
            // The project's layer collision matrix: the layer the game moves an animal's collider to and the climber's.
            Physics2D.IgnoreLayerCollision(LevelScene.IgnoreRaycastLayer, LevelScene.PlayerLayer);
            // Unity's physics raycaster: a tap raises OnMouseDown/OnMouseUp on the collider under it, seen from the main camera.
            EngineLoop.MouseHitTest = screenPoint =>
            {
                Camera camera = Camera.main;
                if (camera == null)
                    return null;
                Collider2D hit = Physics2D.OverlapPoint(camera.ScreenToWorldPoint(screenPoint));
                return hit == null ? null : hit.gameObject;
            };
            SceneManager.LoadScene(ReadLevelNames()[0]);
            EngineLoop.Advance(0.5f);
        }

        public static void Quit()
        {
            Debug.Log("Host: quit");
        }

        // ---------------- wiring helpers ----------------

        /// <summary>A new GameObject under parent (null: a root); with a RectTransform when ui.</summary>
        public static GameObject Obj(string name, Transform parent, bool ui = false)
        {
            GameObject go = new GameObject(name);
            if (ui)
                go.AddComponent<RectTransform>();
            if (parent != null)
                go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A new GameObject holding T, its fields set from name/value pairs, then the rest wired (Wire).</summary>
        public static T Make<T>(string name, Transform parent, params object[] fields) where T : Component
        {
            GameObject go = Obj(name, parent, parent != null && parent.GetComponent<RectTransform>() != null);
            return Add<T>(go, fields);
        }

        /// <summary>Adds T to go, sets the given fields (name, value, name, value, ...) and wires the rest.</summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            for (int i = 0; i + 1 < fields.Length; i += 2)
                SceneFields.Set(component, (string)fields[i], fields[i + 1]);
            Wire(component);
            return component;
        }

        /// <summary>A prefab asset: a root holding T, wired, outside the scene (Instantiate clones it).</summary>
        public static T Prefab<T>(string name, params object[] fields) where T : Component
        {
            GameObject root = Obj(name, null, true);
            T component = Add<T>(root, fields);
            EngineLoop.MarkAsPrefab(root);
            return component;
        }

        const BindingFlags k_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Fills what a scene has filled and the builder did not set: engine references get blanks (SceneFields),
        /// curves a linear 0..1 curve, a Renderer a MeshRenderer child, and fields of the game's own component types
        /// a wired child holding one (a prefab root when the field names a prefab; a LocalizationParamsManager goes on the
        /// object of the component's Localize).
        /// </summary>
        public static void Wire(Component c)
        {
            Wire(c, 0);
        }

        static void Wire(Component c, int depth)
        {
            SceneFields.FillBlanks(c);
            for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(k_Fields))
                {
                    if (!IsSceneSet(f) || f.GetValue(c) != null)
                        continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(AnimationCurve))
                        f.SetValue(c, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                    else if (ft == typeof(Renderer))
                        f.SetValue(c, Obj(f.Name, c.transform).AddComponent<MeshRenderer>());
                    else if (typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && !IsEngine(ft) && depth < 4)
                    {
                        bool prefab = f.Name.Contains("Prefab");
                        // A localisation params manager sits beside the Localize whose text it fills.
                        I2.Loc.Localize localize = ft == typeof(I2.Loc.LocalizationParamsManager) ? FieldOfType<I2.Loc.Localize>(c) : null;
                        if (localize != null)
                        {
                            f.SetValue(c, localize.gameObject.AddComponent(ft));
                            continue;
                        }
                        GameObject go = Obj(f.Name, prefab ? null : c.transform, true);
                        if (ft == typeof(I2.Loc.Localize))
                            go.AddComponent<UnityEngine.UI.Text>();
                        Component child = go.AddComponent(ft);
                        Wire(child, depth + 1);
                        if (prefab)
                            EngineLoop.MarkAsPrefab(go);
                        f.SetValue(c, child);
                    }
                }
            }
        }

        static T FieldOfType<T>(Component c) where T : class
        {
            for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(k_Fields))
                    if (f.FieldType == typeof(T) && f.GetValue(c) != null)
                        return (T)f.GetValue(c);
            return null;
        }

        static bool IsEngine(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        static bool IsSceneSet(FieldInfo f)
        {
            if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.Name.StartsWith("<") || f.IsDefined(typeof(HideInInspector), true))
                return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }
    }

    /// <summary>A listener a prefab gives the button on its object: calls the target's method when clicked. Kept in
    /// fields, so a copy made by Instantiate calls its own copy of the target (listeners added in code stay behind).</summary>
    public class PersistentListener : MonoBehaviour
    {
        public MonoBehaviour m_Target;
        public string m_Method;

        void Awake()
        {
            GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => m_Target.SendMessage(m_Method));
        }
    }
}
