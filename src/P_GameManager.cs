using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq.Expressions;

//The game manager is a persistant script (it exists through the entire game and is never destroyed)
//that only allows one of itself to be created (singleton). It does everything than needs to be
//done that is not directly related to the gameplay of a particular level.
//Loading data, scene switching, menus, HUD (apart from placement timers), non-gameplay audio

public class P_GameManager : MonoBehaviour
{

	//Singleton game instance variable
	private static P_GameManager _instance = null;

	//Public variable instance to call methods when we need to
	public static P_GameManager instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// This only becomes true one end-of-frame after Start has loaded the data.
	/// </summary>
	public bool m_GameDataInitialised { get; private set; }
	private string m_MainSaveDataFileName;
	public int m_PowerSavingMode { get; private set; }
	public string m_LanguageCode { get; private set; }
	public float m_VolumeMusic { get; private set; }
	public float m_VolumeSound { get; private set; }
	public float m_HeightClimbedInEndlessModeBeforeLastLevel { get; private set; }
	public bool m_RunningInEditorTestMode { get; private set; }
	public float m_TimeLastLevelLoaded { get; private set; }
	private float m_TimeLastSavedGame = 0f;
	public GameData m_GameData { get; private set; }
	public bool m_HighFrameRateMode { get; private set; }
	public bool m_FreshStart { get; private set; }

	//var to hold the original screen res set when the device first boots so we can fallback on it.
	private Resolution m_OriginalScreenResBackup;
	public bool m_LowResolutionMode { get; private set; }
	[SerializeField]
	private int screenResHeightAboveWhichWeDownres = 1400;

	[HideInInspector]
	public int m_FrameRateHighMode = 60;
	[HideInInspector]
	public int m_FrameRateLowMode = 30;
	[SerializeField]
	private bool m_FullReleaseBuild = false;
	public bool m_FullDebugLogging = false;
	[SerializeField]
	private TitleScreen m_TitleScreen;
	public int m_CurrentFrameRate { get; private set; }
	private GameDataSaveable m_GameDataSaveable;
	[SerializeField]
	private float m_FrameRateBelowWhichSwitchToLowRes = 50f;
	[SerializeField]
	private int m_LowResModeScreenHeightToDownscaleTo = 1280;
	[HideInInspector]
	public Vector2 m_LastPlaceConnectedGrappleTo = new Vector2( 0f, 0f );


	//Awake is called right as the script instance is created - before start is called
	void Awake()
	{
		//Check if an instance of GameManager already exists
		if( _instance == null )
			//if not, set instance to this
			_instance = this;

		//If instance already exists and it's not this. Then destroy this object.
		//This enforces the singleton pattern, meaning there can only ever be one instance of GameManager at a time.
		else if( _instance != this )
		{ 
            Destroy(gameObject);
			// The copy goes at the end of the frame; it must not set the game's preferences up again.
			return;
		}

        //Prevent this object being destroyed on reloading a new level 
        DontDestroyOnLoad( gameObject );

		m_GameDataInitialised = false;
		Util.WarnIfObjectNull( () => m_TitleScreen );
		m_FreshStart = false;
		m_MainSaveDataFileName = Application.persistentDataPath + "/SaveData.dat";
		// This must run before InitialisePlayerPrefs. SetLowResolutionMode(false) restores the
		// resolution from this backup, and the backup would otherwise still be zero.
		m_OriginalScreenResBackup = Screen.currentResolution;
		// This is called in Awake, before Start loads save data. Resolution, frame rate and
		// language are then already set on the first frame.
		InitialisePlayerPrefs();
		m_LastPlaceConnectedGrappleTo = new Vector2( 0f, 0f );
		//make sure the debug console is active in non full release builds
		if( ! m_FullReleaseBuild )
		{
			// These are only switched on in non-release builds. In release builds they keep
			// whatever enabled state the scene gave them.
			Reporter reportingTool = GetComponent<Reporter>();
			if( reportingTool != null )
				reportingTool.enabled = true;
			ReporterMessageReceiver reportDataReceiver = GetComponent<ReporterMessageReceiver>();
			if( reportDataReceiver != null )
				reportDataReceiver.enabled = true;
		}
	}


	void Start()
	{
		m_RunningInEditorTestMode = false;
		LoadAllDataFromFile();
		CheckLoadedData();
		LevelManager.OnLevelLoaded += HandleEventLevelLoaded;
		EndLevelScreen.OnLevelExitFromCompletion += HandleEventLevelExitFromCompletion;
		PauseMenu.OnLevelExitFromPauseMenu += HandleEventLevelExitFromPauseMenu;
		FailMenu.OnLevelExitFromFailMenu += HandleEventLevelExitFromFailMenu;
		DebugMenu.OnReloadToMenu += HandleEventReloadMenuFromDebug;
		TitleScreen.OnTitleScreenExitedDirectlyFromFreshStart += HandleEventTitleScreenExitedDirectlyFromFreshStart;
		ResetPreviousMaxHeightClimbed();
		AnalyticsEvent_GameSessionStarted();
		// The coroutine is started by its name as a string. Renaming the method without changing
		// this string stops it from running, and no compile error warns of it.
		StartCoroutine( "CR_InformRestOfGameThatDataIsInitialised" );
	}


