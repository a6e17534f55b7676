using UnityEngine;

/// <summary>
/// Base for level objects that go back to their start state whenever the player starts a level
/// attempt, including the first one. In endless mode it also runs the sub-scene hooks: a one-off
/// reset once the object's sub-scene has been placed, and a tidy-up check each time a newer
/// sub-scene loads.
/// </summary>
public class SceneObject : MonoBehaviour
{
    protected virtual void Start()
    {
        // Static events, so every subscription is removed again in OnDestroy.
        LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
        EndlessModeManager.OnSubSceneLoaded += HandleEventSubSceneLoaded;

        // Objects of an endless sub-scene start only after the manager has moved their sub-scene
        // into place, so this is the one time they are reset from their placed pose.
        if (EndlessModeManager.instance != null && EndlessModeManager.instance.IsObjectInSubScene(gameObject))
        {
            ResetOnceOnFirstTimeSubSceneLoad();
        }
    }

    protected virtual void OnDestroy()
    {
        LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
        EndlessModeManager.OnSubSceneLoaded -= HandleEventSubSceneLoaded;
    }

    /// <summary>
    /// Puts the object back to how it was at the start of an attempt. Nothing to undo at this level.
    /// </summary>
    protected virtual void Reset()
    {
    }

    /// <summary>
    /// Runs once per object, after its endless sub-scene has been loaded and positioned.
    /// </summary>
    protected virtual void ResetOnceOnFirstTimeSubSceneLoad()
    {
        Reset();
    }

    /// <summary>
    /// Runs on objects already in play whenever a newer endless sub-scene loads. Nothing to tidy at
    /// this level.
    /// </summary>
    protected virtual void TidyUpOnSubSceneLoaded()
    {
    }

    private void HandleEventPlayerStartingLevel()
    {
        Reset();
    }

    private void HandleEventSubSceneLoaded(string subSceneName)
    {
        TidyUpOnSubSceneLoaded();
    }
}
