using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;

/// <summary>
/// Singleton that survives scene loads and drives music and ambience purely from static game
/// events. Handlers are attached in Start and detached in OnDestroy.
/// </summary>
public class P_AmbienceManager : MonoBehaviour
{
	private static P_AmbienceManager _instance = null;

	private EventInstance m_SoundEventMenuAmbience;
	private EventInstance m_SoundEventMusic;
	private EventInstance m_SoundEventTitleScreenStinger;

// music names -----------------------

	// some of these have 'info V4' which is 'oldschoool piano'

	private static string[] m_MusicNamesEnviro0 = 
	{ 
		"event:/Music/LevelIntroT0_01",		// 	night, chopping wood, night, wind, dripping
		"event:/Music/LevelIntroT0_02",		// 	night, chopping wood, night, wind, dripping
		"event:/Music/LevelIntroT0_03",		// 	day, chopping wood, day, wind, water take
		"event:/Music/LevelIntroT0_04",		// 	day, chopping wood, day, wind, water take
		"event:/Music/LevelIntroT0_05",		// 	day, chopping wood, day, wind, water take
	};

	private static string[] m_MusicNamesEnviro1 = 
	{ 
		"event:/Music/LevelIntroT1_01",		// 	day, spring, day, snow wind, glass dropping
		"event:/Music/LevelIntroT1_02",		// 	day, spring, day wind snow, glass dropping
		"event:/Music/LevelIntroT1_03",		// 	night, mallet, night, call, chain pull
		"event:/Music/LevelIntroT1_04",		// 	night, mallet, night, call, chain pull
		"event:/Music/LevelIntroT1_05",		// 	night, mallet, night, 
	};

	private static string[] m_MusicNamesEnviro2 = 
	{ 
		"event:/Music/LevelIntroT2_01",		// 	day, shard, day wind, water take, splash lake, knife runners
		"event:/Music/LevelIntroT2_02",		// 	day, shard, day wind, splash lake, water take, knife runners
		"event:/Music/LevelIntroT2_03",		// 	day, spring, day, lake birds, knife rubbing
		"event:/Music/LevelIntroT2_04",		// 	day, spring, day, lake birds, knife rubbing
		"event:/Music/LevelIntroT2_05",		// 	day, spring, day, 
	};

	private static string[] m_MusicNamesEnviro4 = 
	{ 
		"event:/Music/LevelIntroT4_01",		// 	day with midi guitar
		"event:/Music/LevelIntroT4_02",		// 	day, hit, lekpa, midi guitar
		"event:/Music/LevelIntroT4_03",		// 	day, hit, lekpa, midi guitar
		"event:/Music/LevelIntroT4_04",		// 	day, hit knife, magic orchestra, slow
		"event:/Music/LevelIntroT3_01",		// 	day, bell chains, sign, chimes instead of ice
	};

	private static string[] m_MusicNamesEnviro5 = 
	{ 
		// 	day, east 1  (with dery shawm)
		"event:/Music/LevelIntroT5_01",

		// 	day, east 2 (first part like the easy level)
		"event:/Music/LevelIntroT5_02",

		// 	night, east 3 (charm) <- bit too quiet
		"event:/Music/LevelIntroT5_03",

		// 	day, east 4 (similar style to metal mountain - drumset hits)
		"event:/Music/LevelIntroT5_04",
	};

	/// <summary>
	/// Order matches challenge difficulty: difficulty 0 plays TimeLimit40, 1 plays TimeLimit30 and
	/// 2 plays TimeLimit20.
	/// </summary>
	private static string[] m_MusicNamesTimeLimit =
	{
		"event:/Music/TimeLimit40",
		"event:/Music/TimeLimit30",
		"event:/Music/TimeLimit20",
	};


	private static string[] m_MusicNamesEndless =
	{
		"event:/Music/LevelEndless1",					// intense orchestra
		"event:/Music/LevelEndless2",					// orchestra, electric bass
		"event:/Music/LevelEndless3",
		"event:/Music/LevelEndless4"
	};


