// Stand-in for the Unity engine API (UnityEngine.Canvas, CanvasGroup, CanvasRenderer): plain holders of what is set
// on them; CanvasRenderer keeps the alpha that Graphic.CrossFadeAlpha tweens over (scaled or unscaled) time.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }

        /// Layout is not computed by this stand-in, so there is nothing pending to rebuild.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups = false;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } }
    }

    public sealed class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;
        private bool m_Tweening;
        private float m_TweenFrom;
        private float m_TweenTo;
        private float m_TweenStart;
        private float m_TweenDuration;
        private bool m_TweenIgnoreTimeScale;

        public float GetAlpha()
        {
            if (m_Tweening)
            {
                float now = m_TweenIgnoreTimeScale ? Time.unscaledTime : Time.time;
                float t = m_TweenDuration > 0f ? Mathf.Clamp01((now - m_TweenStart) / m_TweenDuration) : 1f;
                m_Alpha = Mathf.Lerp(m_TweenFrom, m_TweenTo, t);
                if (t >= 1f) m_Tweening = false;
            }
            return m_Alpha;
        }

        // Used by Graphic.CrossFadeAlpha: the fade starts from the alpha shown now.
        internal void StartAlphaTween(float targetAlpha, float duration, bool ignoreTimeScale)
        {
            m_TweenFrom = GetAlpha();
            m_TweenTo = targetAlpha;
            m_TweenIgnoreTimeScale = ignoreTimeScale;
            m_TweenStart = ignoreTimeScale ? Time.unscaledTime : Time.time;
            m_TweenDuration = duration;
            m_Tweening = true;
        }
    }
}
