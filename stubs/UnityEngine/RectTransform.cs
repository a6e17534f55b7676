// Stand-in for the Unity engine API (UnityEngine.RectTransform): anchors, pivot, sizeDelta, anchoredPosition (tied
// to localPosition through the parent's rect), offsetMin/offsetMax and rect, with Unity's formulas.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        /// <summary>
        /// There are no public anchorMin or anchorMax properties here, unlike Unity's
        /// RectTransform, so the anchors change only through these internal fields.
        /// </summary>
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public RectTransform() { }

        internal override void CopyLocalValuesTo(Transform target)
        {
            base.CopyLocalValuesTo(target);
            RectTransform rt = target as RectTransform;
            if ((object)rt == null) return;
            rt.m_AnchorMin = m_AnchorMin;
            rt.m_AnchorMax = m_AnchorMax;
            rt.m_Pivot = m_Pivot;
            rt.m_SizeDelta = m_SizeDelta;
        }

        /// <summary>
        /// pivot can only be read here, while Unity's RectTransform also lets it be set.
        /// </summary>
        public Vector2 pivot { get { return m_Pivot; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        Rect ParentRect()
        {
            RectTransform p = m_Parent as RectTransform;
            return (object)p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference();
                return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference();
                m_LocalPosition = new Vector3(value.x + r.x, value.y + r.y, m_LocalPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 current = offsetMin;
                Vector2 offset = new Vector2(value.x - current.x, value.y - current.y);
                m_SizeDelta = new Vector2(m_SizeDelta.x - offset.x, m_SizeDelta.y - offset.y);
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + offset.x * (1f - m_Pivot.x), a.y + offset.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 current = offsetMax;
                Vector2 offset = new Vector2(value.x - current.x, value.y - current.y);
                m_SizeDelta = new Vector2(m_SizeDelta.x + offset.x, m_SizeDelta.y + offset.y);
                Vector2 a = anchoredPosition;
                anchoredPosition = new Vector2(a.x + offset.x * m_Pivot.x, a.y + offset.y * m_Pivot.y);
            }
        }
    }
}