	/// <summary>
	/// Handlers are static events bound to this instance. A destroyed duplicate only removes its
	/// own delegates here, so the singleton's subscriptions survive.
	/// </summary>
	void OnDestroy()
	{
		LevelManager.OnLevelLoaded -= HandleEventLevelLoaded;
		EndLevelScreen.OnLevelExitFromCompletion -= HandleEventLevelExitFromCompletion;
		PauseMenu.OnLevelExitFromPauseMenu -= HandleEventLevelExitFromPauseMenu;
		FailMenu.OnLevelExitFromFailMenu -= HandleEventLevelExitFromFailMenu;
		DebugMenu.OnReloadToMenu -= HandleEventReloadMenuFromDebug;
		TitleScreen.OnTitleScreenExitedDirectlyFromFreshStart -= HandleEventTitleScreenExitedDirectlyFromFreshStart;
	}

    void HandleEventLevelLoaded()
    {
		if( m_FreshStart )
		{
			StartCoroutine( "CR_AssessPerformanceAndAdjustIfNeeded" );
		}
    }


	IEnumerator CR_AssessPerformanceAndAdjustIfNeeded()
	{
		bool decidedToUseLowLowResMode = false;
		if( LevelManager.instance == null )
		{
			Debug.LogError( "Level manager is null - should not be trying to assess performance if not in level" );
		}
		else
		{
			// The wait gives the level time to collect frame rate samples before the average is
			// judged.
			yield return new WaitForSeconds( 3f );

			//Get the devices high FPS.
			if( LevelManager.instance != null )
			{
				float averageFPS = LevelManager.instance.GetAverageFPS();
				float currentFPS = LevelManager.instance.GetCurrentFPS();

				Debug.Log( "Assessing performance since its a fresh start. Low res mode: " + m_LowResolutionMode + ", AverageFPS: " + averageFPS + ", currentFPS: " + currentFPS + ", m_FrameRateBelowWhichSwitchToLowRes: " + m_FrameRateBelowWhichSwitchToLowRes );
				if( averageFPS < m_FrameRateBelowWhichSwitchToLowRes )
				{
					// The downscale only runs on screens taller than the threshold (1400 by
					// default). Shorter screens keep their resolution even when the frame rate is
					// low.
					if( Screen.height > screenResHeightAboveWhichWeDownres )
					{
						Debug.Log( "Peformance a bit crap and Screen.height: " + Screen.height + " is higher than screenResHeightAboveWhichWeDownres: " + screenResHeightAboveWhichWeDownres + ", so turning low res mode to ON and saving settings" );
						SetLowResolutionMode( true );
						decidedToUseLowLowResMode = true;
					}
					else
					{
						Debug.Log( "Peformance a bit crap but Screen.height: " + Screen.height + " is lower than screenResHeightAboveWhichWeDownres: " + screenResHeightAboveWhichWeDownres + ", so no point switching to low res mode." );
					}
				}
				else
				{
					Debug.Log( "Performance surprisingly good, leaving low res mode as: " + m_LowResolutionMode );
				}
			}
		}
		// This call sits outside both branches and always runs. The event itself is only sent if a
		// level manager exists.
		AnalyticsEvent_PerformanceAnalysis( decidedToUseLowLowResMode );
	}


	public void SetLowResolutionMode( bool active )
	{
		Debug.Log( "Current resolution is width: " + Screen.width + ", height: " + Screen.height + ", refresh: " + Screen.currentResolution.refreshRate + " go to low res mode: " + active );
		m_LowResolutionMode = active;
		// The choice is written to PlayerPrefs, so InitialisePlayerPrefs applies it again on the
		// next launch.
		if( m_LowResolutionMode )
		{
			PlayerPrefs.SetInt( "LowResMode", 1 );
		}
		else
		{
			PlayerPrefs.SetInt( "LowResMode", 0 );
		}
		if( active )
		{
			//Calculated width to keep the aspect ratio at the lower height
			float aspect 	= (float)Screen.height / (float)m_LowResModeScreenHeightToDownscaleTo;
			int width 		= (int)Mathf.Floor( Screen.width / aspect );
			Screen.SetResolution( width, m_LowResModeScreenHeightToDownscaleTo, true );
		}
		else
		{
			// This restores the resolution captured in Awake.
			Screen.SetResolution( m_OriginalScreenResBackup.width, m_OriginalScreenResBackup.height, true );
		}
		Debug.Log( "Low res mode active: " + m_LowResolutionMode + ", new resolution is width: " + Screen.width + ", height: " + Screen.height + ", refresh: " + Screen.currentResolution.refreshRate );
	}


	//Coroutine needed as we have to wait for the end of the frame to inform other class instances
	//as apart of the OnEnable() methods (at least) normally run before game manager Awake is called so those instances never
	//pick up the events.
	private IEnumerator CR_InformRestOfGameThatDataIsInitialised()
	{
		yield return new WaitForEndOfFrame();
		SendEventGameDataInitialised();
		// The flag is set only after the event has gone out. A listener that reads
		// m_GameDataInitialised inside its handler still sees false.
		m_GameDataInitialised = true;
	}


	public bool IsFullReleaseBuild()
	{
		return m_FullReleaseBuild;
	}


	public float GetTimeScale()
	{
		if( LevelManager.instance != null )
			return LevelManager.instance.GetTimeScale();
		else
			return 1f;
	}


	public void ResetPreviousMaxHeightClimbed()
	{
		m_HeightClimbedInEndlessModeBeforeLastLevel = m_GameData.m_EndlessModeMaxHeightClimbed;
	}


