using UnityEngine;

/// <summary>
/// Holds the map zones of the main menu scene and the shared assets they use. A zone's position
/// in m_MapZones is its zone index, which is also its index in GameData.m_Zones, so the array
/// order must match the order of the levels in the build list. Lives only in the menu scene.
/// </summary>
public class MapZoneManager : MonoBehaviour
{
    private static MapZoneManager _instance = null;
    public static MapZoneManager instance
    {
        get
        {
            return _instance;
        }
    }

    public MapZone[] m_MapZones;

    [Header("Shared Zone Assets")]
    public Material m_MaterialPeakAvailable;
    public Material m_MaterialPeakUnavailable;
    public ParticleSystem m_PrefabParticleSystemUnlockCelebration;
    public float m_ParticleDurationForUnlockZoneEffect = 3.0f;

    /// <summary>
    /// Zone names are localisation terms: zone 0 is PeakName_1, zone 1 is PeakName_2 and so on.
    /// </summary>
    private const string m_ZoneNamePrefix = "PeakName_";

    void Awake()
    {
        // Not kept between scenes: each load of the menu scene brings its own manager, and a
        // destroyed one counts as null, so the new one takes over.
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Util.WarnIfObjectNull(() => m_MaterialPeakAvailable);
        Util.WarnIfObjectNull(() => m_MaterialPeakUnavailable);
        Util.WarnIfObjectNull(() => m_PrefabParticleSystemUnlockCelebration);
        InitialiseMapZones();
    }

    /// <summary>
    /// Gives every zone its name and index. Runs in Awake because the game manager and the zones
    /// read both from their Start.
    /// </summary>
    private void InitialiseMapZones()
    {
        if (m_MapZones == null)
        {
            Debug.LogError("MapZone array is null in MapZoneManager, cannot initialise the map zones");
            return;
        }

        for (int i = 0; i < m_MapZones.Length; i++)
        {
            if (m_MapZones[i] == null)
            {
                Debug.LogError("MapZone at index " + i + " is null in MapZoneManager, cannot initialise it");
                continue;
            }
            m_MapZones[i].InitialiseMapZone(m_ZoneNamePrefix + (i + 1), i);
        }
    }

    /// <summary>
    /// Shows every zone with the given status. Visual only: the saved zone status is not changed,
    /// so UpdateZoneVisualsBasedOnZoneStatus on a zone brings back its real look.
    /// </summary>
    public void OverrideAllZoneVisuals(ZoneStatus zoneStatus)
    {
        for (int i = 0; i < m_MapZones.Length; i++)
        {
            m_MapZones[i].SetZoneVisuals(zoneStatus);
        }
    }
}
