// Stand-in for the Unity engine API (UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController,
// AnimationClip): the animator records the state it was last told to play or cross-fade to (only while active and
// enabled, as Unity's does); a controller lists its clips, a clip has a name and length. No animation is sampled.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        private string m_StateName;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { EnterState(stateName); }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { CrossFade(stateName, normalizedTransitionDuration, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            EnterState(stateName);
        }

        private void EnterState(string stateName)
        {
            if (!isActiveAndEnabled) return;
            m_StateName = stateName;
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

        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; m_Length = length; }

        public float length { get { return m_Length; } }
    }
}
