/*
 * Shifts a UI element's rect by a set offset at Awake when the screen is exactly 1125 by 2436
 * pixels, or when the debug flag forces it.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIAdjustPosForDevice : MonoBehaviour
{
    [SerializeField] Vector2 m_OffsetForIphoneX;
    [SerializeField] bool m_DebugForceAdjustment;

    void Awake()
    {
        if ((Screen.width == 1125 && Screen.height == 2436) || m_DebugForceAdjustment)
        {
            Debug.Log("According to screen resolution, we are running on iphone X, so shifting HUD element " + name + " by this offset: " + m_OffsetForIphoneX);

            RectTransform rt = GetComponent<RectTransform>();
            // Moving offsetMin and offsetMax by the same vector translates the rect without
            // changing its size.
            rt.offsetMin += m_OffsetForIphoneX;
            rt.offsetMax += m_OffsetForIphoneX;
        }
    }
}
