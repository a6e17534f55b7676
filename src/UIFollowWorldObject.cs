using UnityEngine;
using System.Linq.Expressions;

//Update our position relative to the screen to another object in the world, good for fixing markers above or behind objects for example
[RequireComponent(typeof(RectTransform))]
public class UIFollowWorldObject : MonoBehaviour 
{
	// Cached
	private RectTransform m_MyRectTransform = null;
	private RectTransform m_RectTransOfMainCanvas = null;

	// Public exposed
	public GameObject m_WorldObjToFollow = null;

	private void Awake()
	{
		m_MyRectTransform = GetComponent<RectTransform>();

		// Needs a GameObject tagged MainCanvas in the scene.
		GameObject mainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
		Util.WarnIfObjectNull(()=>mainCanvas);
		
		m_RectTransOfMainCanvas = mainCanvas.GetComponent<RectTransform>();
		Util.WarnIfObjectNull(()=>m_RectTransOfMainCanvas);
	}

	/// <summary>
	/// LateUpdate so the marker uses the world object's position after this frame's movement.
	/// </summary>
	private void LateUpdate()
	{
		// Viewport coordinates run 0 to 1 across the main camera's view.
		Vector2 screenPos = Camera.main.WorldToViewportPoint(m_WorldObjToFollow.transform.position);

		// The position of our object will be relative to the center of our UI, so we must use its dimensions (1920 ish x 1080 ish)
		Vector2 worldObjectScreenPosition = new Vector2(
			((screenPos.x * m_RectTransOfMainCanvas.sizeDelta.x) - (m_RectTransOfMainCanvas.sizeDelta.x * 0.5f)),
			((screenPos.y * m_RectTransOfMainCanvas.sizeDelta.y) - (m_RectTransOfMainCanvas.sizeDelta.y * 0.5f)));
		
		// Converts to an offset from the canvas centre. Viewport x 0.75 on a 1920 wide canvas
		// gives 1440 - 960 = 480. This lines up with anchoredPosition when the anchor sits at the
		// canvas centre.
		m_MyRectTransform.anchoredPosition = worldObjectScreenPosition;
	}
}