	//Initialise player prefs
	private void InitialisePlayerPrefs()
	{
		// Any nonzero stored value means power saving is on.
		m_PowerSavingMode = Util.GetPrefOrCreateIfNotExist( "PowerSaving", 0 );
		if( m_PowerSavingMode == 0 )
		{
			SetPowerSavingMode( false );
		}
		else
		{
			SetPowerSavingMode( true );
		}
		bool hasLowResKey = PlayerPrefs.HasKey("LowResMode");
		if( hasLowResKey )
		{
			int lowResModeValue = PlayerPrefs.GetInt("LowResMode");
			bool active;
			if( lowResModeValue == 0 )
			{
				active = false;
			}
			else
			{
				active = true;
			}
			SetLowResolutionMode( active );
		}
		else
		{
			// A missing key is created by SetLowResolutionMode(false), which writes 0.
			Debug.LogWarning( "Trying to get key LowResMode from player prefs but doesn't exist. Creating new entry with val" );
			SetLowResolutionMode( false );
		}
		SetLanguage( Util.GetPrefOrCreateIfNotExist( "Language", "en-US" ) );
		Debug.Log( "Current language using for player prefs and game is: " + I2.Loc.LocalizationManager.CurrentLanguageCode );
        //Sound and fx volume - only set if not default as order can be off from game manager to sound manager
        m_VolumeSound = Util.GetPrefOrCreateIfNotExist( "SoundVolume", 1f );
        // The field keeps the stored value in both cases. Only the call to SoundManager is skipped
        // at the default of 1.
        if ( m_VolumeSound != 1f )
        {
            SetSoundVolume( m_VolumeSound );
        }
        m_VolumeMusic = Util.GetPrefOrCreateIfNotExist( "MusicVolume", 1f );
        if (m_VolumeMusic != 1f )
        {
            SetMusicVolume( m_VolumeMusic );
        }
	}


	/// <summary>
	/// Power saving selects the low frame rate, and turning it off selects the high one.
	/// </summary>
	public void SetPowerSavingMode( bool active )
	{
		if( active )
		{
			m_PowerSavingMode = 1;
			PlayerPrefs.SetInt( "PowerSaving", m_PowerSavingMode );
			SetHighFrameRateModeActive( false );
		}
		else
		{
			m_PowerSavingMode = 0;
			PlayerPrefs.SetInt( "PowerSaving", m_PowerSavingMode );
			SetHighFrameRateModeActive( true );
		}
	}


	public void SetLanguage( string languageCode )
	{
		// m_LanguageCode starts as null, so the first call from InitialisePlayerPrefs always gets
		// past this check.
		if( languageCode == m_LanguageCode )
		{
			return;
		}
		m_LanguageCode = languageCode;
		// The code is stored before it is checked against I2. An unknown code therefore stays in
		// PlayerPrefs and is tried again at every launch.
		PlayerPrefs.SetString( "Language", languageCode );

		//equivelants are Language[0] = en-US, Language[1] = fr-FR
		//Check if the language actually exists in the I2 database
		string language = I2.Loc.LocalizationManager.GetLanguageFromCode( languageCode, true );
		if( I2.Loc.LocalizationManager.HasLanguage( language, true, true, true ) )
		{
			Debug.Log( "Chaning language to: " + languageCode );
			I2.Loc.LocalizationManager.CurrentLanguageCode = languageCode;
		}
		else
		{
			Debug.LogError( "Trying to change language to: " + languageCode + " but it doesn't exist in localization manager" );
		}
	}



    //Function to change the audio fx volume
    public void SetSoundVolume(float volume)
    {
        PlayerPrefs.SetFloat( "SoundVolume", volume );
        // SoundManager.Instance must already exist when this is called.
        SoundManager.Instance.ChangeFXVolume( volume );
        m_VolumeSound = volume;
    }



    //Function to change the audio music volume
    public void SetMusicVolume(float volume)
    {
        PlayerPrefs.SetFloat( "MusicVolume", volume );
        SoundManager.Instance.ChangeMusicVolume( volume );
        m_VolumeMusic = volume;
    }


