/*
 * Reapplies its named style through P_UIStyleManager, then refreshes canvases.
 */
using UnityEngine;

public class UIStyler : MonoBehaviour {

	public string m_UIStyleName;

	public void RefreshStyle()
	{
		P_UIStyleManager.instance.SetStyleOfElement (this);
		Canvas.ForceUpdateCanvases ();
	}
}
