// Stand-in for the Unity engine API (UnityEngine.MonoBehaviour): base of the game's scripts; coroutines by
// IEnumerator and by method name (with an argument), and StopCoroutine.
// The lifecycle messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) are
// found by reflection and called by EngineLoop.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines are started through EngineLoop and CoroutineScheduler and are listed per
    /// behaviour in m_Coroutines, which the Stop overloads scan by routine, handle or method name.
    /// A start on an object that is not live logs an error and gives null.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Running;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();

        public MonoBehaviour() { }

        bool CanStartCoroutine()
        {
            if (!EngineLoop.IsLive(m_GameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return false;
            }
            return true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null || !CanStartCoroutine()) return null;
            return CoroutineScheduler.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value, value != null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!CanStartCoroutine()) return null;
            object[] args = m.GetParameters().Length == 1 ? new object[] { EngineLoop.ConvertArg(value, m) } : null;
            IEnumerator routine = (IEnumerator)EngineLoop.Call(this, m, args);
            if (routine == null) return null;
            return CoroutineScheduler.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in m_Coroutines.ToArray())
            {
                if (co.m_Routine == routine) CoroutineScheduler.Stop(co);
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) CoroutineScheduler.Stop(routine);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in m_Coroutines.ToArray())
            {
                if (co.m_MethodName == methodName) CoroutineScheduler.Stop(co);
            }
        }
    }
}