	//Checks whether we need to create a set of default game data as 
	//we are playing the game for the very first time, or someone made a change to the consts
	//or scene names.
	private void VerifyAndSetupGameData( bool createNewData )
	{
		// Each early return leaves m_GameData without level or zone setup. With fresh data, the
		// saveable is then never initialised either.
		if( MapZoneManager.instance == null )
		{
			Debug.LogError( "No MapZoneManager, cannot create game data" );
			return;
		}
		if( ReadSceneNames.instance.m_ScenesNormal == null )
		{
			Debug.LogError( "Scene name list is null in ReadSceneNames! Cannot create dictionary of levelData" );
			return;
		}
		if( MapZoneManager.instance.m_MapZones == null )
		{
			Debug.LogError( "MapZone array in main scene is null, can't create default game data" );
			return;
		}
		if( MapZoneManager.instance.m_MapZones.Length == 0 )
		{
			Debug.LogError( "Mountain array in main scene file is empty, cannot setup default game data" );
			return;
		}

		//Initialise GameData ones and for all
		int sceneIndex = 0;
		// sceneIndex runs across all zones, so scenes are handed to level markers in build order.
		// With zones of 3 and 2 markers and 5 scenes, zone 0 gets scenes 0 to 2 and zone 1 gets
		// scenes 3 and 4.
		int numScenes = ReadSceneNames.instance.m_ScenesNormal.Length;
		int numZones = MapZoneManager.instance.m_MapZones.Length;
		int numLevelsAssigned = 0;
		if( createNewData )
		{
			m_GameData.SetDefaults();
			m_GameData.m_LevelDataDict = new Dictionary<string, LevelData>();
			m_GameData.m_Zones = new ZoneData[numZones];
		}
		else if( m_GameData.m_Zones.Length < numZones )
		{
			Debug.LogWarning( "Num zones in DB (" + m_GameData.m_Zones.Length + ") is less than num zones in scene file (" + numZones + "). Expanding zone array in DB" );
			//Add new zone data to the zone array in DB
			//1: Create new array
			ZoneData[] newZoneArray = new ZoneData[numZones];
			//2: Fill it with the old zone
			for( int i = 0; i < numZones; i++ )
			{
				// Every slot starts from default save data, so indexes beyond the old array length
				// stay at defaults. Old zones that are null get their static data here, and again
				// in the loop below.
				newZoneArray[i] = new ZoneData();
				newZoneArray[i].SetDefaultSaveData();
				if( i < m_GameData.m_Zones.Length )
				{
					if( m_GameData.m_Zones[i] == null )
					{
						Debug.LogWarning( "m_GameData.m_Zones[i] is null, can't copy zone data. They will haved default values" );
						MapZone[] mapZonesArray = MapZoneManager.instance.m_MapZones[i].m_LinkedMapZones;
						int[] linkedZoneIndexes = new int[mapZonesArray.Length];
						for( int j = 0; j < linkedZoneIndexes.Length; j++ )
						{
							linkedZoneIndexes[j] = mapZonesArray[j].m_ZoneIndex;
						}
						newZoneArray[i].SetStaticData( MapZoneManager.instance.m_MapZones[i].m_ZoneName, linkedZoneIndexes, MapZoneManager.instance.m_MapZones[i].m_EnviroType );
					}
					else
					{
						m_GameData.m_Zones[i].CopyZoneData( out newZoneArray[i] );
						Debug.Log( "Copied zone " + m_GameData.m_Zones[i].m_ZoneName + " to expanded zone array" );
					}
				}
			}
			//3: Delete the old zone array by reassigning instance
			m_GameData.m_Zones = new ZoneData[numZones];
			//4: reassign the new data
			for( int i = 0; i < m_GameData.m_Zones.Length; i++ )
			{
				m_GameData.m_Zones[i] = new ZoneData();
				if( newZoneArray[i] == null )
				{
					Debug.LogWarning( "newZoneArray[i] is null, can't copy zone data. i: " + i );
				}
				else
				{
					newZoneArray[i].CopyZoneData( out m_GameData.m_Zones[i] );
				}
			}
		}
		else if( m_GameData.m_Zones.Length > numZones )
		{
			// Nothing is trimmed here. The loop below touches only the first numZones entries, so
			// the extra saved zones stay as they were.
			Debug.LogError( "Num zones in DB (" + m_GameData.m_Zones.Length + ") is GREATER than num zones in scene file (" + numZones + "). A zone was removed from the scene. This is bad, not fixing in code." );
		}

		//Assign data for each zone and loop each map zone
		for( int i = 0; i < numZones; i++ )
		{
			//Copy index values
			MapZone[] zones = MapZoneManager.instance.m_MapZones[i].m_LinkedMapZones;
			int[] linkedZoneIndexes = new int[zones.Length];
			for( int j = 0; j < linkedZoneIndexes.Length; j++ )
			{
				linkedZoneIndexes[j] = zones[j].m_ZoneIndex;
			}
			//Create new instance data in zone data
			if( createNewData )
			{
				m_GameData.m_Zones[i] = new ZoneData();
				m_GameData.m_Zones[i].SetDefaultSaveData();
			}
			// Static data is reapplied on every load, so zone names, links and environment types
			// from the scene reach existing saves.
			m_GameData.m_Zones[i].SetStaticData( MapZoneManager.instance.m_MapZones[i].m_ZoneName, linkedZoneIndexes, MapZoneManager.instance.m_MapZones[i].m_EnviroType );
			//Unlock first zone
			if( createNewData && i == 0 )
			{
				m_GameData.m_Zones[i].m_Status = ZoneStatus.Playable;
			}

			//Setup level data for each level within this zone
			int numLevelsToSetupInZone = MapZoneManager.instance.m_MapZones[i].m_LevelMarkers.Length;
			for( int j = 0; j < numLevelsToSetupInZone; j++ )
			{
				// This break only leaves the inner loop. Every later zone then breaks at once, so
				// their levels get no data.
				if( sceneIndex >= numScenes )
				{
					Debug.LogWarning( "There are more level markers in map than levels in build list. Ending assignement. Num levels assigned: " + numLevelsAssigned );
					break;
				}
				string sceneName = ReadSceneNames.instance.m_ScenesNormal[sceneIndex];
				LevelData newLevelData = null;
				bool isKeyInDB = false;
				//Get the level data and check if we've already added an entry for it (if not then create one)
				if( ! createNewData )
				{
					isKeyInDB = m_GameData.m_LevelDataDict.TryGetValue( sceneName, out newLevelData );
					if( ! isKeyInDB )
					{
						Debug.Log( "Trying to get data for level named " + sceneName + ". Level is in build list but not in save DB so creating new entry." );
					}
				}
				// With fresh data the dictionary is new, so every scene is added. A scene name
				// listed twice would make Dictionary.Add throw. On a loaded save, an existing key
				// is reused and never added again.
				if( isKeyInDB == false )
				{
					newLevelData = new LevelData();
					newLevelData.m_CurrentChallenge = new Challenge();
					newLevelData.SetDefaultSaveData();
					m_GameData.m_LevelDataDict.Add( sceneName, newLevelData );
				}
				string nextSceneName;
				// The last scene in the list is checked first, so it gets "finalLevel" even when
				// it is also the last marker of its zone. Other zone endings get
				// "lastLevelInZone".
				if( sceneIndex + 1 >= numScenes )
				{
					nextSceneName = "finalLevel";
					if( j < numLevelsToSetupInZone - 1 )
					{
						Debug.LogWarning( "Got to last scene in list but we're not on the last level marker in the map zone. Num levels assigned before this one: " + numLevelsAssigned );
					}
				}
				else if( j == numLevelsToSetupInZone - 1 )
				{
					nextSceneName = "lastLevelInZone";
				}
				else
				{
					nextSceneName = ReadSceneNames.instance.m_ScenesNormal[sceneIndex + 1];
				}
				newLevelData.SetStaticData( sceneName, nextSceneName, i );
				// Lock states are only set on fresh data, and only in zone 0. Its first scene
				// becomes playable and the rest are locked. Levels in later zones keep the status
				// from SetDefaultSaveData.
				if( createNewData && i == 0 )
				{
					if( sceneIndex == 0 )
					{
						newLevelData.m_Status = LevelStatus.Playable;
					}
					else
					{
						newLevelData.m_Status = LevelStatus.Locked;
					}
				}
				numLevelsAssigned++;
				sceneIndex++;
			}

		}

		if( sceneIndex != numScenes )
			Debug.LogWarning( "sceneIndex is: " + sceneIndex + " but total num scenes in build file is: " + numScenes + ". Num levels assigned: " + numLevelsAssigned );

		//Gamedata isn't saveable so need to convert to a saveable version before we do anything else
		if( createNewData )
		{
			// Only fresh data needs this. A loaded saveable already holds the file contents and is
			// refreshed in SaveAllDataToFile.
			m_GameDataSaveable.Initialise( m_GameData );
		}
	}


