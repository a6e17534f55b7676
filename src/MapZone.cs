using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;

/// <summary>
/// A clickable mountain zone on the map; its status lives in the save data at m_ZoneIndex, set by
/// InitialiseMapZone.
/// </summary>
public class MapZone : MonoBehaviour
{
	public delegate void DelOnZoneClicked();
	public DelOnZoneClicked Handler_OnZoneClicked;

    // mapzone event
    public delegate void MapZoneClickAction(MapZone mapZone);
    public static event MapZoneClickAction OnMapZoneClicked;

	/// <summary>
	/// Starts false, so clicks are ignored until a menu, popup or drag event turns selection on.
	/// </summary>
	private bool m_ZoneSelectionActive = false;

	public MapZone[] m_LinkedMapZones;
	public LevelMarker[] m_LevelMarkers;
	public int m_UnlockCost;

    public EnviroType m_EnviroType;

	[HideInInspector]
	public string	m_ZoneName { get; private set; }

    [HideInInspector]
    public int m_ZoneIndex { get; private set; }

    [SerializeField]
    private GameObject m_MountainObjects; // parent objects for mountainsides, zigzag)

    [SerializeField]
    private GameObject m_ObjectsToEnableWhenActive;

    private Renderer m_RendererUsedForPeakMesh;

	private ParticleSystem m_ParticleSystemUnlockCelebration;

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
		UILevelLauncher.OnLoadLevelRequest += HandleEventLoadLevelRequest;
		ScrollRectMover.OnStartedDraggingScrollRect += HandleEventStartedDraggingScrollRect;
		ScrollRectMover.OnFinishedDraggingScrollRect += HandleEventFinishedDraggingScrollRect;

