/*
 * Converts a GameData object to and from three dictionaries of boxed values (core values, one
 * dictionary per level and one per zone) so the whole object can be serialised. Initialise builds
 * the dictionaries from scratch. StoreGameDataToSaveable later overwrites the existing entries in
 * place and adds entries for levels or zones it has not seen before. PopulateGameDataFromSaveable
 * reads everything back into a fresh GameData and puts in a default, with a log message, for each
 * key it cannot find. Initialise has to run before StoreGameDataToSaveable, because the store step
 * returns early while the core or level dictionaries are still null. Both directions check pickup
 * arrays against P_EconomyManager.instance.m_NumPickupsInEachLevelTotal, so that singleton must
 * exist before any level data is converted.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The attribute lets .NET serialisers that honour it write this object. Everything stored is a
/// boxed int, float, bool, string, enum value, or an array of bool or int.
/// </summary>
[System.Serializable]
public class GameDataSaveable {

	// Core variables that belong to GameData itself.
	// Dictionaries containing LevelData structures
	// Dictionaries containing ZoneData structures
	private const string m_KEY_NumPermanentPickupsCollected = "m_NumPermanentPickupsCollected"; // 0
	/// <summary>
	/// These string values are the keys written into the save, so the constants can be renamed
	/// freely. Changing the quoted text, however, makes older saves miss the key and load the
	/// default instead. The trailing numbers are only positions within each group.
	/// </summary>
	private const string m_KEY_NumCredits = "m_NumCredits"; // 1
	private const string m_KEY_EndlessModeMaxHeightClimbed = "m_EndlessModeMaxHeightClimbed"; // 2
	private const string m_KEY_LastPlayedLevelName = "m_LastPlayedLevelName"; // 3
	private const string m_KEY_LastCompletedLevelName = "m_LastCompletedLevelName"; // 4
	private const string m_KEY_LastUnlockedLevelName = "m_LastUnlockedLevelName"; // 5
	private const string m_KEY_LastUnlockedPeakName = "m_LastUnlockedPeakName"; // 6
	private const string m_KEY_UnlockedLevelLastTimePlayed = "m_UnlockedLevelLastTimePlayed"; // 7
	private const string m_KEY_CreditsOwedFromPlayingLevel = "m_CreditsOwedFromPlayingLevel"; // 8
	private const string m_KEY_BonusChallengeModeUnlocked = "m_BonusChallengeModeUnlocked"; // 9
	private const string m_KEY_EndlessMountainUnlocked = "m_EndlessMountainUnlocked"; // 10
	private const string m_KEY_TotalLifeTimePlayTimeLastSave = "m_TotalLifeTimePlayTimeLastSave"; // 11
	private const string m_KEY_NumPurchasesMade = "m_NumPurchasesMade"; // 12
	private const string m_KEY_NumTimesAttemptedEndlessMountain = "m_NumTimesAttemptedEndlessMountain"; // 13
	private const string m_KEY_NumCoinEarningAdsWatched = "m_NumCoinEarningAdsWatched"; // 14
	private const string m_KEY_NumTimesLoadedAnyChallengeLevel = "m_NumTimesLoadedAnyChallengeLevel"; // 15
	private const string m_KEY_NumTimesOpenedShopScreen = "m_NumTimesOpenedShopScreen"; // 16
	private const string m_KEY_NumRecoveriesOfferedEver = "m_NumRecoveriesOfferedEver"; // 17
	private const string m_KEY_NumRecoveriesTakenEver = "m_NumRecoveriesTakenEver"; // 18
	/// <summary>
	/// The keys from here down are used inside each per-level dictionary.
	/// </summary>
	private const string m_KEY_LevelName = "m_LevelName"; // 0
	/// <summary>
	/// These level keys, and the zone keys below, live in separate dictionaries from the core keys.
	/// Their texts only need to be distinct within the dictionary they index.
	/// </summary>
	private const string m_KEY_NextLevelName = "m_NextLevelName"; // 1
	private const string m_KEY_ZoneIndex = "m_ZoneIndex"; // 2
	// Stored as "m_Status", not "m_LevelStatus", and existing saves depend on that text.
	private const string m_KEY_LevelStatus = "m_Status"; // 3
	private const string m_KEY_TimeTookToComplete = "m_TimeTookToComplete"; // 4
	private const string m_KEY_StarRating = "m_StarRating"; // 5
	private const string m_KEY_PreviousStarRating = "m_PreviousStarRating"; // 6
	private const string m_KEY_NumTimesCompletedLevel = "m_NumTimesCompletedLevel"; // 7
	private const string m_KEY_PickupsCollected = "m_PickupsCollected"; // 8
	/// <summary>
	/// Zone keys start their numbering at 0 again because they index each per-zone dictionary, not
	/// the level dictionaries.
	/// </summary>
	private const string m_KEY_ZoneName = "m_ZoneName"; // 0
	private const string m_KEY_LinkedZones = "m_LinkedZones"; // 1
	private const string m_KEY_EnviroType = "m_EnviroType"; // 2
	private const string m_KEY_ZoneStatus = "m_ZoneStatus"; // 3
	/// <summary>
	/// Holds the core values as boxed objects. Loading unboxes with exact casts such as
	/// (int)holder, so the boxed type must match the field type of GameData; a float stored under
	/// an int key would throw InvalidCastException on load.
	/// </summary>
	private Dictionary<string, object> m_CoreVariablesDict = null;
	/// <summary>
	/// Outer key is the same key GameData.m_LevelDataDict uses for that level; the inner dictionary
	/// maps the level key constants to boxed field values.
	/// </summary>
	private Dictionary<string, Dictionary<string, object>> m_LevelDataDicts = null;
	/// <summary>
	/// Outer key is the zone's index in GameData.m_Zones. Initialise writes indices 0 to Length-1,
	/// which the loader relies on when it rebuilds the array.
	/// </summary>
	private Dictionary<int, Dictionary<string, object>> m_ZoneDataDicts = null;

	/// <summary>
	/// All three dictionaries start null. Until Initialise runs, StoreGameDataToSaveable refuses to
	/// save and PopulateGameDataFromSaveable takes its rebuild path.
	/// </summary>
	public GameDataSaveable() {
	}

	// Rebuild GameData out of this object.
	public void PopulateGameDataFromSaveable(GameData newEmptyGameData) {
		// If any of the three dictionaries is missing, this object is rebuilt by Initialise from
		// the GameData passed in, and the method returns. The GameData is not filled from saved
		// values in that case, and these dictionaries then mirror whatever that object already
		// holds.
		if (m_CoreVariablesDict == null) {
			Debug.LogError("No dictionary setup for game data core values. Initialising one now with defaults to try and get out of this horrible situation...");
			Initialise(newEmptyGameData);
			return;
		}
		if (m_LevelDataDicts == null) {
			Debug.LogError("No level data dictionary setup. Initialising one now with defaults to try and get out of this horrible situation...");
			Initialise(newEmptyGameData);
			return;
		}
		if (m_ZoneDataDicts == null) {
			Debug.LogError("No zone data dictionary setup. Initialising one now with defaults to try and get out of this horrible situation...");
			Initialise(newEmptyGameData);
			return;
		}

		bool lookedUpInDictSuceeded = false;
		// One holder is reused for every lookup. Each value is unboxed straight into its field, so
		// a value-type result is a copy and never a reference into the dictionary.
		object holder; // Use this to get values out of dictionary. Cannot pass any of the major structure values by reference, so dreadfully have to make copies

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumPermanentPickupsCollected, out holder);
		if (lookedUpInDictSuceeded)
		{
			// Each core value follows the same pattern: unbox when the key exists, otherwise warn
			// and use a default. A missing key is therefore survivable, but a present key holding
			// the wrong boxed type throws.
			newEmptyGameData.m_NumPermanentPickupsCollected = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting defaul value: m_NumPermanentPickupsCollected");
			newEmptyGameData.m_NumPermanentPickupsCollected = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumCredits, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumCredits = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumCredits");
			newEmptyGameData.m_NumCredits = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_EndlessModeMaxHeightClimbed, out holder);
		if (lookedUpInDictSuceeded)
		{
			// Unboxed as float, matching the float boxed by Initialise and the store step. A boxed
			// int under this key would not convert here.
			newEmptyGameData.m_EndlessModeMaxHeightClimbed = (float)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_EndlessModeMaxHeightClimbed");
			newEmptyGameData.m_EndlessModeMaxHeightClimbed = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_LastPlayedLevelName, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_LastPlayedLevelName = (string)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_LastPlayedLevelName");
			// String defaults are fixed placeholder names rather than null. The played and
			// completed level names share the same placeholder text.
			newEmptyGameData.m_LastPlayedLevelName = "NoPlayedLevel";
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_LastCompletedLevelName, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_LastCompletedLevelName = (string)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_LastCompletedLevelName");
			newEmptyGameData.m_LastCompletedLevelName = "NoPlayedLevel";
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_LastUnlockedLevelName, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_LastUnlockedLevelName = (string)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_LastUnlockedLevelName");
			newEmptyGameData.m_LastUnlockedLevelName = "NoUnlockedLevel";
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_LastUnlockedPeakName, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_LastUnlockedPeakName = (string)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_LastUnlockedPeakName");
			newEmptyGameData.m_LastUnlockedPeakName = "NoUnlockedPeak";
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_UnlockedLevelLastTimePlayed, out holder);
		if (lookedUpInDictSuceeded)
		{
			// The three bool flags default to false when missing, so a save without them loads
			// with those features locked.
			newEmptyGameData.m_UnlockedLevelLastTimePlayed = (bool)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_UnlockedLevelLastTimePlayed");
			newEmptyGameData.m_UnlockedLevelLastTimePlayed = false;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_CreditsOwedFromPlayingLevel, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_CreditsOwedFromPlayingLevel = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_CreditsOwedFromPlayingLevel");
			newEmptyGameData.m_CreditsOwedFromPlayingLevel = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_BonusChallengeModeUnlocked, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_BonusChallengeModeUnlocked = (bool)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_BonusChallengeModeUnlocked");
			newEmptyGameData.m_BonusChallengeModeUnlocked = false;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_EndlessMountainUnlocked, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_EndlessMountainUnlocked = (bool)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_EndlessMountainUnlocked");
			newEmptyGameData.m_EndlessMountainUnlocked = false;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_TotalLifeTimePlayTimeLastSave, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_TotalLifeTimePlayTimeLastSave = (float)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_TotalLifeTimePlayTimeLastSave");
			newEmptyGameData.m_TotalLifeTimePlayTimeLastSave = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumPurchasesMade, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumPurchasesMade = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumPurchasesMade");
			newEmptyGameData.m_NumPurchasesMade = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumTimesAttemptedEndlessMountain, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumTimesAttemptedEndlessMountain = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumTimesAttemptedEndlessMountain");
			newEmptyGameData.m_NumTimesAttemptedEndlessMountain = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumCoinEarningAdsWatched, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumCoinEarningAdsWatched = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumCoinEarningAdsWatched");
			newEmptyGameData.m_NumCoinEarningAdsWatched = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumTimesLoadedAnyChallengeLevel, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumTimesLoadedAnyChallengeLevel = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumTimesLoadedAnyChallengeLevel");
			newEmptyGameData.m_NumTimesLoadedAnyChallengeLevel = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumTimesOpenedShopScreen, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumTimesOpenedShopScreen = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumTimesOpenedShopScreen");
			newEmptyGameData.m_NumTimesOpenedShopScreen = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumRecoveriesOfferedEver, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumRecoveriesOfferedEver = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumRecoveriesOfferedEver");
			newEmptyGameData.m_NumRecoveriesOfferedEver = 0;
		}

		lookedUpInDictSuceeded = m_CoreVariablesDict.TryGetValue(m_KEY_NumRecoveriesTakenEver, out holder);
		if (lookedUpInDictSuceeded)
		{
			newEmptyGameData.m_NumRecoveriesTakenEver = (int)holder;
		}
		else
		{
			Debug.LogWarning("This key didn't exist in save data so setting default value: m_NumRecoveriesTakenEver");
			newEmptyGameData.m_NumRecoveriesTakenEver = 0;
		}

		// The level dictionary of GameData is always replaced with a new one. Its keys are copied
		// from the saved outer keys, which are unique, so the Add at the end of each pass cannot
		// collide.
		newEmptyGameData.m_LevelDataDict = new Dictionary<string, LevelData>();
		foreach (KeyValuePair<string, Dictionary<string, object>> levelDataDictPair in m_LevelDataDicts) {
			
			LevelData newLevelData = new LevelData();

			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_LevelName, out holder);
			if (lookedUpInDictSuceeded)
			{
				newLevelData.m_LevelName = (string)holder;
			}
			else
			{
				// A missing level name or next-level name is logged as an error rather than a
				// warning. Missing values further down only warn.
				Debug.LogError ("This key: " + m_KEY_LevelName + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value to nothing, which is bad.");
				newLevelData.m_LevelName = string.Empty;
			}

			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_NextLevelName, out holder);
			if (lookedUpInDictSuceeded)
			{
				newLevelData.m_NextLevelName = (string)holder;
			}
			else
			{
                Debug.LogError ("This key: " + m_KEY_NextLevelName + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value to nothing, which is bad.");
				// The next-level fallback is the placeholder "NoNextLevel", unlike the empty
				// string used for the level name above.
				newLevelData.m_NextLevelName = "NoNextLevel";
			}

			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_ZoneIndex, out holder);
			if (lookedUpInDictSuceeded)
			{
				// A missing zone index falls back to 0, so the level is treated as belonging to
				// the first zone.
				newLevelData.m_ZoneIndex = (int)holder;
			}
			else
			{
				Debug.LogError ("This key: " + m_KEY_ZoneIndex + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value to 0, which is bad.");
				newLevelData.m_ZoneIndex = 0;
			}
			
			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_LevelStatus, out holder);
			if (lookedUpInDictSuceeded)
			{
				// The status is stored as a boxed LevelStatus by AddValuesToLevelDataDict and the
				// store step, so unboxing to the enum type matches. A missing status loads as
				// Hidden.
				newLevelData.m_Status = (LevelStatus)holder;
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_LevelStatus + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value.");
				newLevelData.m_Status = LevelStatus.Hidden;	
			}


			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_TimeTookToComplete, out holder);
			if (lookedUpInDictSuceeded)
			{
				newLevelData.m_TimeTookToComplete = (float)holder;
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_TimeTookToComplete + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value.");
				newLevelData.m_TimeTookToComplete = 0f;	
			}


			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_StarRating, out holder);
			if (lookedUpInDictSuceeded)
			{
				newLevelData.m_StarRating = (int)holder;
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_StarRating + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value.");
				newLevelData.m_StarRating = 0;	
			}

			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_PreviousStarRating, out holder);
			if (lookedUpInDictSuceeded)
			{
				newLevelData.m_PreviousStarRating = (int)holder;
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_PreviousStarRating + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value.");
				newLevelData.m_PreviousStarRating = 0;	
			}

			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_NumTimesCompletedLevel, out holder);
			if (lookedUpInDictSuceeded)
			{
				newLevelData.m_NumTimesCompletedLevel = (int)holder;
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_NumTimesCompletedLevel + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default value to 0.");
				newLevelData.m_NumTimesCompletedLevel = 0;
			}

			lookedUpInDictSuceeded = levelDataDictPair.Value.TryGetValue(m_KEY_PickupsCollected, out holder);
			if (lookedUpInDictSuceeded == true)
			{
				// The target array is always sized to the economy manager's current pickup count,
				// not to the saved length. A save made with a different count therefore does not
				// index out of range.
				bool[] retrievedPickupArray = (bool[])holder;
				newLevelData.m_PickupsCollected = new bool[P_EconomyManager.instance.m_NumPickupsInEachLevelTotal];
				// On a length mismatch every saved flag for that level is dropped and the default
				// array is used. For example, if 5 flags were saved and the manager now expects 6,
				// none of the 5 is kept.
				if (retrievedPickupArray.Length != P_EconomyManager.instance.m_NumPickupsInEachLevelTotal)
				{
					Debug.LogWarning("Source pickup array from GameDataSaveable is of length: " + retrievedPickupArray.Length + 
						" which is differnet to economy manager definition of: " + P_EconomyManager.instance.m_NumPickupsInEachLevelTotal + 
						", ignoring and settind defaults.");

					newLevelData.InitialisePickupArray();
				}
				else
				{
					// Flags are copied one by one into the new array, so the loaded LevelData
					// never shares an array with this saveable object.
					for (int i = 0; i < retrievedPickupArray.Length; i++)
					{
						newLevelData.m_PickupsCollected[i] = retrievedPickupArray[i];
					}
				}
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_PickupsCollected + " did not exist in level data dict: " + levelDataDictPair.Key +", setting default values to false.");
				newLevelData.InitialisePickupArray();
			}
			
			// The current challenge is never stored. Every load gives each level a new Challenge
			// with its defaults.
			newLevelData.m_CurrentChallenge = new Challenge();
			newLevelData.m_CurrentChallenge.SetDefaults();



			newEmptyGameData.m_LevelDataDict.Add(levelDataDictPair.Key, newLevelData);


		}


		// The zone array length is the number of saved zone entries, which assumes the keys run
		// from 0 to Count-1 as Initialise writes them.
		newEmptyGameData.m_Zones = new ZoneData[m_ZoneDataDicts.Count];
		foreach (KeyValuePair<int, Dictionary<string, object>> zoneDataDictPair in m_ZoneDataDicts) {
			
			ZoneData newZoneData = new ZoneData();

			lookedUpInDictSuceeded = zoneDataDictPair.Value.TryGetValue(m_KEY_ZoneName, out holder);
			if (lookedUpInDictSuceeded)
			{
				newZoneData.m_ZoneName = (string)holder;
			}
			else
			{
				Debug.LogError ("This key: " + m_KEY_ZoneName + " did not exist in zone data dict: " + zoneDataDictPair.Key +", setting default value to nothing, which is bad.");
				newZoneData.m_ZoneName = string.Empty;
			}

			lookedUpInDictSuceeded = zoneDataDictPair.Value.TryGetValue(m_KEY_EnviroType, out holder);
			if (lookedUpInDictSuceeded)
			{
				newZoneData.m_EnviroType = (EnviroType)holder;
			}
			else
			{
				Debug.LogWarning ("This key: " + m_KEY_EnviroType + " did not exist in zone data dict: " + zoneDataDictPair.Key +", setting default value.");
				newZoneData.m_EnviroType = EnviroType.Warm;
			}
			
			lookedUpInDictSuceeded = zoneDataDictPair.Value.TryGetValue(m_KEY_ZoneStatus, out holder);
			if (lookedUpInDictSuceeded)
			{
				newZoneData.m_Status = (ZoneStatus)holder;
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_ZoneStatus + " did not exist in zone data dict: " + zoneDataDictPair.Key +", setting default value.");
				newZoneData.m_Status = ZoneStatus.Inaccessible;	
			}


			lookedUpInDictSuceeded = zoneDataDictPair.Value.TryGetValue(m_KEY_LinkedZones, out holder);
			if (lookedUpInDictSuceeded)
			{
				// The linked-zone indices are copied into a new array, so the loaded zone does not
				// alias the stored array.
				int[] sourceLinks = (int[])holder;
				newZoneData.m_LinkedZones = new int[sourceLinks.Length];
				sourceLinks.CopyTo(newZoneData.m_LinkedZones, 0);
			}
			else
			{
				Debug.LogWarning("This key: " + m_KEY_LinkedZones + " did not exist in level data dict: " + zoneDataDictPair.Key +", setting default values to nothing.");
				// A missing link list becomes an empty array rather than null, so callers can
				// still read its Length.
				newZoneData.m_LinkedZones = new int[0];
			}
			
			// A key outside the array is logged and that zone is dropped. For example, saved keys
			// {0, 1, 3} give an array of length 3: key 3 is discarded and slot 2 keeps the array's
			// default element.
			if (zoneDataDictPair.Key >= newEmptyGameData.m_Zones.Length)
			{
				Debug.LogError("zoneDataDictPair.Key (" + zoneDataDictPair.Key + ") >= newEmptyGameData.m_Zones.Length (" + newEmptyGameData.m_Zones.Length + "). Cannot put zone into zone array.");
			}
			else
			{
				newEmptyGameData.m_Zones[zoneDataDictPair.Key] = newZoneData;
			}
			

		}
		
	}

	// Prepare the data that can be serialised in this container, from the GameData structure. 
	public void Initialise(GameData gameDataToStore) {
		// Each guard returns before any dictionary is touched, so a failed call leaves this
		// object's earlier state as it was.
		if (gameDataToStore == null) {
			Debug.LogError("GameData structure is null, cannot initialise GameDataSaveable");
			return;
		}
		if (gameDataToStore.m_LevelDataDict == null) {
			Debug.LogError("m_LevelDataDict in GameData is null, cannot initialise GameDataSaveable.");
			return;
		}
		if (gameDataToStore.m_Zones == null) {
			Debug.LogError("m_Zones in GameData is null, cannot initialise GameDataSaveable.");
			return;
		}
		// New dictionaries replace any earlier ones completely, so entries for levels or zones
		// that no longer exist in the GameData are discarded. The Add calls cannot hit a duplicate
		// because every constant has distinct text.
		m_CoreVariablesDict = new Dictionary<string, object>();
		m_CoreVariablesDict.Add(m_KEY_NumPermanentPickupsCollected, gameDataToStore.m_NumPermanentPickupsCollected);
		m_CoreVariablesDict.Add(m_KEY_NumCredits, gameDataToStore.m_NumCredits);
		m_CoreVariablesDict.Add(m_KEY_EndlessModeMaxHeightClimbed, gameDataToStore.m_EndlessModeMaxHeightClimbed);
		m_CoreVariablesDict.Add(m_KEY_LastPlayedLevelName, gameDataToStore.m_LastPlayedLevelName);
		m_CoreVariablesDict.Add(m_KEY_LastCompletedLevelName, gameDataToStore.m_LastCompletedLevelName);
		m_CoreVariablesDict.Add(m_KEY_LastUnlockedLevelName, gameDataToStore.m_LastUnlockedLevelName);
        m_CoreVariablesDict.Add(m_KEY_LastUnlockedPeakName, gameDataToStore.m_LastUnlockedPeakName);
        m_CoreVariablesDict.Add(m_KEY_UnlockedLevelLastTimePlayed, gameDataToStore.m_UnlockedLevelLastTimePlayed);
        m_CoreVariablesDict.Add(m_KEY_CreditsOwedFromPlayingLevel, gameDataToStore.m_CreditsOwedFromPlayingLevel);
        m_CoreVariablesDict.Add(m_KEY_BonusChallengeModeUnlocked, gameDataToStore.m_BonusChallengeModeUnlocked);
        m_CoreVariablesDict.Add(m_KEY_EndlessMountainUnlocked, gameDataToStore.m_EndlessMountainUnlocked);
        m_CoreVariablesDict.Add(m_KEY_TotalLifeTimePlayTimeLastSave, gameDataToStore.m_TotalLifeTimePlayTimeLastSave);
        m_CoreVariablesDict.Add(m_KEY_NumPurchasesMade, gameDataToStore.m_NumPurchasesMade);
        m_CoreVariablesDict.Add(m_KEY_NumTimesAttemptedEndlessMountain, gameDataToStore.m_NumTimesAttemptedEndlessMountain);
        m_CoreVariablesDict.Add(m_KEY_NumCoinEarningAdsWatched, gameDataToStore.m_NumCoinEarningAdsWatched);
        m_CoreVariablesDict.Add(m_KEY_NumTimesLoadedAnyChallengeLevel, gameDataToStore.m_NumTimesLoadedAnyChallengeLevel);
        m_CoreVariablesDict.Add(m_KEY_NumTimesOpenedShopScreen, gameDataToStore.m_NumTimesOpenedShopScreen);
        m_CoreVariablesDict.Add(m_KEY_NumRecoveriesOfferedEver, gameDataToStore.m_NumRecoveriesOfferedEver);
        m_CoreVariablesDict.Add(m_KEY_NumRecoveriesTakenEver, gameDataToStore.m_NumRecoveriesTakenEver);

        m_LevelDataDicts = new Dictionary<string, Dictionary<string, object>>();
		// Each level gets a fresh inner dictionary filled by AddValuesToLevelDataDict, stored
		// under the same key GameData uses.
		foreach (KeyValuePair<string, LevelData> levelDataPair in gameDataToStore.m_LevelDataDict) {
			Dictionary<string, object> levelDataDict = new Dictionary<string, object>();
			AddValuesToLevelDataDict(levelDataDict, levelDataPair.Value);
			m_LevelDataDicts.Add(levelDataPair.Key, levelDataDict);
		}

		m_ZoneDataDicts = new Dictionary<int, Dictionary<string, object>>();
		// Zones are keyed by array position, which lets PopulateGameDataFromSaveable place each
		// one back at the same index.
		for (int i = 0; i < gameDataToStore.m_Zones.Length; i++) {
			Dictionary<string, object> zoneDataDict = new Dictionary<string, object>();
			AddValuesToZoneDataDict(zoneDataDict, gameDataToStore.m_Zones[i]);
			m_ZoneDataDicts.Add(i, zoneDataDict);
		}
	}

	// Store the data that can be serialised in this container, from the GameData structure. 
	public void StoreGameDataToSaveable(GameData gameDataToStore) {

		bool lookedUpInDictSuceeded = false;

		// Unlike Initialise, this method keeps the existing dictionary objects and writes into
		// them, so it needs Initialise, or a loaded save, to have created them first.
		if (m_CoreVariablesDict == null) {
			Debug.LogError("No dictionary setup for game data core values. Cannot save anything.");
			return;
		}
		if (m_LevelDataDicts == null) {
			Debug.LogError("No dictionary setup for level data dicts. Cannot save anything.");
			return;
		}
		if (gameDataToStore == null) {
			Debug.LogError("gameDataToStore is null, no game data to store.");
			return;
		}
		if (gameDataToStore.m_LevelDataDict == null) {
			Debug.LogError("m_LevelDataDict in GameData is null, cannot store game data.");
			return;
		}

		// Indexer assignment adds the key if absent and overwrites it otherwise, so a save whose
		// core dictionary lacked a newer key gains it here.
		m_CoreVariablesDict[m_KEY_NumPermanentPickupsCollected] = gameDataToStore.m_NumPermanentPickupsCollected;
		m_CoreVariablesDict[m_KEY_NumCredits] = gameDataToStore.m_NumCredits;
		m_CoreVariablesDict[m_KEY_EndlessModeMaxHeightClimbed] = gameDataToStore.m_EndlessModeMaxHeightClimbed;
		m_CoreVariablesDict[m_KEY_LastPlayedLevelName] = gameDataToStore.m_LastPlayedLevelName;
		m_CoreVariablesDict[m_KEY_LastCompletedLevelName] = gameDataToStore.m_LastCompletedLevelName;
		m_CoreVariablesDict[m_KEY_LastUnlockedLevelName] = gameDataToStore.m_LastUnlockedLevelName;
        m_CoreVariablesDict[m_KEY_LastUnlockedPeakName] = gameDataToStore.m_LastUnlockedPeakName;
        m_CoreVariablesDict[m_KEY_UnlockedLevelLastTimePlayed] = gameDataToStore.m_UnlockedLevelLastTimePlayed;
        m_CoreVariablesDict[m_KEY_CreditsOwedFromPlayingLevel] = gameDataToStore.m_CreditsOwedFromPlayingLevel;
        m_CoreVariablesDict[m_KEY_BonusChallengeModeUnlocked] = gameDataToStore.m_BonusChallengeModeUnlocked;
        m_CoreVariablesDict[m_KEY_EndlessMountainUnlocked] = gameDataToStore.m_EndlessMountainUnlocked;
        m_CoreVariablesDict[m_KEY_TotalLifeTimePlayTimeLastSave] = gameDataToStore.m_TotalLifeTimePlayTimeLastSave;
        m_CoreVariablesDict[m_KEY_NumPurchasesMade] = gameDataToStore.m_NumPurchasesMade;
        m_CoreVariablesDict[m_KEY_NumTimesAttemptedEndlessMountain] = gameDataToStore.m_NumTimesAttemptedEndlessMountain;
        m_CoreVariablesDict[m_KEY_NumCoinEarningAdsWatched] = gameDataToStore.m_NumCoinEarningAdsWatched;
        m_CoreVariablesDict[m_KEY_NumTimesLoadedAnyChallengeLevel] = gameDataToStore.m_NumTimesLoadedAnyChallengeLevel;
        m_CoreVariablesDict[m_KEY_NumTimesOpenedShopScreen] = gameDataToStore.m_NumTimesOpenedShopScreen;
        m_CoreVariablesDict[m_KEY_NumRecoveriesOfferedEver] = gameDataToStore.m_NumRecoveriesOfferedEver;
        m_CoreVariablesDict[m_KEY_NumRecoveriesTakenEver] = gameDataToStore.m_NumRecoveriesTakenEver;

        // Only levels present in GameData are visited. Saved entries whose key no longer appears
        // there stay as they were, since nothing here removes them.
        foreach (KeyValuePair<string, LevelData> sourceLevelDataPair in gameDataToStore.m_LevelDataDict)
		{
			Dictionary<string, object> serialisedLevelDataStructure;
			lookedUpInDictSuceeded = m_LevelDataDicts.TryGetValue(sourceLevelDataPair.Key, out serialisedLevelDataStructure);
			// A level seen for the first time goes through the same helper Initialise uses. That
			// helper checks the pickup length against the economy manager rather than against the
			// existing stored array.
			if (!lookedUpInDictSuceeded)
			{
				Debug.LogWarning("Key: " + sourceLevelDataPair.Key + " does not exist in GamedataSaveAble, so creating new entry with data from GameData");
				serialisedLevelDataStructure = new Dictionary<string, object>();
				AddValuesToLevelDataDict(serialisedLevelDataStructure, sourceLevelDataPair.Value);
				m_LevelDataDicts.Add(sourceLevelDataPair.Key, serialisedLevelDataStructure);
			}
			else
			{
				// An existing entry has each scalar field overwritten through the indexer, which
				// also adds any field key an older entry lacked.
				serialisedLevelDataStructure[m_KEY_LevelName] = sourceLevelDataPair.Value.m_LevelName;
				serialisedLevelDataStructure[m_KEY_NextLevelName] = sourceLevelDataPair.Value.m_NextLevelName;
				serialisedLevelDataStructure[m_KEY_ZoneIndex] = sourceLevelDataPair.Value.m_ZoneIndex;
				serialisedLevelDataStructure[m_KEY_LevelStatus] = sourceLevelDataPair.Value.m_Status;
				serialisedLevelDataStructure[m_KEY_TimeTookToComplete] = sourceLevelDataPair.Value.m_TimeTookToComplete;
				serialisedLevelDataStructure[m_KEY_StarRating] = sourceLevelDataPair.Value.m_StarRating;
				serialisedLevelDataStructure[m_KEY_PreviousStarRating] = sourceLevelDataPair.Value.m_PreviousStarRating;
				serialisedLevelDataStructure[m_KEY_NumTimesCompletedLevel] = sourceLevelDataPair.Value.m_NumTimesCompletedLevel;

				// An older entry without pickups gets an array of the game data's length, filled
				// below. The existing stored array is written into in place, not replaced.
				serialisedLevelDataStructure.TryAdd(m_KEY_PickupsCollected, new bool[sourceLevelDataPair.Value.m_PickupsCollected.Length]);
				// The stored array is updated in place, not replaced. On a length mismatch it
				// stays untouched and an error is logged; for example, stored length 5 against
				// source length 6 copies nothing, so that level's saved pickups keep their
				// previous values.
				bool[] storedPickupArray = (bool[])serialisedLevelDataStructure[m_KEY_PickupsCollected];
				if (sourceLevelDataPair.Value.m_PickupsCollected.Length == storedPickupArray.Length)
				{
					System.Array.Copy(sourceLevelDataPair.Value.m_PickupsCollected, storedPickupArray, sourceLevelDataPair.Value.m_PickupsCollected.Length);
				}
				else
				{
					Debug.LogError("Saveable pickup array from GameDataSaveable is of length: " + storedPickupArray.Length + 
						" which is differnet to the size of the array from the game data we are trying top save: " + sourceLevelDataPair.Value.m_PickupsCollected.Length);	
				}
			}
		}
		
		
		// Zones are matched by index. Saved zones beyond the current array length are left in the
		// dictionary untouched.
		for (int i = 0; i < gameDataToStore.m_Zones.Length; i++)
		{
			Dictionary<string, object> serialisedZoneDataStructure;
			lookedUpInDictSuceeded = m_ZoneDataDicts.TryGetValue(i, out serialisedZoneDataStructure);
			if (!lookedUpInDictSuceeded)
			{
				Debug.LogWarning("Key: " + i + " does not exist in GamedataSaveAble, so creating new entry with data from GameData");
				serialisedZoneDataStructure = new Dictionary<string, object>();
				// A zone index not yet saved gets a full entry built by AddValuesToZoneDataDict,
				// the same helper Initialise uses.
				AddValuesToZoneDataDict(serialisedZoneDataStructure, gameDataToStore.m_Zones[i]);
				m_ZoneDataDicts.Add(i, serialisedZoneDataStructure);
			}
			else
			{
				serialisedZoneDataStructure[m_KEY_ZoneName] = gameDataToStore.m_Zones[i].m_ZoneName;
				serialisedZoneDataStructure[m_KEY_EnviroType] = gameDataToStore.m_Zones[i].m_EnviroType;
				serialisedZoneDataStructure[m_KEY_ZoneStatus] = gameDataToStore.m_Zones[i].m_Status;
				
				// Same pattern as the pickups: add a correctly sized array only when none exists,
				// then copy into the stored array in place. A length mismatch leaves the old links
				// and logs an error.
				serialisedZoneDataStructure.TryAdd(m_KEY_LinkedZones, new int[gameDataToStore.m_Zones[i].m_LinkedZones.Length]);
				int[] storedLinks = (int[])serialisedZoneDataStructure[m_KEY_LinkedZones];
				if (gameDataToStore.m_Zones[i].m_LinkedZones.Length == storedLinks.Length)
				{
					System.Array.Copy(gameDataToStore.m_Zones[i].m_LinkedZones, storedLinks, storedLinks.Length);
				}
				else
				{
					Debug.LogError("Saveable linked zone array from GameDataSaveable is of length: " + storedLinks.Length + 
						" which is differnet to the size of the array from the game data we are trying top save: " + gameDataToStore.m_Zones[i].m_LinkedZones.Length);	
				}
			}
		}
	}

	// Copies data from source to destination. Destination is a dictionary and source is a struct.
	private void AddValuesToLevelDataDict(Dictionary<string, object> levelDataDict, LevelData levelData) {

		// Uses Add, which throws ArgumentException on an existing key, so the dictionary passed in
		// must be empty. Both callers pass a newly created one.
		levelDataDict.Add(m_KEY_LevelName, levelData.m_LevelName);
		levelDataDict.Add(m_KEY_NextLevelName, levelData.m_NextLevelName);
		levelDataDict.Add(m_KEY_ZoneIndex, levelData.m_ZoneIndex);
		levelDataDict.Add(m_KEY_LevelStatus, levelData.m_Status);
		levelDataDict.Add(m_KEY_TimeTookToComplete, levelData.m_TimeTookToComplete);
		levelDataDict.Add(m_KEY_StarRating, levelData.m_StarRating);
		levelDataDict.Add(m_KEY_PreviousStarRating, levelData.m_PreviousStarRating);
		levelDataDict.Add(m_KEY_NumTimesCompletedLevel, levelData.m_NumTimesCompletedLevel);

		// Need to do a deep copy of the array, as we do not want to do a reference copy.
		bool[] pickupArray = new bool[P_EconomyManager.instance.m_NumPickupsInEachLevelTotal];
		// The stored array always has the economy manager's length. On a mismatch it is left all
		// false and an error is logged; for example, 4 source flags against a manager count of 6
		// stores six false values.
		if (levelData.m_PickupsCollected.Length == P_EconomyManager.instance.m_NumPickupsInEachLevelTotal)
		{
			System.Array.Copy (levelData.m_PickupsCollected, pickupArray, levelData.m_PickupsCollected.Length);
		}
		else
		{
			Debug.LogError("P_EconomyManager.instance.m_NumPickupsInEachLevelTotal: " + P_EconomyManager.instance.m_NumPickupsInEachLevelTotal + 
				" which is differnet to the size of the array from the game data we are trying top save: " + levelData.m_PickupsCollected.Length);	
		}
		// The stored array is a separate copy, so later pickups recorded in the LevelData do not
		// change the saved state until the next store call.
		levelDataDict.Add(m_KEY_PickupsCollected, pickupArray);
	}
	
	// Copies data from source to destination. Destination is a dictionary and source is a struct.
	private void AddValuesToZoneDataDict(Dictionary<string, object> zoneDataDict, ZoneData zoneData) {
		// Name, environment type and status are stored directly. The enum values are boxed as
		// their enum types, which the loader's casts expect.
		zoneDataDict.Add(m_KEY_ZoneName, zoneData.m_ZoneName);
		zoneDataDict.Add(m_KEY_EnviroType, zoneData.m_EnviroType);
		zoneDataDict.Add(m_KEY_ZoneStatus, zoneData.m_Status);
		
		// The links are copied into a new array of the same length, so the saved list is
		// independent of the live ZoneData array.
		int[] links = new int[zoneData.m_LinkedZones.Length];
		System.Array.Copy(zoneData.m_LinkedZones, links, zoneData.m_LinkedZones.Length);
		zoneDataDict.Add(m_KEY_LinkedZones, links);
	}
}