	/// <summary>
	/// Index 1 is the default. Indexes 0, 2 and 3 are picked from level progress in
	/// CR_PlayMainMenuMusicAfterDelay.
	/// </summary>
	private static string[] m_MusicNamesMenuVariants =
	{
		"event:/Music/MainMenu",
		"event:/Music/MenuMusicSoftVariant1",
		"event:/Music/MenuMusicSoftVariant2",
		"event:/Music/MenuMusicSoftVariant3",
	};


	/// <summary>
	/// Cleared on every level load, so the first climb after a load always picks a track.
	/// </summary>
	private bool m_PlayedMusicForThisLevel = false;
	private int m_CurrentZoneIndex = 0;
	/// <summary>
	/// One cursor is shared by every mountain list, so moving between lists of different lengths
	/// carries on from wherever it stopped and wraps to 0 at the end.
	/// </summary>
	private int m_IndexNextTrackToPlay = 0;
	private string m_MountainAmbienceSoundName;

	public static P_AmbienceManager instance
	{
		get
		{
			return _instance;
		}
	}


	void Awake()
	{
		// The first instance is kept; any later copy destroys its own GameObject.
		if(_instance == null)
		{
			_instance = this;
		}
		else if(_instance != this)
		{
			Destroy(gameObject);
		}

		DontDestroyOnLoad(gameObject);         
	}

	// Much of this script is just randomly choosing music tracks and ambience sounds to play.
	void Start()
	{
		TitleScreen.OnInitialTitleScreenShown += HandleEventInititalTitleScreenShown;
		P_GameManager.OnEnteringMainMenu += HandleEventEnteringMainMenu;
		P_GameManager.OnGameDataInitialised += HandleEventGameDataInitialised;

		// called if press escape
		P_GameManager.OnAboutToReturnToMenu += HandleEventAboutToReturnToMenu;
		P_GameManager.OnLeavingMainMenu += HandleEventLeavingMainMenu;

		LevelManager.OnLevelLoaded += HandleEventGameLevelLoaded;
		LevelManager.OnStartedClimbingMountain += HandleEventStartedClimbingMountain;
		LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
		LevelManager.OnPlayerKilled += HandleEventPlayerKilled;

		LevelEnd.OnReachingEndMarker += HandleEventReachedLevelEndMarker;			// level complete
	}


 
	/// <summary>
	/// The events are static, so these handlers must be removed here or they would keep firing into
	/// a destroyed component.
	/// </summary>
	void OnDestroy()
	{
		TitleScreen.OnInitialTitleScreenShown -= HandleEventInititalTitleScreenShown;
		P_GameManager.OnEnteringMainMenu -= HandleEventEnteringMainMenu;
		P_GameManager.OnGameDataInitialised -= HandleEventGameDataInitialised;
		P_GameManager.OnAboutToReturnToMenu -= HandleEventAboutToReturnToMenu;
		P_GameManager.OnLeavingMainMenu -= HandleEventLeavingMainMenu;

		LevelManager.OnLevelLoaded -= HandleEventGameLevelLoaded;
		LevelManager.OnStartedClimbingMountain -= HandleEventStartedClimbingMountain;
		LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
		LevelManager.OnPlayerKilled -= HandleEventPlayerKilled;

		LevelEnd.OnReachingEndMarker -= HandleEventReachedLevelEndMarker;
	}



// public  -------------------	
	public bool  IsMusicPlaying()
	{
		return SoundManager.Instance.IsPlaying(m_SoundEventMusic);
	}

	// private ---------------------

	private void HandleEventEnteringMainMenu()
	{
		StartCoroutine("CR_PlayMainMenuMusicAfterDelay");
	}


