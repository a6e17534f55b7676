// Stand-in for the Unity engine API (UnityEngine.EventSystems): UIBehaviour, EventSystem (its raycast finds the UI graphics
// under a screen point; IsPointerOverGameObject only when the host sets EventSystem.PointerOverUI; its input module
// sends drags), BaseEventData/PointerEventData, RaycastResult and the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector2 screenPosition;
    }

    public class EventSystem : UIBehaviour
    {
        /// Host/test hook: what IsPointerOverGameObject answers.
        public static bool PointerOverUI;

        private static List<EventSystem> s_EventSystems = new List<EventSystem>();
        private GameObject m_PointerDrag;
        private bool m_Dragging;
        private Vector2 m_PointerPosition;

        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        public bool IsPointerOverGameObject() { return PointerOverUI; }

        /// The graphic raycasters: every active raycast-target graphic whose rect holds the point, on canvases that fill
        /// the screen, unless a CanvasGroup above it blocks no raycasts; the topmost (drawn last) first.
        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Vector2 screen = eventDataCurrentPosition.position;
            foreach (Canvas canvas in FindObjectsOfType<Canvas>())
            {
                RectTransform canvasRect = canvas.transform as RectTransform;
                if (canvasRect == null)
                    continue;
                Rect area = canvasRect.rect;
                Vector3 point = canvasRect.TransformPoint(new Vector3(area.x + area.width * screen.x / Screen.width, area.y + area.height * screen.y / Screen.height, 0f));
                foreach (UI.Graphic graphic in canvas.GetComponentsInChildren<UI.Graphic>())
                {
                    RectTransform rect = graphic.transform as RectTransform;
                    if (rect == null || !graphic.raycastTarget || !graphic.IsActive() || !rect.rect.Contains(rect.InverseTransformPoint(point)) || !TakesRaycasts(rect))
                        continue;
                    RaycastResult result = new RaycastResult();
                    result.gameObject = graphic.gameObject;
                    result.screenPosition = screen;
                    raycastResults.Insert(0, result);
                }
            }
        }

        static bool TakesRaycasts(Transform t)
        {
            CanvasGroup group = t == null ? null : t.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && (!group.blocksRaycasts || group.ignoreParentGroups))
                return group.blocksRaycasts;
            return t == null || TakesRaycasts(t.parent);
        }

        /// The input module's drag: a press finds the drag handler under the pointer (the object hit or its nearest
        /// parent that handles drags); once the pressed pointer moves, that handler gets begin-drag, then a drag each
        /// frame with the pointer's delta, and end-drag when the pointer is let go.
        void Update()
        {
            PointerEventData pointer = new PointerEventData(this);
            pointer.position = Input.mousePosition;
            pointer.delta = pointer.position - m_PointerPosition;
            m_PointerPosition = pointer.position;
            if (Input.GetMouseButtonDown(0))
            {
                List<RaycastResult> hits = new List<RaycastResult>();
                RaycastAll(pointer, hits);
                for (Transform t = hits.Count > 0 ? hits[0].gameObject.transform : null; t != null && m_PointerDrag == null; t = t.parent)
                    if (t.GetComponent<IDragHandler>() != null)
                        m_PointerDrag = t.gameObject;
            }
            else if (m_PointerDrag != null && pointer.delta != Vector2.zero)
            {
                if (!m_Dragging)
                    foreach (IBeginDragHandler handler in m_PointerDrag.GetComponents<IBeginDragHandler>())
                        handler.OnBeginDrag(pointer);
                m_Dragging = true;
                foreach (IDragHandler handler in m_PointerDrag.GetComponents<IDragHandler>())
                    handler.OnDrag(pointer);
            }
            if (Input.GetMouseButtonUp(0) && m_PointerDrag != null)
            {
                if (m_Dragging)
                    foreach (IEndDragHandler handler in m_PointerDrag.GetComponents<IEndDragHandler>())
                        handler.OnEndDrag(pointer);
                m_PointerDrag = null;
                m_Dragging = false;
            }
        }
    }
}
