// Stand-in for the Unity engine API (UnityEngine.EventSystems): UIBehaviour, EventSystem (no UI under the pointer
// unless the host sets EventSystem.PointerOverUI), BaseEventData/PointerEventData, RaycastResult and the handler interfaces.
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
        public Vector2 delta { get; }
        public Vector2 scrollDelta { get; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector2 screenPosition;
    }

    public class EventSystem : UIBehaviour
    {
        /// Host/test hook: true when the pointer is over UI (nothing is hit otherwise).
        public static bool PointerOverUI;

        private static List<EventSystem> s_EventSystems = new List<EventSystem>();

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

        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (!PointerOverUI) return;
            RaycastResult result = new RaycastResult();
            result.gameObject = gameObject;
            result.screenPosition = eventDataCurrentPosition.position;
            raycastResults.Add(result);
        }
    }
}