		// Needs the MapZoneManager instance, which must exist by Start; the effect is parented to
		// this zone.
		m_ParticleSystemUnlockCelebration = Instantiate(MapZoneManager.instance.m_PrefabParticleSystemUnlockCelebration, this.transform, false);
	}

	void OnDestroy()
	{
		LevelMenu.OnSubMenuStateChange -= HandleEventSubMenuStateChange;
		LevelMenu.OnLevelMenuFinishedUpdating -= HandleEventReadyToMoveMap;
		UIInfoPopup.OnPopupClosed -= HandleEventReadyToMoveMap;
		UILevelLauncher.OnLoadLevelRequest -= HandleEventLoadLevelRequest;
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
					// Any UI hit except the object named "Viewport" counts as over a marker and
					// blocks the zone click. The name must match exactly.
					if (result.gameObject.name != "Viewport") // background to NewMap
					{
						mouseOverLevelMaker = true;
					}
				}
			}
		}

		if (!mouseOverLevelMaker && m_ZoneSelectionActive) // doing this as onmouseup is causing problems with levelmakers getting hits when we hit zones
		{
			Handler_OnZoneClicked();
			SendEventMapZoneClicked(this);
		}
	}

	public void UpdateZoneVisualsBasedOnZoneStatus()
	{
		// Reads the saved status, so callers change the save data first and then call this.
		ZoneStatus status = P_GameManager.instance.m_GameData.m_Zones[m_ZoneIndex].m_Status;
		SetZoneVisuals(status);
	}

	public void SetZoneVisuals(ZoneStatus zoneStatus)
	{
		switch (zoneStatus)
		{
		case ZoneStatus.Inaccessible:
			// Inaccessible zones get the unavailable material and hide their optional child
			// groups; null groups are skipped.
			m_RendererUsedForPeakMesh.material = MapZoneManager.instance.m_MaterialPeakUnavailable;
			{
				if (m_MountainObjects != null)
				{
					m_MountainObjects.SetActive(false);
				}

				if (m_ObjectsToEnableWhenActive != null)
				{
					m_ObjectsToEnableWhenActive.SetActive(false);
				}
			}
			break;
		case ZoneStatus.Locked:
		case ZoneStatus.Playable:
		case ZoneStatus.Completed:
			m_RendererUsedForPeakMesh.material = MapZoneManager.instance.m_MaterialPeakAvailable;
			{
				if (m_MountainObjects != null)
				{
					m_MountainObjects.SetActive(true);
				}

				if (m_ObjectsToEnableWhenActive != null)
				{
					m_ObjectsToEnableWhenActive.SetActive(true);
				}
			}

			break;
		}
	}

	public void InitialiseMapZone(string name, int zoneIndex)
	{
		m_ZoneName = name;
		m_ZoneIndex = zoneIndex;
	}

	#endregion

	#region Unlocking

	/// <summary>
	/// Order: save records, analytics, status to Playable, visuals, markers, linked zones, then
	/// effects.
	/// </summary>
	public void Unlock()
	{
		// Update our record of last unlocked peak on the savegame, as each unlock of a zone or an area within a zone counts
		P_GameManager.instance.m_GameData.m_LastUnlockedPeakName = m_ZoneName;

		// Sent before the status changes; the credit value is read at this point.
		AnalyticsEvent_UnlockedPeak(P_GameManager.instance.m_GameData.m_NumCredits);
		P_GameManager.instance.m_GameData.m_Zones[m_ZoneIndex].m_Status = ZoneStatus.Playable;

		UpdateZoneVisualsBasedOnZoneStatus();


        // update all the level markers 
        for (int i = 0; i < m_LevelMarkers.Length; i ++)
        {
			LevelData levelData;
			string levelToLookupName = m_LevelMarkers [i].m_LevelName;

			// A marker whose name was never set is skipped, so the remaining markers still update.
			if (levelToLookupName == null)
			{
				Debug.LogError ("Level Marker index " + i + ", gameobject name " + m_LevelMarkers [i].gameObject.name + " has a levelName of null. Cannot get the level associated with it");
				continue; // skip this iteration
			}

			bool levelFound = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue (levelToLookupName, out levelData);

			if (!levelFound)
			{
				Debug.LogError ("Cannot find level from LevelMarker list in DB, cannot unlock. Name is: " + levelToLookupName);
				continue; // skip this iteration
			}                    
			
			// Only the first marker in the array becomes Playable; array order in the inspector
			// decides which level opens.
			if (i == 0) // then the first map marker is always available if we unlock the peak
			{
				levelData.m_Status = LevelStatus.Playable;

				P_GameManager.instance.m_GameData.m_LastUnlockedLevelName = levelData.m_LevelName;
				P_GameManager.instance.m_GameData.m_UnlockedLevelLastTimePlayed = true;
			}
			else
			{
				// all the rest are still locked, but we need to update the visuals to show which are accessible
				levelData.m_Status = LevelStatus.Locked; 
			}

			m_LevelMarkers[i].UpdateStateWithAnim (levelData);
        }

		// see if any linked zones are available, if so unlock them
		for (int i = 0; i < P_GameManager.instance.m_GameData.m_Zones [m_ZoneIndex].m_LinkedZones.Length; i++)
		{
			int linkedZoneIndex = P_GameManager.instance.m_GameData.m_Zones [m_ZoneIndex].m_LinkedZones [i];

			// Only Inaccessible zones are promoted, so zones already Locked or further along keep
			// their status.
			if (P_GameManager.instance.m_GameData.m_Zones [linkedZoneIndex].m_Status == ZoneStatus.Inaccessible)
			{
				MapZoneManager.instance.m_MapZones [linkedZoneIndex].MakeAccessible ();
			}
		}

        // fireworks etc 
        StartCoroutine("CR_PlayCelebrationEffects");
    }

    private IEnumerator CR_PlayCelebrationEffects()
    {
        // little fireworks thing
        m_ParticleSystemUnlockCelebration.Play();
        FMOD.Studio.EventInstance soundEventFireworksLoop = SoundManager.Instance.PlayEvent("event:/FX/Level/Fireworks", transform);
        // The fireworks sound keeps going for a further 0.5 s after the particles stop.
        yield return new WaitForSeconds(MapZoneManager.instance.m_ParticleDurationForUnlockZoneEffect);
        m_ParticleSystemUnlockCelebration.Stop();

       // play a short sound to compliment the end of the particle
       yield return new WaitForSeconds(0.5f);
        SoundManager.Instance.StopEvent(soundEventFireworksLoop, true);
    }

    private void AnalyticsEvent_UnlockedPeak(int numCreditsAfterUnlock)
    {
        P_AnalyticsManager.instance.MiscEvent("UnlockedPeak",
        new Dictionary<string, object> {
            { "NumCreditsAfterUnlock", numCreditsAfterUnlock },
            { "PeakName", I2.Loc.ScriptLocalization.Get(m_ZoneName) },
            { "UnlockCost", m_UnlockCost },
            { "NumTimesAttemptedEndlessMountain", P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain },
            { "NumPermanentStarsCollected", P_GameManager.instance.m_GameData.m_NumPermanentPickupsCollected },
            { "NumCoinEarningAdsWatched", P_GameManager.instance.m_GameData.m_NumCoinEarningAdsWatched },
            { "NumTimesLoadedChallengeLevel", P_GameManager.instance.m_GameData.m_NumTimesLoadedAnyChallengeLevel }
        });
    }

	/// <summary>
	/// If this is the start area on the map, then it should have a status of 'locked', meaning that it is available but you
	// are still paying to unlock it. Otherwise, 'inaccessible', which means that you need to unlock another area, then this area, then pay.
	/// </summary>
	public void MakeAccessible()
	{
		// Only Inaccessible moves to Locked; other states only log, and visuals refresh in every
		// case.
		switch (P_GameManager.instance.m_GameData.m_Zones[m_ZoneIndex].m_Status)
		{
		case ZoneStatus.Inaccessible:
			// we have a status of locked now, but don't unlock the player just yet as we still need to pay for it
			P_GameManager.instance.m_GameData.m_Zones[m_ZoneIndex].m_Status = ZoneStatus.Locked;
			break;
		case ZoneStatus.Locked:
			Debug.LogWarning("Can't make zone accessible as it already is");
			break;
		case ZoneStatus.Playable:
			Debug.LogWarning("Trying to make zone accessable but it's already playable");
			break;
		case ZoneStatus.Completed:
			Debug.LogWarning("Trying to make zone accessable but it's already completed");
			break;
		default:
			Debug.LogError("Unhandled ZoneStatus: " + P_GameManager.instance.m_GameData.m_Zones[m_ZoneIndex].m_Status);
			break;
		}

		UpdateZoneVisualsBasedOnZoneStatus();
	}
	#endregion

	public LevelMarker GetLevelMarker(string levelName)
	{
		for (int i = 0; i < m_LevelMarkers.Length; i++)
		{
			// Returns the first marker with a matching name; null is returned and a warning logged
			// if none match.
			if (m_LevelMarkers[i].m_LevelName == levelName)
			{
				return m_LevelMarkers[i];
			}
		}

		Debug.LogWarning("Could not find a level named: " + levelName +  " from levelMakers in zone " + this.name);

		return null;
	}

	#region Event Handling

	private void HandleEventSubMenuStateChange(bool activated)
	{
		// Selection is off while a sub menu is open and back on when it closes.
		m_ZoneSelectionActive = !activated;
	}

	private void HandleEventLoadLevelRequest(string levelName)
	{
		m_ZoneSelectionActive = false;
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
	public void SendEventMapZoneClicked(MapZone mapZone)
	{
		if (OnMapZoneClicked != null)
		{
			OnMapZoneClicked(mapZone);
		}
	}

	#endregion
}
