using UnityEngine;

/// <summary>
/// Per-level record: static identity (name, next level, zone) plus save fields reset by
/// SetDefaultSaveData.
/// </summary>
[System.Serializable]
public class LevelData
{

	public string m_LevelName;
	public string m_NextLevelName;
	public int m_ZoneIndex;

	public LevelStatus m_Status;
	public float m_TimeTookToComplete;
	public int m_StarRating;
	public int m_PreviousStarRating; // how many stars they have on the last time they collected the level
	public bool[] m_PickupsCollected;
	public int m_NumTimesCompletedLevel;
	public Challenge m_CurrentChallenge;

	public LevelData()
	{

	}

	public void SetStaticData(string levelName, string nextLevelName, int zoneIndex)
	{
		m_LevelName = levelName;
		m_NextLevelName = nextLevelName;
		m_ZoneIndex = zoneIndex;
	}

	public void SetDefaultSaveData()
	{
		m_Status = LevelStatus.Hidden;
		m_TimeTookToComplete = 0.0f;
		m_StarRating = 0;
		m_PreviousStarRating = 0;
		m_NumTimesCompletedLevel = 0;
		// m_CurrentChallenge must already be non-null here or this call throws before the pickup
		// array is built.
		m_CurrentChallenge.SetDefaults();
		InitialisePickupArray();
	}

	/// <summary>
	/// Records down the list of which pickups have been collected
	/// </summary>
	public void InitialisePickupArray()
	{
		// Array length comes from the economy manager at call time, so that instance must exist
		// before defaults are set.
		m_PickupsCollected = new bool[P_EconomyManager.instance.m_NumPickupsInEachLevelTotal];

		for (int i = 0; i < m_PickupsCollected.Length; i++)
		{
			m_PickupsCollected[i] = false;
		}
	}

	/// <summary>
	/// Gets the collected pickups count.
	/// </summary>
	/// <returns>The number of pickups collected.</returns>
	public int GetNumPickupsCollected()
	{
		// if we encounter a problem where we need to count pickups in a level without having initialised the
		// pickup array, just return 0
		if (m_PickupsCollected == null)
		{
			Debug.LogError("m_PickupsCollected is null, cannot count num pickups on level: " + m_LevelName + ", returning zero");
			return 0;
		}

		int result = 0;

		// Counts true entries only; an array of all false gives 0.
		for (int i = 0; i < m_PickupsCollected.Length; i++)
		{
			if (m_PickupsCollected[i])
			{
				result += 1;
			}
		}

		return result;
	}
}