	//Check the loaded data
	private void CheckLoadedData()
	{
		if( m_GameData == null )
		{
			Debug.LogError( "No gamedata exists - probably we loaded the level directly in editor without any previous save data" );
		}
		else if( m_GameData.m_LevelDataDict == null )
		{
			Debug.LogError( "m_LevelDataDict is null - probably we loaded the level directly in editor without any previous save data" );
		}
		else
		{
			int numLevels = 0;
			foreach( KeyValuePair<string, LevelData> pair in m_GameData.m_LevelDataDict )
			{
				if( m_FullDebugLogging )
					Debug.Log( "Level: " + numLevels + " Name is: " + pair.Value.m_LevelName + " Completed status is: " + pair.Value.m_Status + ", star rating is: " + pair.Value.m_StarRating + ", pickups collected is: " + pair.Value.GetNumPickupsCollected() + ", num times completed: " + pair.Value.m_NumTimesCompletedLevel );
				numLevels++;
			}
			// The count mismatch is not reported when this is the first scene loaded.
			if( ReadSceneNames.instance.GetNumOfPlayableLevels() != numLevels && ! Util.IsThisTheFirstSceneWeLoaded() )
			{
				Debug.LogWarning( "The number of playable levels in the build is " + ReadSceneNames.instance.GetNumOfPlayableLevels() + " but the num of levels in the DB is " + numLevels );
			}
			// m_Zones is assumed to be non-null once the level dictionary exists.
			for( int i = 0; i < m_GameData.m_Zones.Length; i++ )
			{
				if( m_FullDebugLogging )
					Debug.Log( "Zone: " + m_GameData.m_Zones[i].m_ZoneName + " completed status is: " + m_GameData.m_Zones[i].m_Status );
			}
		}
	}


	private void LoadAllDataFromFile()
	{
		bool createNewData = false;
		if( File.Exists( m_MainSaveDataFileName ) )
		{
			Debug.Log( "Loading game data from: " + m_MainSaveDataFileName );
			//Open file
			BinaryFormatter bf = new BinaryFormatter();
			try
			{
				using( FileStream file = File.Open( m_MainSaveDataFileName, FileMode.Open ) )
				{
					m_GameDataSaveable = (GameDataSaveable)bf.Deserialize( file );
				}
			}
			catch( Exception e )
			{
				Debug.LogWarning( "Failed to read save file: " + e.Message );
				m_GameDataSaveable = null;
			}

			//Check if the file is corrupted
			if( m_GameDataSaveable == null )
			{
				Debug.Log( "File exists but unable to read it, create new GameData" );
				// An unreadable file is treated like a missing one. The game starts from fresh
				// data, and the file is replaced at the next save.
				createNewData = true;
			}
			else
			{
				//Copy data from saveable to runtime if the saveable is all ok
				m_GameData = new GameData();
				m_GameDataSaveable.PopulateGameDataFromSaveable( m_GameData );
			}
		}
		else
		{
			Debug.Log( "File: " + m_MainSaveDataFileName + " does not exist. Generating new game data from scratch." );
			createNewData = true;
		}
		if( createNewData )
		{
			// m_FreshStart stays true until SaveAllDataToFile clears it. Until then, every level
			// load reruns the performance assessment.
			m_FreshStart = true;
			m_GameData = new GameData();
			m_GameDataSaveable = new GameDataSaveable();
		}
		VerifyAndSetupGameData( createNewData );
	}


	public void SaveAllDataToFile()
	{
		if( m_RunningInEditorTestMode )
		{
			Debug.LogWarning( "Running a single game level directly in editor so not saving any values" );
			return;
		}
		Debug.Log( "Saving game data to: " + m_MainSaveDataFileName );
		//Store total playtime at the point of saving game
		m_GameData.m_TotalLifeTimePlayTimeLastSave = GetTotalLifeTimePlayTime();
		// This is unscaled real time, so lifetime playtime keeps counting while the game is
		// paused.
		m_TimeLastSavedGame = Time.realtimeSinceStartup;

		//Turn the runtime data into a saveable version
		m_GameDataSaveable.StoreGameDataToSaveable( m_GameData );
		m_FreshStart = false;
		//Save everything to file
	    BinaryFormatter bf = new BinaryFormatter();
	    FileStream file = File.Create( m_MainSaveDataFileName );
	    bf.Serialize( file, m_GameDataSaveable );
	    file.Close();
	}


