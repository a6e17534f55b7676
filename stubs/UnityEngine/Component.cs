// Stand-in for the Unity engine API (UnityEngine.Component, UnityEngine.Behaviour): a component's link to its
// GameObject and Transform, the GetComponent forwards, SendMessage, and Behaviour.enabled (OnEnable/OnDisable).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.m_Transform; } }

        internal override string GetName() { return (object)m_GameObject != null ? m_GameObject.m_Name : m_Name; }

        internal override void SetName(string value)
        {
            if ((object)m_GameObject != null) m_GameObject.m_Name = value;
            else m_Name = value;
        }

        /// <summary>
        /// Read-only in this stub; Unity's Component.tag can also be set, which sets the
        /// GameObject's tag.
        /// </summary>
        public string tag { get { return m_GameObject.tag; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        /// <summary>
        /// Only generic forms exist in this stub; Unity also has GetComponent(Type),
        /// GetComponent(string) and GetComponents.
        /// </summary>
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentInParent<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null)
        {
            m_GameObject.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour) EngineLoop.UpdateRunning((MonoBehaviour)this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && (object)m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }
}
