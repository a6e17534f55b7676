using UnityEngine;

/// <summary>
/// One look for a kind of UI element, found by name from a UIStyler's m_UIStyleName.
/// </summary>
[System.Serializable]
public class UIStyle
{
    public string m_StyleName;
    public Color m_TextColour = Color.white;
    public Color m_ImageColour = Color.white;
}