	public float GetTimeElapsedSinceLastSave()
	{
		// The field starts at 0, so before the first save this is the time since startup.
		return Time.realtimeSinceStartup - m_TimeLastSavedGame;
	}


	public float GetTotalLifeTimePlayTime()
	{
		return m_GameData.m_TotalLifeTimePlayTimeLastSave + GetTimeElapsedSinceLastSave();
	}


	private void DeleteSaveFile()
	{
		string fileToDelete = m_MainSaveDataFileName;
		Debug.Log( "Deleting save file: " + fileToDelete );
		File.Delete( fileToDelete );
	}


	public void DebugClearAllLevelProgress()
	{
		//Reset game data to defaults
		m_GameData.SetDefaults();
		bool foundFirstLevel = false;
		foreach( KeyValuePair<string, LevelData> pair in m_GameData.m_LevelDataDict )
		{
			pair.Value.SetDefaultSaveData();
			//Set the first level found to playable, and lock other zone 1 levels.
			if( foundFirstLevel == false )
			{
				pair.Value.m_Status = LevelStatus.Playable;
				foundFirstLevel = true;
			}
			else if( pair.Value.m_ZoneIndex == 0 )
			{
				pair.Value.m_Status = LevelStatus.Locked;
			}
		}
		for( int i = 0; i < m_GameData.m_Zones.Length; i++ )
		{
			m_GameData.m_Zones[i].SetDefaultSaveData();
			if( i == 0 )
				m_GameData.m_Zones[i].m_Status = ZoneStatus.Playable;
		}

		//Delete the save file - otherwise will reload all the old gamedata which is a big problem.
		DeleteSaveFile();
	}


	public void DebugUnlockAllLevels()
	{
		Debug.Log( "Unlocking all levels and setting them to complete" );
		foreach( KeyValuePair<string, LevelData> pair in m_GameData.m_LevelDataDict )
		{
			pair.Value.m_Status = LevelStatus.Completed;
		}
		for( int i = 0; i < m_GameData.m_Zones.Length; i++ )
		{
			m_GameData.m_Zones[i].m_Status = ZoneStatus.Completed;
		}
	}


	public void SetHighFrameRateModeActive( bool active )
	{
		if( active )
		{
			Application.targetFrameRate = m_FrameRateHighMode;
			m_CurrentFrameRate = m_FrameRateHighMode;
			m_HighFrameRateMode = true;
			Debug.Log( "Frame rate set to 60" );
		}
		else
		{
			Application.targetFrameRate = m_FrameRateLowMode;
			m_CurrentFrameRate = m_FrameRateLowMode;
			m_HighFrameRateMode = false;
			Debug.Log( "Frame rate set to 30" );
		}
	}


	public void StartGameIntro()
	{
		string level = ReadSceneNames.instance.GetNameFirstPlayableLevel();
		Util.LoadNewScene( level );
	}


	private string GetMainMenuSceneName()
	{
		string sceneName;
		if( ReadSceneNames.instance == null )
		{
			Debug.Log( "ReadSceneNames doesn't exist, assuming that we're running the scene directly in editor and using hardcoded string for start scene" );
			sceneName = "StartScene";
		}
		else
		{
			sceneName = ReadSceneNames.instance.m_MainMenuSceneName;
		}
		return sceneName;
	}


	public void DebugLoadStartSceneNoFade()
	{
		string level = GetMainMenuSceneName();
		Util.LoadNewScene( level );
		//Coroutine needed in case debug menu is open, as we can't direclty call SendEventMainMenuEntered();
		//as the debug menu is listening to that event and will be destroyed before it reaches it if called directly.
		StartCoroutine( "CR_DelayBeforeSendingMainMenuEnteredEvent" );
	}


	private IEnumerator CR_DelayBeforeSendingMainMenuEnteredEvent()
	{
		yield return new WaitForSeconds(0.3f);
		Debug.Log( "SendEventMainMenuEntered" );
		SendEventMainMenuEntered();
	}


	private void LoadMainMenu()
	{
		SendEventAboutToReturnToMenu();
		string level = GetMainMenuSceneName();
		StartCoroutine( CR_LoadNewScene( level, true, false ) );
	}


	public void LoadNormalGameLevel( string levelName, bool fadeTitleScreen )
	{
		// Time.time is scaled game time, so time spent paused does not count toward the time since
		// the level loaded.
		m_TimeLastLevelLoaded = Time.time;
		LoadNewScene( levelName, fadeTitleScreen );
	}


	public void LoadNewScene( string levelName, bool fadeTitleScreen )
	{
		StartCoroutine( CR_LoadNewScene( levelName, fadeTitleScreen, true ) );
	}


	//Loads a scene, optionally fading the loading screen in and out around it.
	//loadingGameLevel is effectively a bool for whether we're going to a game relates level or the main menu
	//so we can have different transitions.
	private IEnumerator CR_LoadNewScene( string levelName, bool fadeTitleScreen, bool loadingGameLevel )
	{
		// Leaving the main menu is announced before the fade starts.
		if( Util.GetCurrentSceneNameKey() == ReadSceneNames.instance.m_MainMenuSceneName )
			SendEventLeavingMainMenu();
		float fadeDuration = 0f;
		if( fadeTitleScreen )
		{
			fadeDuration = m_TitleScreen.LoadingScreenFadeIn( loadingGameLevel );
		}
		// Real-time waits let the fades run even when a pause has set Time.timeScale to 0.
		yield return new WaitForSecondsRealtime( fadeDuration );
		Util.LoadNewScene( levelName );
		// The time scale is reset after the load, so a level left from a paused state does not
		// open frozen.
		Time.timeScale = 1;
		if( fadeTitleScreen )
		{
			fadeDuration = m_TitleScreen.LoadingScreenFadeOut( loadingGameLevel );
		}
		yield return new WaitForSecondsRealtime( fadeDuration );
		// The main-menu event is only sent for menu loads, and only after the fade-out has
		// finished.
		if( ! loadingGameLevel )
			SendEventMainMenuEntered();
	}


