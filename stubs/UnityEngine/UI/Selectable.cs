// Stand-in for the Unity UI API (UnityEngine.UI.Selectable, Button): interactable state (honouring parent
// CanvasGroups) and Button.onClick, raised by OnPointerClick when the button is active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        // Runtime listeners belong to this button only: a clone made by Instantiate gets a fresh event
        // (the owner id does not match) instead of sharing the original's.
        private ButtonClickedEvent m_OnClick;
        private int m_OnClickOwnerId;

        public ButtonClickedEvent onClick
        {
            get
            {
                if (m_OnClick == null || m_OnClickOwnerId != GetInstanceID())
                {
                    m_OnClick = new ButtonClickedEvent();
                    m_OnClickOwnerId = GetInstanceID();
                }
                return m_OnClick;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }
}
