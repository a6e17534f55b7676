using UnityEngine;

/// <summary>
/// All static map data and details on how to prepare each mapzone as needed.
/// Must not include indexes on ANY lists, not considered static (IAP list index mapping could change overtime)
/// </summary>
[System.Serializable]
public class ZoneData
{
    public string m_ZoneName;
    public int[] m_LinkedZones; // the other zone's index can be found from inspecting the zoneDataSO array in P_GameManager
    public EnviroType m_EnviroType;
    public ZoneStatus m_Status;

    public ZoneData()
    {

    }

    /// <summary>
    /// Sets up the static data for this zone
    /// </summary>
    public void SetStaticData(string zoneName, int[] linkedZones, EnviroType enviroType)
    {
        m_ZoneName = zoneName;
        m_EnviroType = enviroType;

        // copies the array data over, so we create new ints for it to store the info
        m_LinkedZones = new int[linkedZones.Length];
        // A null linkedZones throws here; an empty array gives no linked zones.
        System.Array.Copy(linkedZones, m_LinkedZones, linkedZones.Length);
    }

    public void SetDefaultSaveData()
    {
        m_Status = ZoneStatus.Inaccessible;
    }

    /// <summary>
    /// Copies the data of this instance into a new zone data
    /// </summary>
    /// <param name="zoneData">Zone data.</param>
    public void CopyZoneData(out ZoneData zoneData)
    {
        // A null m_LinkedZones stays null in the copy, with only a warning.
        zoneData = new ZoneData();

        if (m_LinkedZones != null)
        {
            // copies the array data over, so we create new ints for it to store the info            
            zoneData.m_LinkedZones = new int[m_LinkedZones.Length];
            System.Array.Copy(m_LinkedZones, zoneData.m_LinkedZones, m_LinkedZones.Length);
        }
        else
        {
            Debug.LogWarning("Original zone data has nothing setup for m_LinkedZones. Assuming no linked zones");
        }

        zoneData.m_Status = m_Status;
        zoneData.m_ZoneName = m_ZoneName;
        zoneData.m_EnviroType = m_EnviroType;
    }
}