	public bool AreWeInTheMainMenu()
	{
		// This compares against "StartScene" when ReadSceneNames is missing.
		if( Util.GetCurrentSceneNameKey() == GetMainMenuSceneName() )
			return true;
		return false;
	}


	public float GetTimeSinceLoadedLastGameLevel()
	{
		return Time.time - m_TimeLastLevelLoaded;
	}


	//Events
	///////////////

	public delegate void GameManagerAction();
	/// <summary>
	/// An event with no subscribers is null, so each sender checks for null before invoking.
	/// </summary>
	public static event GameManagerAction OnAboutToReturnToMenu;
	public void SendEventAboutToReturnToMenu()
	{
		if( OnAboutToReturnToMenu != null )
			OnAboutToReturnToMenu();
	}

	public static event GameManagerAction OnGameDataInitialised;
	public void SendEventGameDataInitialised()
	{
		if( OnGameDataInitialised != null )
			OnGameDataInitialised();
	}

	public static event GameManagerAction OnEnteringMainMenu;
	public void SendEventMainMenuEntered()
	{
		if( OnEnteringMainMenu != null )
			OnEnteringMainMenu();
	}

	public static event GameManagerAction OnLeavingMainMenu;
	public void SendEventLeavingMainMenu()
	{
		if( OnLeavingMainMenu != null )
			OnLeavingMainMenu();
	}


	//Analytics
	///////////////////


	//Game session
	private void AnalyticsEvent_GameSessionStarted()
	{
		P_AnalyticsManager.instance.MiscEvent( "GameSessionStarted", new Dictionary<string, object>
		{
			{ "NumCredits", m_GameData.m_NumCredits },  
			{ "NumTimesAttemptedEndlessMountain", m_GameData.m_NumTimesAttemptedEndlessMountain },  
			{ "NumPermanentStarsCollected", m_GameData.m_NumPermanentPickupsCollected },
			{ "NumCoinEarningAdsWatched", m_GameData.m_NumCoinEarningAdsWatched },
			{ "NumTimesLoadedChallengeLevel", m_GameData.m_NumTimesLoadedAnyChallengeLevel },
			{ "NumRecoveriesOfferedEver", m_GameData.m_NumRecoveriesOfferedEver },
			{ "NumRecoveriesTakenEver", m_GameData.m_NumRecoveriesTakenEver },
			{ "NumTimesOpenedShopScreen", m_GameData.m_NumTimesOpenedShopScreen }
		});
	}


	//Endless mode info
	private void AnalyticsEvent_ExitEndlessMode()
	{
		P_AnalyticsManager.instance.LevelEventEndless( "ExitEndlessLevelMode", new Dictionary<string, object>
		{
			{ "NumPermanentStarsCollected", m_GameData.m_NumPermanentPickupsCollected },
			{ "NumTimesAttemptedEndlessMountain", m_GameData.m_NumTimesAttemptedEndlessMountain },
			{ "NumTimesLoadedChallengeLevel", m_GameData.m_NumTimesLoadedAnyChallengeLevel },
			{ "NumCoinEarningAdsWatched", m_GameData.m_NumCoinEarningAdsWatched },
			{ "NumRecoveriesOffered", LevelManager.instance.m_NumRecoveriesOfferedThisLevel },
			{ "NumRecoveriesTaken", LevelManager.instance.m_NumRecoveriesTakenThisLevel },
			{ "AverageFPS", LevelManager.instance.GetAverageFPS() },
			{ "TimeSinceLoadedEndlessMode", GetTimeSinceLoadedLastGameLevel() }
		});
	}


	//Performance analysis
	private void AnalyticsEvent_PerformanceAnalysis( bool decidedToUseLowLowResMode )
	{
		//So we can check whether a level manager instance exists
		if( LevelManager.instance != null )
		{
			string extraInfo = "OS: " + SystemInfo.operatingSystem + ", OS family: " + SystemInfo.operatingSystemFamily + ", battery lvl: " + SystemInfo.batteryLevel + ", pro type: " + SystemInfo.processorType + ", pro count: " + SystemInfo.processorCount + ", default screen res: " + m_OriginalScreenResBackup.width + "x" + m_OriginalScreenResBackup.height;
			string perfInfo = "Device name: " + SystemInfo.deviceName + ", refresh rate: " + Screen.currentResolution.refreshRate + ", graphics name: " + SystemInfo.graphicsDeviceName + ", graphics ver: " + SystemInfo.graphicsDeviceVersion + ", graphics mem: " + SystemInfo.graphicsMemorySize + ", system mem: " + SystemInfo.systemMemorySize;
			P_AnalyticsManager.instance.MiscEvent( "PerformanceAnalysis", new Dictionary<string, object>
			{ 
				{ "AutoSwitchedToLowResMode", decidedToUseLowLowResMode },
				{ "AverageFPS", LevelManager.instance.GetAverageFPS() },
				{ "ScreenHeight", Screen.height },
				{ "ScreenWidth", Screen.width },
				{ "DeviceModel", SystemInfo.deviceModel },
				{ "DeviceType", SystemInfo.deviceType },
				{ "DeviceExtraInfo", extraInfo },
				{ "DevicePerformanceInfo", perfInfo }
			});
		}
	}


