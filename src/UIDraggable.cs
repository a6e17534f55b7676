/*
 * Passes every drag and scroll that starts on this element on to the map's ScrollRect, found by
 * the "MapScrollRect" tag in Awake, so dragging a button moves the map.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    private ScrollRect m_ScrollRect;
    private Button m_Button;

    void Awake()
    {
        GameObject mapScrollRect = GameObject.FindGameObjectWithTag("MapScrollRect");

        if (mapScrollRect != null)
        {
            m_ScrollRect = mapScrollRect.GetComponent<ScrollRect>();

            Util.WarnIfObjectNull(() => m_ScrollRect);
        }
        else
        {
            Debug.LogError("Cannot find scroll rect obj with tag: " + "MapScrollRect");
        }

        // Optional. When present, it is disabled for the length of a drag so the press isn't
        // handled as a click, and re-enabled in OnEndDrag.
        m_Button = GetComponent<Button>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_Button != null)
        {
            m_Button.enabled = false;
        }

        m_ScrollRect.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        m_ScrollRect.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_Button != null)
        {
            m_Button.enabled = true;
        }

        m_ScrollRect.OnEndDrag(eventData);
    }

    public void OnScroll(PointerEventData data)
    {
        m_ScrollRect.OnScroll(data);
    }
}
