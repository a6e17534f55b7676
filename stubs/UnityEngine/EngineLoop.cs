// Stand-in for the Unity engine's player loop (no public Unity counterpart): runs frames of fixed length and calls
// the scripts' lifecycle in Unity's order (Awake and OnEnable on creation/activation, Start before the first
// update, FixedUpdate + physics at 0.02 s steps of scaled time, Update, coroutines, animation events, LateUpdate, end of frame,
// deferred Destroy, pending scene loads). Host and test hooks: Reset, Step, Advance, RegisterSceneBuilder, Build,
// MarkAsPrefab, ApplicationPause, MouseHitTest, Exceptions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Length of one frame in unscaled seconds.
        public static float FrameDeltaTime = 1f / 60f;

        // Exceptions thrown by game code called from the engine; like Unity, they are logged and the frame goes on.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        // Optional: maps a screen point to the GameObject whose collider is under it, so taps raise OnMouseDown/OnMouseUp.
        public static Func<Vector3, GameObject> MouseHitTest;

        internal static List<GameObject> s_GameObjects = new List<GameObject>();
        internal static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static List<Object> s_PendingDestroy = new List<Object>();
        static HashSet<Object> s_PendingDestroySet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static HashSet<Object> s_Destroying = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static int s_BuildDepth;
        static List<GameObject> s_BuildPending = new List<GameObject>();
        static GameObject s_MouseTarget;

        // ---------------- host / test hooks ----------------

        // Destroys every object (calling OnDisable/OnDestroy) and resets time, input, screen, scenes, prefs and logs.
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyGameObject(go);
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_PendingDestroy.Clear();
            s_PendingDestroySet.Clear();
            s_Destroying.Clear();
            s_BuildDepth = 0;
            s_BuildPending.Clear();
            s_MouseTarget = null;
            FrameDeltaTime = 1f / 60f;
            CoroutineScheduler.Reset();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            SceneManager.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Physics2D.ResetState();
            // Reset always seeds Random with 0, so runs repeat the same sequence, unlike Unity,
            // which starts from a varying seed at startup.
            Random.InitState(0);
            EventSystems.EventSystem.PointerOverUI = false;
            Debug.History.Clear();
            Exceptions.Clear();
        }

        public static void RegisterSceneBuilder(string sceneName, Action builder)
        {
            SceneManager.RegisterBuilder(sceneName, builder);
        }

        // Runs builder as a scene load does: objects made inside get Awake/OnEnable only once it returns, so the
        // builder can wire their fields first.
        public static void Build(Action builder)
        {
            s_BuildDepth++;
            try
            {
                builder();
            }
            finally
            {
                s_BuildDepth--;
                if (s_BuildDepth == 0)
                {
                    while (s_BuildPending.Count > 0)
                    {
                        GameObject[] batch = s_BuildPending.ToArray();
                        s_BuildPending.Clear();
                        HashSet<GameObject> seen = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
                        foreach (GameObject go in batch)
                        {
                            if (seen.Add(go)) ProcessGameObject(go);
                        }
                    }
                }
            }
        }

        // Makes a root GameObject a prefab asset: outside every scene, never updated or found, kept across loads,
        // and cloned with Object.Instantiate.
        public static GameObject MarkAsPrefab(GameObject root)
        {
            if (root.transform.parent != null)
            {
                Debug.LogError("Only a root GameObject can be made a prefab: " + root.name);
                return root;
            }
            bool wasLive = IsLive(root);
            root.m_IsPrefab = true;
            LiveStateMayHaveChanged(root, wasLive);
            return root;
        }

        // Sends OnApplicationPause(paused) to the scripts of every active object, as the app going to the background
        // (true) or coming back (false) does.
        public static void ApplicationPause(bool paused)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (IsLive(go)) go.SendMessage("OnApplicationPause", paused);
            }
        }

        // Runs frames for the given span of unscaled time.
        public static void Advance(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameDeltaTime - 0.0001);
            for (int i = 0; i < frames; i++) Step();
        }

        // One frame.
        public static void Step()
        {
            Time.s_FrameCount++;
            // Every frame lasts exactly FrameDeltaTime, unlike Unity, where deltaTime follows the
            // measured length of the last frame. With the default 1/60 s and a time scale of 0.5,
            // Time.s_DeltaTime is about 0.00833 s in every frame.
            float dt = FrameDeltaTime;
            Time.s_UnscaledTime += dt;
            Time.s_Realtime += dt;
            Time.s_DeltaTime = dt * Time.s_TimeScale;
            Time.s_Time += Time.s_DeltaTime;

            Input.BeginFrame();
            SendMouseEvents();
            RunPendingStarts();

            // Unlike Unity, nothing caps the number of fixed steps in one frame; Unity bounds them
            // with Time.maximumDeltaTime. With 1/60 s frames and a 0.02 s step, frame 1 runs no
            // step, and frames 2 to 6 run one step each, since 0.02 ≤ 0.0333, and so on up to 0.1
            // ≤ 0.1 + 1e-7. That gives about five steps every six frames, while a large time scale
            // runs many steps in a single frame.
            while (Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-7)
            {
                float step = Time.s_FixedDeltaTime;
                Time.s_FixedTime += step;
                Time.s_InFixedStep = true;
                try
                {
                    CallOnRunning(GetFixedUpdate);
                    Physics2D.Simulate(step);
                    Physics.Simulate(step);
                    CoroutineScheduler.RunPhase(CoroutineScheduler.Phase.Fixed);
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }

            RunPendingStarts();
            CallOnRunning(GetUpdate);
            CoroutineScheduler.RunPhase(CoroutineScheduler.Phase.Update);
            Animator.UpdateAll(Time.s_DeltaTime);
            CallOnRunning(GetLateUpdate);
            CoroutineScheduler.RunPhase(CoroutineScheduler.Phase.EndOfFrame);
            ProcessDestroys();
            if (SceneManager.ProcessPendingLoads()) ProcessDestroys();
        }

        // ---------------- lifecycle ----------------

        internal static bool IsLive(GameObject go)
        {
            if ((object)go == null || go.m_Destroyed || s_Destroying.Contains(go)) return false;
            Transform t = go.m_Transform;
            while (true)
            {
                if (!t.m_GameObject.m_ActiveSelf) return false;
                if (t.m_Parent == null) return !t.m_GameObject.m_IsPrefab;
                t = t.m_Parent;
            }
        }

        internal static void ComponentAdded(GameObject go)
        {
            if (s_BuildDepth > 0) s_BuildPending.Add(go);
            else ProcessGameObject(go);
        }

        internal static void LiveStateMayHaveChanged(GameObject go, bool wasLive)
        {
            bool now = IsLive(go);
            if (now == wasLive) return;
            if (now) ActivateTree(go);
            else DeactivateTree(go);
        }

        static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            list.Add(root);
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].m_Transform.m_Children) list.Add(child.m_GameObject);
            }
            return list;
        }

        internal static void ActivateTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (s_BuildDepth > 0) s_BuildPending.Add(go);
                else ProcessGameObject(go);
            }
        }

        static void DeactivateTree(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb == null) continue;
                    UpdateRunning(mb);
                    CoroutineScheduler.StopAll(mb);
                }
            }
        }

        // Awake (once, when the object is first live) then OnEnable, script by script.
        static void ProcessGameObject(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.m_Destroyed) continue;
                if (!mb.m_Awoken)
                {
                    if (!IsLive(go)) return;
                    mb.m_Awoken = true;
                    MethodInfo awake = GetMethods(mb.GetType()).Awake;
                    if (awake != null) Call(mb, awake, null);
                }
                UpdateRunning(mb);
            }
        }

        // Brings a script's OnEnable/OnDisable state in line with enabled, active and alive.
        internal static void UpdateRunning(MonoBehaviour mb)
        {
            bool should = mb.m_Awoken && mb.m_Enabled && !mb.m_Destroyed && !s_Destroying.Contains(mb) && IsLive(mb.m_GameObject);
            if (should == mb.m_Running) return;
            if (should)
            {
                if (s_BuildDepth > 0)
                {
                    s_BuildPending.Add(mb.m_GameObject);
                    return;
                }
                mb.m_Running = true;
                if (!mb.m_Started && !mb.m_StartQueued)
                {
                    mb.m_StartQueued = true;
                    s_StartQueue.Add(mb);
                }
                MethodInfo onEnable = GetMethods(mb.GetType()).OnEnable;
                if (onEnable != null) Call(mb, onEnable, null);
            }
            else
            {
                mb.m_Running = false;
                MethodInfo onDisable = GetMethods(mb.GetType()).OnDisable;
                if (onDisable != null) Call(mb, onDisable, null);
            }
        }

        static void RunPendingStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (!mb.m_Running || mb.m_Started) continue;
                    mb.m_Started = true;
                    MethodInfo start = GetMethods(mb.GetType()).Start;
                    if (start == null) continue;
                    System.Collections.IEnumerator routine = Call(mb, start, null) as System.Collections.IEnumerator;
                    if (routine != null) mb.StartCoroutine(routine);
                }
            }
        }

        static void CallOnRunning(Func<LifecycleMethods, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Running || !mb.m_Started) continue;
                MethodInfo m = pick(GetMethods(mb.GetType()));
                if (m != null) Call(mb, m, null);
            }
        }

        static readonly Func<LifecycleMethods, MethodInfo> GetFixedUpdate = m => m.FixedUpdate;
        static readonly Func<LifecycleMethods, MethodInfo> GetUpdate = m => m.Update;
        static readonly Func<LifecycleMethods, MethodInfo> GetLateUpdate = m => m.LateUpdate;

        static void SendMouseEvents()
        {
            // OnMouseDown and OnMouseUp are sent only through the host's MouseHitTest, so they are
            // never raised without it. Unity instead raycasts against colliders on its own.
            if (MouseHitTest == null) return;
            if (Input.GetMouseButtonDown(0))
            {
                s_MouseTarget = MouseHitTest(Input.mousePosition);
                if (s_MouseTarget != null) s_MouseTarget.SendMessage("OnMouseDown");
            }
            if (Input.GetMouseButtonUp(0) && s_MouseTarget != null)
            {
                GameObject target = s_MouseTarget;
                s_MouseTarget = null;
                target.SendMessage("OnMouseUp");
            }
        }

        // ---------------- destruction ----------------

        internal static void ScheduleDestroy(Object obj)
        {
            if (obj == null) return;
            if (s_PendingDestroySet.Add(obj)) s_PendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                s_PendingDestroySet.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject) DestroyGameObject((GameObject)obj);
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
            else if (obj is Component) DestroyComponent((Component)obj);
            else obj.m_Destroyed = true;
        }

        // OnDisable on the running scripts of the tree, then OnDestroy on the awoken ones, then the objects are gone.
        internal static void DestroyGameObject(GameObject root)
        {
            if (root.m_Destroyed || s_Destroying.Contains(root)) return;
            List<GameObject> tree = Subtree(root);
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject go in tree)
            {
                s_Destroying.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (c is MonoBehaviour) scripts.Add((MonoBehaviour)c);
                }
            }
            foreach (MonoBehaviour mb in scripts) StopScript(mb);
            foreach (MonoBehaviour mb in scripts)
            {
                MethodInfo onDestroy = GetMethods(mb.GetType()).OnDestroy;
                if (mb.m_Awoken && onDestroy != null) Call(mb, onDestroy, null);
            }

            Transform parent = root.m_Transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(root.m_Transform);
            HashSet<object> gone = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (GameObject go in tree)
            {
                go.m_Destroyed = true;
                gone.Add(go);
                s_Destroying.Remove(go);
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                    gone.Add(c);
                }
            }
            s_GameObjects.RemoveAll(g => gone.Contains(g));
            s_Behaviours.RemoveAll(b => gone.Contains(b));
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed || s_Destroying.Contains(c)) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                s_Destroying.Add(mb);
                StopScript(mb);
                MethodInfo onDestroy = GetMethods(mb.GetType()).OnDestroy;
                if (mb.m_Awoken && onDestroy != null) Call(mb, onDestroy, null);
                s_Destroying.Remove(mb);
                s_Behaviours.Remove(mb);
            }
            c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        static void StopScript(MonoBehaviour mb)
        {
            if (mb.m_Running)
            {
                mb.m_Running = false;
                MethodInfo onDisable = GetMethods(mb.GetType()).OnDisable;
                if (onDisable != null) Call(mb, onDisable, null);
            }
            CoroutineScheduler.StopAll(mb);
        }

        // ---------------- reflection ----------------

        internal class LifecycleMethods
        {
            internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
        }

        static Dictionary<Type, LifecycleMethods> s_Lifecycle = new Dictionary<Type, LifecycleMethods>();
        static Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Named = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        const BindingFlags k_Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static LifecycleMethods GetMethods(Type type)
        {
            LifecycleMethods m;
            if (s_Lifecycle.TryGetValue(type, out m)) return m;
            m = new LifecycleMethods();
            m.Awake = FindLifecycle(type, "Awake");
            m.OnEnable = FindLifecycle(type, "OnEnable");
            m.Start = FindLifecycle(type, "Start");
            m.FixedUpdate = FindLifecycle(type, "FixedUpdate");
            m.Update = FindLifecycle(type, "Update");
            m.LateUpdate = FindLifecycle(type, "LateUpdate");
            m.OnDisable = FindLifecycle(type, "OnDisable");
            m.OnDestroy = FindLifecycle(type, "OnDestroy");
            s_Lifecycle[type] = m;
            return m;
        }

        // The most derived method of that name, any access level, with no parameter.
        static MethodInfo FindLifecycle(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(k_Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    if (m.GetParameters().Length == 0) return m;
                }
            }
            return null;
        }

        // For SendMessage and StartCoroutine(string): the most derived method of that name (any access level)
        // taking no parameter or one that value fits; with preferParam a one-parameter method wins.
        internal static MethodInfo FindMethod(Type type, string name, object value, bool preferParam)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_Named.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                s_Named[type] = byName;
            }
            MethodInfo[] candidates;
            if (!byName.TryGetValue(name, out candidates))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(k_Declared))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                    }
                }
                candidates = list.ToArray();
                byName[name] = candidates;
            }
            MethodInfo best = null;
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] p = m.GetParameters();
                if (p.Length == 0)
                {
                    if (!preferParam) return m;
                    if (best == null) best = m;
                }
                else if (ArgFits(value, p[0].ParameterType))
                {
                    if (preferParam) return m;
                    if (best == null) best = m;
                }
            }
            return best;
        }

        static bool ArgFits(object value, Type type)
        {
            if (value == null) return true;
            if (type.IsInstanceOfType(value)) return true;
            return type.IsPrimitive && value is IConvertible;
        }

        internal static object ConvertArg(object value, MethodInfo m)
        {
            Type type = m.GetParameters()[0].ParameterType;
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                ReportException(e);
                return null;
            }
        }

        internal static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }
    }
}