	//Quit level without finishing - we need this because personal bests aren't saved on level quit
	private void AnalyticsEvent_QuitLevelWithoutFinishing( bool fromPauseMenu )
	{
		// Both counts stay at -1 when there is no level manager.
		int numDeaths = -1;
		int numRecoveries = -1;
		bool endlessModeWeWereIn = false;
		if( LevelManager.instance != null )
		{		
			numDeaths = LevelManager.instance.m_NumDeathsThisLevel;
			numRecoveries = LevelManager.instance.m_NumRecoveriesTakenThisLevel;
			if( LevelManager.instance.m_GameMode == GameMode.Endless )
			{
				endlessModeWeWereIn = true;
			}
		}
		else
		{
			Debug.LogError( "Running quit level analytic event yet there is no level manager!" );
		}
		if( endlessModeWeWereIn )
		{
			//Skip this section, we don't care about quit level data in last mode
		}
		else
		{
			LevelData levelData = null;
			string levelNameKey = Util.GetCurrentSceneNameKey();
			bool hasKey = instance.m_GameData.m_LevelDataDict.TryGetValue( levelNameKey, out levelData );
			if( hasKey )
			{
				// Only None, Timed and Injury challenges send an event. Any other challenge type
				// sends nothing.
				switch( levelData.m_CurrentChallenge.m_ChallengeType )
				{
					case ChallengeType.None:
						P_AnalyticsManager.instance.LevelEvent( "QuitLevelWithoutFinishingNormal", new Dictionary<string, object>{
							{ "FromPauseMenu", fromPauseMenu },
							{ "LastPointGrappleConnected", m_LastPlaceConnectedGrappleTo }, 
							{ "NumDeaths", numDeaths },
							{ "NumRecoveries", numRecoveries },
							{ "TimeSinceLoadedLevel", GetTimeSinceLoadedLastGameLevel() }
						}, levelData );
						break;
					case ChallengeType.Timed:
					case ChallengeType.Injury:
						P_AnalyticsManager.instance.LevelEvent( "QuitLevelWithoutFinishingChallenge", new Dictionary<string, object>{
							{ "FromPauseMenu", fromPauseMenu },
							{ "LastPointGrappleConnected", m_LastPlaceConnectedGrappleTo }, 
							{ "NumDeaths", numDeaths },
							{ "NumRecoveries", numRecoveries },
							{ "TimeSinceLoadedLevel", GetTimeSinceLoadedLastGameLevel() },
							{ "ChallengeType", levelData.m_CurrentChallenge.m_ChallengeType },
							{ "ChallengeDifficulty", levelData.m_CurrentChallenge.m_Difficulty }
						}, levelData );
						break;
				}
			}
			else
			{
				Debug.LogError( "Analytics could not find level name key in DB. Name: " + levelNameKey );
			}
		}
	}


	public string GetPeakNameOfLastLevelUnlocked()
	{
		string levelName = m_GameData.m_LastUnlockedLevelName;
		string mountainName = "NoPeak";
		LevelData lastCompletedLevelData = null;
		bool hasKey = m_GameData.m_LevelDataDict.TryGetValue( levelName, out lastCompletedLevelData );
		if( hasKey )
		{
			// This assumes the level's zone index is within m_Zones.
			mountainName = m_GameData.m_Zones[lastCompletedLevelData.m_ZoneIndex].m_ZoneName;
		}
		else if( m_GameData.m_Zones != null && m_GameData.m_Zones.Length > 0 )
		{
			Debug.Log( "Cannot get last unlocked level data from last unlocked level: " + levelName + ", assuming we are on the first peak named: " + m_GameData.m_Zones[0].m_ZoneName );
			mountainName = m_GameData.m_Zones[0].m_ZoneName;
		}
		else
		{
			Debug.LogError( "Zone data is null, can't get name of first zone" );
		}
		// The zone name is used as the localisation term, so its translation is returned.
		return I2.Loc.ScriptLocalization.Get( mountainName );
	}



	//Event listening
	////////////////////

	private void HandleEventLevelExitFromCompletion()
	{
		if( LevelManager.instance != null )
		{	
			if( LevelManager.instance.m_GameMode == GameMode.Endless )
			{
				AnalyticsEvent_ExitEndlessMode();
			}
		}
		else
		{
			Debug.LogError( "Trying to do an analytics event from exiting the level yet there is no level manager existing" );
		}
		// The return to the menu happens even when the analytics step had no level manager.
		LoadMainMenu();
	}

	private void HandleEventLevelExitFromPauseMenu()
	{
		QuitLevelWithoutFinishing( true );
	}

	private void HandleEventLevelExitFromFailMenu()
	{
		QuitLevelWithoutFinishing( false );
	}

	private void QuitLevelWithoutFinishing( bool fromPauseMenu )
	{
		AnalyticsEvent_QuitLevelWithoutFinishing( fromPauseMenu );
		LoadMainMenu();
	}

	private void HandleEventReloadMenuFromDebug()
	{
		// This works like LoadMainMenu but without the loading-screen fade.
		SendEventAboutToReturnToMenu();
		string level = GetMainMenuSceneName();
		StartCoroutine( CR_LoadNewScene( level, false, false ) );
	}

	private void HandleEventTitleScreenExitedDirectlyFromFreshStart()
	{
		SendEventMainMenuEntered();
	}
}
