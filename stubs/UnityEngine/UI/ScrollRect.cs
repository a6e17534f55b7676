// Stand-in for the Unity UI API (UnityEngine.UI.ScrollRect): normalized scroll position over the content's size in
// excess of the viewport's; drags and scroll-wheel events move it (and the content) the way Unity's does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        private Vector2 m_NormalizedPosition;
        private bool m_Dragging;

        public RectTransform content { get { return m_Content; } }
        public RectTransform viewport { get { return m_Viewport; } }
        public bool horizontal { get { return m_Horizontal; } }
        public bool vertical { get { return m_Vertical; } }
        public MovementType movementType { get { return m_MovementType; } }

        /// (0,0) is the bottom-left of the content in view, (1,1) the top-right. Setting it moves the content.
        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                Vector2 range = ScrollRange();
                Vector2 change = value - m_NormalizedPosition;
                if (m_Content != null)
                {
                    // As the engine's: the content moves on an axis only by more than a little (a NaN is no move).
                    Vector3 local = m_Content.localPosition;
                    if (Mathf.Abs(change.x * range.x) > 0.01f) { m_NormalizedPosition.x = value.x; local.x -= change.x * range.x; }
                    if (Mathf.Abs(change.y * range.y) > 0.01f) { m_NormalizedPosition.y = value.y; local.y -= change.y * range.y; }
                    m_Content.localPosition = local;
                }
            }
        }

        // How far the content can move: its size beyond the viewport's (never negative).
        private Vector2 ScrollRange()
        {
            RectTransform view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            if (m_Content == null || view == null) return Vector2.zero;
            Vector2 range = m_Content.rect.size - view.rect.size;
            return new Vector2(Mathf.Max(0f, range.x), Mathf.Max(0f, range.y));
        }

        // Moves the content by a distance in its own units, as dragging or scrolling does.
        private void MoveContentBy(Vector2 contentDelta)
        {
            Vector2 range = ScrollRange();
            Vector2 position = m_NormalizedPosition;
            if (m_Horizontal && range.x > 0f) position.x -= contentDelta.x / range.x;
            if (m_Vertical && range.y > 0f) position.y -= contentDelta.y / range.y;
            if (m_MovementType != MovementType.Unrestricted)
            {
                position.x = Mathf.Clamp01(position.x);
                position.y = Mathf.Clamp01(position.y);
            }
            normalizedPosition = position;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive()) return;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive()) return;
            MoveContentBy(eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f; // wheel up moves the content down
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }
            MoveContentBy(delta * m_ScrollSensitivity);
        }
    }
}
