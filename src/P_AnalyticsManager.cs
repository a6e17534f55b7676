/*
 * Sends custom analytics events through Unity Analytics, first adding context about where the
 * player is to the caller's parameter dictionary. There are three entry points: level events use
 * the current scene's level data, endless events use the endless sub-scene reached, and misc
 * events use overall progress from the game data. All three add their extra keys with Add and then
 * hand off to ModifiedCustomEvent, which logs every parameter, sends the event and logs the result
 * code. One instance is kept across scene loads through the static accessor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class P_AnalyticsManager : MonoBehaviour
{
    // reference to singleton object
    private static P_AnalyticsManager _instance = null;

    public static P_AnalyticsManager instance
    {
        get
        {
            return _instance;
        }
    }


    void Awake()
    {
        // The first copy to wake takes the static slot; any later copy destroys its own game
        // object, so the accessor always points at the first one.
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    // to record the progress of how long have been playing 
    public void LevelEvent(string eventName, IDictionary<string, object> eventData)
    {
        // The level is looked up by the current scene's name key, so the lookup fails for scenes
        // that have no entry in the level data dictionary.
        string levelKey = Util.GetCurrentSceneNameKey();

        LevelData currentLevelData = null;
        bool foundLevelData = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(levelKey, out currentLevelData);
        if(!foundLevelData)
        {
            currentLevelData = null;
        }

        // A failed lookup passes null on, and the overload below then picks between its endless
        // branch and its error branch.
        LevelEvent(eventName, eventData, currentLevelData);
    }

    // LevelDataDict doesnt include EB_EndlessBase, which should so handled elsewhere
    public void LevelEvent(string eventName, IDictionary<string, object> eventData, LevelData currentLevelData)
    {
        // These sentinels are sent unchanged when context is missing. For example, with no
        // LevelManager the event still goes out with LevelName "NoScene",
        // NumTimesCompletedLevelBefore -1 and TimeBeenPlayingLevelThisAttempt -1.
        int numTimesCompletedLevelBefore = -1;
        float timeBeenPlayingLevelThisAttempt = -1f;
        string levelName = "NoScene";

        if(LevelManager.instance == null)
        {
            // levelName has not been set yet here, so this message always shows "NoScene".
            Debug.LogError("Something went seriously wrong: no level manager object yet trying to log analytic event for level: " + levelName);
        }
        else
        {
            timeBeenPlayingLevelThisAttempt = LevelManager.instance.GetTimeBeenPlayingLevel();
            if(currentLevelData != null)
            {
                numTimesCompletedLevelBefore = currentLevelData.m_NumTimesCompletedLevel;
                levelName = currentLevelData.m_LevelName;
            }
            else if(LevelManager.instance.m_GameMode ==  GameMode.Endless)
            {
                Debug.LogWarning("Called LevelEvent for analytics even though we are on endless level: shoul use LevelEventEndless");
                // In endless mode the count field holds the number of endless attempts rather than
                // level completions, and it is reported under a fixed level name.
                numTimesCompletedLevelBefore = P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain;
                levelName = "EB_EndlessBase";
            }
            else
            {
                Debug.LogError("Level data is null but we are not on endless level");
            }
        }

        // These calls change the caller's dictionary in place, and IDictionary.Add throws if one
        // of these keys is already present.
        eventData.Add("LevelName", levelName);
        eventData.Add("NumTimesCompletedLevelBefore", numTimesCompletedLevelBefore);
        eventData.Add("TimeBeenPlayingLevelThisAttempt", timeBeenPlayingLevelThisAttempt);

        ModifiedCustomEvent(eventName, eventData);
    }


    // endless event for when you die or pause in endless
    public void LevelEventEndless(string eventName, IDictionary<string, object> eventData)
    {
        float timeBeenPlayingLevelThisAttempt = -1f;
        string lastSubSceneReached = "NoScene";

        // The time sentinel of -1 stays in place when there is no LevelManager.
        if(LevelManager.instance == null)
        {
            Debug.LogError("Something went seriously wrong: no level manager object yet trying to log analytic event for level: " + Util.GetCurrentSceneNameKey());
        }
        else
        {
            timeBeenPlayingLevelThisAttempt = LevelManager.instance.GetTimeBeenPlayingLevel();
            if(LevelManager.instance.m_GameMode !=  GameMode.Endless)
            {
                Debug.LogError("Called LevelEventEndless for analytics even though we are NOT on endless level, we are on level: " + Util.GetCurrentSceneNameKey());
            }
            else
            {
                // The sub-scene is only asked for when the game mode is Endless, so a call from
                // any other mode reports "NoScene".
                lastSubSceneReached = EndlessModeManager.instance.GetCurrentSubSceneName();
            }
        }

        eventData.Add("LastSubSceneReached", lastSubSceneReached);
        eventData.Add("TimeBeenPlayingLevelThisAttempt", timeBeenPlayingLevelThisAttempt);

        ModifiedCustomEvent(eventName, eventData);
    }


// the below methods are for events that don't happen within the context of a level
    // i.e.  MainMenu, ChallengeMenu
    public void MiscEvent(string eventName, IDictionary<string, object> eventData)
    {
        // Only P_GameManager state is read here, so this works in menus where no LevelManager
        // exists.
        eventData.Add("LastUnlockedLevelName", P_GameManager.instance.m_GameData.m_LastUnlockedLevelName);

        // small when first play then will grow
        eventData.Add("TotalLifePlayTime", P_GameManager.instance.GetTotalLifeTimePlayTime());
        
        ModifiedCustomEvent(eventName, eventData);


    }

    private void ModifiedCustomEvent(string eventName, IDictionary<string, object> eventData)
    {
        int counter = 0;
        // The counter only numbers the parameters in the log; it plays no part in what is sent.
        foreach (KeyValuePair<string, object> param in eventData)
        {
            Debug.Log(Time.time.ToString("F2") + ": Analytics event: " + eventName + ", param num: " + counter + ", name: " + param.Key + ", value: " + param.Value);
            counter ++;
        }


        // The event is sent exactly once, and the result is only logged, never returned, so
        // callers cannot tell whether it was recorded.
        AnalyticsResult resultCode = Analytics.CustomEvent(eventName, eventData);

        switch(resultCode)
        {
            case AnalyticsResult.Ok:
            {
                Debug.Log("Analytics logged successfully, yay!");
                break;
            }
            
            case AnalyticsResult.AnalyticsDisabled:
            {
                Debug.LogWarning("Analytics Not logging: it's disabled");
                break;
            }

            case AnalyticsResult.InvalidData:
            {
                Debug.LogWarning("Analytics Not logging: invalid argument data");
                break;
            }

            case AnalyticsResult.NotInitialized:
            {
                Debug.LogWarning("Analytics Not logging: not initialised");
                break;
            }

            case AnalyticsResult.SizeLimitReached: // too much data values
            {
                Debug.LogWarning("Analytics Not logging: argument size limit reached");
                break;
            }
            case AnalyticsResult.TooManyItems: // seemingly not triggered
            {
                Debug.LogWarning("Analytics Not logging: too many paramenters. Num parameters: " + eventData.Count);
                break;
            }
            case AnalyticsResult.TooManyRequests: // too many events per session - more than 1000
            {
                Debug.LogWarning("Analytics Not logging: too many requests made");
                break;
            }
            case AnalyticsResult.UnsupportedPlatform:
            {
                Debug.LogWarning("Analytics Not logging: platform does not support analytics");
                break;
            }
            // This covers any result value not named above, so new enum members still produce a
            // warning.
            default:
            {
                Debug.LogWarning("Analytics probablyl not logging: reason unkown, this is the default case i.e. didnt know the enum: " + resultCode);
                break;
            }
        }
    }
}