	IEnumerator CR_PlayMainMenuMusicAfterDelay() 
    {
    	// The scene check after the wait means that if the menu is left within 0.3 seconds, no
    	// menu music or ambience starts.
    	yield return new WaitForSeconds(0.3f);
    	if(Util.GetCurrentSceneNameKey() == ReadSceneNames.instance.m_MainMenuSceneName)
    	{
    		// these are variants of the main menu background music piece
    		// some are a bit different, some shake the same 3 sections in a different orders
    		int menuMusicIndex = 1;

			string currentLevelName = P_GameManager.instance.m_GameData.m_LastCompletedLevelName;
			LevelData currentLevelData;
			bool foundLevelData = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(currentLevelName, out currentLevelData);

	        if (!foundLevelData)
	        {
	        	// the game just loaded probably and never completed a level
				Debug.Log("Previously completed level: " + currentLevelName + " choosing default menu music");
	        }
	        else
	        {
	    		// Only a first completion of the last completed level changes the track. Any other
	    		// count keeps variant 1.
	    		if(currentLevelData.m_NumTimesCompletedLevel == 1)
	    		{
	    			if(P_GameManager.instance.m_GameData.m_LastUnlockedLevelName == "NoUnlockedLevel")
	    			{
	    				menuMusicIndex = 0;
	    			}
	    			else if(currentLevelData.m_NextLevelName ==	"lastLevelInZone")
	    			{
	    				menuMusicIndex = 2;
	    			}
	    			else
	    			{
	    				menuMusicIndex = 3;
		    		}		
	    		}
	    	}


    		// With four variants, 0 to 3 are all valid, so these fallbacks to 1 only fire if the
    		// list is shortened.
    		if(menuMusicIndex >= m_MusicNamesMenuVariants.Length)
    		{
    			Debug.LogWarning("Menu music index is: " + menuMusicIndex + " which is >= than the number of tracks in the menu music list: " + m_MusicNamesMenuVariants.Length);
    			menuMusicIndex = 1;
    		}

    		if(menuMusicIndex < 0)
    		{
    			Debug.LogWarning("menuMusicIndex is: " + menuMusicIndex + " which is less than zero, something weird going on.");
    			menuMusicIndex = 1;
    		}

            // stop the midi ascent music
            SoundManager.Instance.StopEvent(m_SoundEventTitleScreenStinger, true);

    		m_SoundEventMusic = SoundManager.Instance.PlayEvent(m_MusicNamesMenuVariants[menuMusicIndex], transform);
    		// Menu ambience keeps running across menu returns. Starting it only when silent avoids
    		// layering a second loop.
    		if(!SoundManager.Instance.IsPlaying(m_SoundEventMenuAmbience))
    		{
    			m_SoundEventMenuAmbience = SoundManager.Instance.PlayEvent("event:/FX/UI/BackgroundAmbienceMenu", transform);
    		}
    	}
	}


	private void HandleEventInititalTitleScreenShown()
	{
        m_SoundEventTitleScreenStinger = SoundManager.Instance.PlayEvent("event:/Music/EffectLowMystery", transform);
	}
	

