using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Endless zone clicks follow the same rules as MapZone but without save data; it starts with the
/// unavailable material.
/// </summary>
public class MapZoneEndless : MonoBehaviour
{
	public delegate void DelOnZoneClicked();
	public DelOnZoneClicked Handler_OnZoneClicked;

	// mapzone event
	public delegate void EndlessZoneClickAction(MapZoneEndless mapZone);
	public static event EndlessZoneClickAction OnEndlessZoneClicked;

	private bool m_ZoneSelectionActive = false;
	private Renderer m_RendererUsedForPeakMesh;

	#region Setup

	void Awake()
	{
		Util.WarnIfObjectNull(() => GetComponent<MeshRenderer>().material);
		m_RendererUsedForPeakMesh = GetComponent<MeshRenderer>();
	}

	void Start()
	{
		LevelMenu.OnSubMenuStateChange += HandleEventSubMenuStateChange;
		LevelMenu.OnLevelMenuFinishedUpdating += HandleEventReadyToMoveMap;
		UIInfoPopup.OnPopupClosed += HandleEventReadyToMoveMap;
		ScrollRectMover.OnStartedDraggingScrollRect += HandleEventStartedDraggingScrollRect;
		ScrollRectMover.OnFinishedDraggingScrollRect += HandleEventFinishedDraggingScrollRect;

		// Always starts unavailable; the status shown here does not come from save data.
		UpdateMaterialBasedOnZoneStatus(ZoneStatus.Inaccessible);
	}

	void OnDestroy()
	{
		LevelMenu.OnSubMenuStateChange -= HandleEventSubMenuStateChange;
		LevelMenu.OnLevelMenuFinishedUpdating -= HandleEventReadyToMoveMap;
		UIInfoPopup.OnPopupClosed -= HandleEventReadyToMoveMap;
		ScrollRectMover.OnStartedDraggingScrollRect -= HandleEventStartedDraggingScrollRect;
		ScrollRectMover.OnFinishedDraggingScrollRect -= HandleEventFinishedDraggingScrollRect;
	}

	void OnMouseUp()
	{
		bool mouseOverLevelMaker = false;
		// fire a ray from the mouse through the UI event system, if it hits level markers or anything else, set the mouseOverLevelMaker to true
		{
			PointerEventData cursor = new PointerEventData(EventSystem.current);
			cursor.position = Input.mousePosition; // if no devices are set with cursor ignore

			List<RaycastResult> objectsHit = new List<RaycastResult>();
			EventSystem.current.RaycastAll(cursor, objectsHit);

			if (objectsHit.Count > 0) // we are over the UI
			{
				foreach (RaycastResult result in objectsHit)
				{
					// Only the exact name "Viewport" lets the click through; any other UI hit
					// blocks it.
					if (result.gameObject.name != "Viewport") // background to NewMap
					{
						mouseOverLevelMaker = true;
					}
				}
			}
		}

		// Needs selection enabled by a menu, popup or drag event; it starts false.
		if (!mouseOverLevelMaker && m_ZoneSelectionActive) // doing this as onmouseup is causing problems with levelmakers getting hits when we hit zones
		{
			// Handler_OnZoneClicked must be assigned or this throws before the static event fires.
			Handler_OnZoneClicked();
			SendEventEndlessZoneClicked(this);
		}
	}

	public void UpdateMaterialBasedOnZoneStatus(ZoneStatus zoneStatus)
	{
		// Only the material changes here; unlike MapZone no child objects are toggled.
		switch (zoneStatus)
		{
		case ZoneStatus.Inaccessible:
			m_RendererUsedForPeakMesh.material = MapZoneManager.instance.m_MaterialPeakUnavailable;
			break;
		case ZoneStatus.Locked:
		case ZoneStatus.Playable:
		case ZoneStatus.Completed:
			m_RendererUsedForPeakMesh.material = MapZoneManager.instance.m_MaterialPeakAvailable;
			break;
		}
	}
	#endregion

	#region Event Handling

	private void HandleEventSubMenuStateChange(bool activated)
	{
		m_ZoneSelectionActive = !activated;
	}

	private void HandleEventReadyToMoveMap()
	{
		m_ZoneSelectionActive = true;
	}

	private void HandleEventStartedDraggingScrollRect()
	{
		m_ZoneSelectionActive = false;
	}

	private void HandleEventFinishedDraggingScrollRect()
	{
		m_ZoneSelectionActive = true;
	}

	/// <summary>
	/// Event to indicate that the mapzone has been clicked on
	/// </summary>
	/// <param name="mapZone">The Mapzone that was clicked</param>
	public void SendEventEndlessZoneClicked(MapZoneEndless mapZone)
	{
		if (OnEndlessZoneClicked != null)
		{
			OnEndlessZoneClicked(mapZone);
		}
	}

	#endregion
}
