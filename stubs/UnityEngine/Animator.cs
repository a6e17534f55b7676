// Stand-in for the Unity engine API (UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController,
// AnimationClip, AnimationEvent): the animator records the state it was last told to play or cross-fade to (only while
// active and enabled, as Unity's does); a controller lists its clips, a clip has a name, a length and its animation
// events. No animation is sampled, but a state whose clip (same name) has events calls them by SendMessage on the
// animator's object when its scaled time reaches them (EngineLoop ticks animators after Update).
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        private string m_StateName;
        private AnimationEvent[] m_Events;
        private int m_NextEvent;
        private float m_StateTime;
        private static System.Collections.Generic.List<Animator> s_WithEvents = new System.Collections.Generic.List<Animator>();

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { EnterState(stateName); }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            EnterState(stateName);
        }

        private void EnterState(string stateName)
        {
            if (!isActiveAndEnabled) return;
            m_StateName = stateName;
            m_Events = null;
            m_NextEvent = 0;
            m_StateTime = 0f;
            if (m_Controller == null) return;
            foreach (AnimationClip clip in m_Controller.animationClips)
            {
                if (clip == null || clip.name != stateName || clip.events.Length == 0) continue;
                m_Events = clip.events;
                System.Array.Sort(m_Events, (a, b) => a.time.CompareTo(b.time));
                if (!s_WithEvents.Contains(this)) s_WithEvents.Add(this);
                return;
            }
        }

        // Called by EngineLoop each frame: advances the states that have events and sends those now due.
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Animator animator in s_WithEvents.ToArray())
            {
                if (animator == null || animator.m_Events == null) { s_WithEvents.Remove(animator); continue; }
                if (!animator.isActiveAndEnabled) continue;
                AnimationEvent[] events = animator.m_Events;
                animator.m_StateTime += deltaTime * animator.m_Speed;
                while (animator.m_Events == events && animator.m_NextEvent < events.Length && events[animator.m_NextEvent].time <= animator.m_StateTime)
                {
                    animator.gameObject.SendMessage(events[animator.m_NextEvent++].functionName);
                }
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_StateName);
        }
    }

    public struct AnimatorStateInfo
    {
        private string m_Name;
        internal AnimatorStateInfo(string name) { m_Name = name; }

        /// True for the state's name, or its "Layer.State" path.
        public bool IsName(string name)
        {
            return m_Name != null && (name == m_Name || name.EndsWith("." + m_Name));
        }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips;

        public RuntimeAnimatorController() : this(new AnimationClip[0]) { }
        public RuntimeAnimatorController(params AnimationClip[] clips) { m_AnimationClips = clips; }

        public AnimationClip[] animationClips { get { return (AnimationClip[])m_AnimationClips.Clone(); } }
    }

    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length;
        [SerializeField] private AnimationEvent[] m_Events = new AnimationEvent[0];

        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; m_Length = length; }

        public float length { get { return m_Length; } }
        public AnimationEvent[] events { get { return (AnimationEvent[])m_Events.Clone(); } }

        public void AddEvent(AnimationEvent evt)
        {
            AnimationEvent[] events = new AnimationEvent[m_Events.Length + 1];
            m_Events.CopyTo(events, 0);
            events[m_Events.Length] = evt;
            m_Events = events;
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;

        public AnimationEvent() { }
    }
}