	/// <summary>
	/// Caches the zone index and ambience event name for the later climb, start and end callbacks.
	/// Without level data the zone index keeps its previous value, while the ambience falls back to
	/// Warm.
	/// </summary>
	private void HandleEventGameLevelLoaded()
	{
		m_PlayedMusicForThisLevel = false;

		// store the current zone index to avoid having to get level data in later callbacks.
		string levelNameKey = Util.GetCurrentSceneNameKey();		
		LevelData currentLevelData;

		bool foundLevelData = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(levelNameKey, out currentLevelData);
   		string ambienceEventName;
   		EnviroType enviroType;

        if (foundLevelData)
        {
        	m_CurrentZoneIndex = currentLevelData.m_ZoneIndex;
        	enviroType = P_GameManager.instance.m_GameData.m_Zones[m_CurrentZoneIndex].m_EnviroType;
        }
        else
        {
			Debug.Log("Could not get level data for level " + levelNameKey + " so just using a zone index of 0");
        	enviroType = EnviroType.Warm;
        }

		switch(enviroType)
		{
			case EnviroType.Warm:
			{
				ambienceEventName = "event:/FX/Enviro/MountainAmbienceWarm";
				break;
			}
			case EnviroType.Cool:
			{
				ambienceEventName = "event:/FX/Enviro/MountainAmbienceCool";
				break;
			}
			case EnviroType.Sand:
			{
				ambienceEventName = "event:/FX/Enviro/MountainAmbienceSand";
				break;
			}
			case EnviroType.Lava:
			{
				ambienceEventName = "event:/FX/Enviro/MountainAmbienceVolcano";
				break;
			}
			default:
			{
				ambienceEventName = "event:/FX/Enviro/MountainAmbienceWarm";
				Debug.LogWarning("Invalid environment type: " + enviroType);
				break;
			}
		}

		Debug.Log("Current enviro type: " + enviroType + ", using ambience sound event: " + ambienceEventName);

		m_MountainAmbienceSoundName = ambienceEventName;
	}


	/// <summary>
	/// Stopping everything has to come before playing, or the new ambience would be faded out with
	/// the rest.
	/// </summary>
	private void HandleEventPlayerStartingLevel()
	{
		// cross-fade from gentle wind to the one with more ambience like birds etc
		SoundManager.Instance.StopAllEvents(true);
		SoundManager.Instance.PlayEvent(m_MountainAmbienceSoundName, transform);
	}


	/// <summary>
	/// Timed challenges outside endless mode pick music on every climb. All other modes pick once
	/// per level load.
	/// </summary>
	private void HandleEventStartedClimbingMountain()
	{
		bool  restartMusic = false;

		if(	LevelManager.instance.m_GameMode != GameMode.Endless
			&& ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType == ChallengeType.Timed)
		{
			restartMusic = true;
		}		
		
		if(m_PlayedMusicForThisLevel && !restartMusic)
		{
			return;	
		}
		m_PlayedMusicForThisLevel = true;


		string musicSoundEventName = null;
		string[] mountainMusicNames = null;
		bool  isTimeLimitEvent = false;

   		EnviroType enviroType = EnviroType.Warm;

		// Only a null zone entry is handled; the index itself is taken as in range.
		if(P_GameManager.instance.m_GameData.m_Zones[m_CurrentZoneIndex] == null)
		{
			Debug.LogWarning("m_Zones is null in game data for index: " + m_CurrentZoneIndex + ", so can't get enviro type");
		}
		else
		{
			enviroType = P_GameManager.instance.m_GameData.m_Zones[m_CurrentZoneIndex].m_EnviroType;
		}

		// first get a list of possible music tracks to play based on the conditions:
		// endless mode, timed mode, normal, injury used
		if(LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			mountainMusicNames = m_MusicNamesEndless;
		}
		else
		{
			// Only None, Injury and Timed set a track list or name, and the code after this switch
			// relies on one of them being set.
			switch(ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType)
			{
				case ChallengeType.None:
				{
					// Warm uses Enviro2, Cool uses Enviro1, Lava uses Enviro4, and Sand or any
					// unknown type uses Enviro0.
					switch(enviroType)
					{
						case EnviroType.Warm:
						{
							mountainMusicNames = m_MusicNamesEnviro2;
							break;
						}
						case EnviroType.Cool:
						{
							mountainMusicNames = m_MusicNamesEnviro1;
							break;
						}
						case EnviroType.Sand:
						{
							mountainMusicNames = m_MusicNamesEnviro0;
							break;
						}
						case EnviroType.Lava:
						{
							mountainMusicNames = m_MusicNamesEnviro4;
							break;
						}
						default:
						{
							mountainMusicNames = m_MusicNamesEnviro0;
							Debug.LogWarning("Invalid environment type: " + enviroType);
							break;
						}
					}
					break;
				}
				case ChallengeType.Injury:
				{
					mountainMusicNames = m_MusicNamesEnviro5;
					break;
				}
				case ChallengeType.Timed:
				{
					// Difficulty indexes m_MusicNamesTimeLimit directly. Anything outside 0 to 2
					// falls back to 0 (TimeLimit40).
					int timeLimitIndex = ChallengeManager.instance.m_CurrentChallenge.m_Difficulty;
					Debug.Log("ChallengeManager.instance.m_CurrentChallenge.m_Difficulty is: " + ChallengeManager.instance.m_CurrentChallenge.m_Difficulty);

					if(timeLimitIndex >= m_MusicNamesTimeLimit.Length)
					{
						Debug.LogWarning("Difficulty is: " + timeLimitIndex + " which is greater than the number of time limit tracks in list");
						timeLimitIndex = 0;
					}

					if(timeLimitIndex < 0)
					{
						Debug.LogWarning("Difficulty is: " + timeLimitIndex + " which is less than zero, something weird going on.");
						timeLimitIndex = 0;
					}

					musicSoundEventName = m_MusicNamesTimeLimit[timeLimitIndex];
					isTimeLimitEvent = true;

					Debug.Log("Difficulty is: " + timeLimitIndex + ", using music track: " + musicSoundEventName);
					break;
				}
			}
		}

		// Example: with a 5-track list, after index 4 plays the cursor becomes 5, and the next
		// climb wraps it to 0. The shuffled order stays fixed until game data is initialised
		// again, so tracks rotate rather than repeat at random.
		if(!isTimeLimitEvent)
		{
			if(m_IndexNextTrackToPlay >= mountainMusicNames.Length)
			{
				m_IndexNextTrackToPlay = 0;
			}

			// grab the track at the current randomly shuffled index
			musicSoundEventName = mountainMusicNames[m_IndexNextTrackToPlay];
			m_IndexNextTrackToPlay ++;
		}


		// The logged index is already advanced, one past the track now playing.
		Debug.Log("Current enviro type: " + enviroType + ", playing music event name: " + musicSoundEventName + ", track index is " + m_IndexNextTrackToPlay);

		// replace the intro music
		m_SoundEventMusic = SoundManager.Instance.PlayEvent(musicSoundEventName, transform);
	}

	private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath)
	{
		 // Only music stops on death; the mountain ambience keeps playing.
		 SoundManager.Instance.StopEvent(m_SoundEventMusic, true);
	}



	/// <summary>
	/// Same order as HandleEventPlayerStartingLevel: stop everything first, then restart the zone
	/// ambience.
	/// </summary>
	private void HandleEventReachedLevelEndMarker()
	{
		// cross-fade from gentle wind to the one with more ambience like birds etc
		SoundManager.Instance.StopAllEvents(true);
		SoundManager.Instance.PlayEvent(m_MountainAmbienceSoundName, transform);
	}



// escaping via in game pause to main menu
	private void HandleEventAboutToReturnToMenu()
	{
		// The stinger starts after StopAllEvents so the fade-out does not catch it.
		SoundManager.Instance.StopAllEvents(true);
		SoundManager.Instance.PlayOneShotSound("event:/Music/StingerEnd1", transform);
	}

	private void HandleEventLeavingMainMenu()
	{
	     // Only the menu ambience is stopped here; menu music is not touched.
	     SoundManager.Instance.StopEvent(m_SoundEventMenuAmbience, true);
	}

	// ------ shuffled music names ----------- this randomly reorders the music tracks
	private void HandleEventGameDataInitialised()
	{
		if(!P_GameManager.instance.m_FreshStart)
		{
			// only randomise the order of the first zone  if just resumed previous game
			Util.Shuffle(m_MusicNamesEnviro0);		
		}

		Util.Shuffle(m_MusicNamesEnviro1);
		Util.Shuffle(m_MusicNamesEnviro2);
		Util.Shuffle(m_MusicNamesEnviro4);
		Util.Shuffle(m_MusicNamesEnviro5);
	}
}
