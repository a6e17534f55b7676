using System.IO;
using UnityEngine;

// Test helper: a fresh engine and save folder, then the game started the host's way.
public static class TestGame
{
    /// <summary>Resets the engine and the outside stand-ins; the save folder is a new temporary one unless given.</summary>
    public static string Reset(string dataPath = null)
    {
        EngineLoop.Reset();
        I2.Loc.LocalizationManager.ResetForTests();
        IronSource.ResetForTests();
        UnityEngine.Purchasing.UnityPurchasing.ResetForTests();
        UnityEngine.Analytics.Analytics.RecordedEvents.Clear();
        FMOD.Studio.EventInstance.Created.Clear();
        // Util remembers the last scene left for the whole app session; a new session starts with none.
        typeof(Util).GetField("m_LastLevelLoaded", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, "NoLevel");
        if (dataPath == null)
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid());
            Directory.CreateDirectory(dataPath);
        }
        Application.SetPersistentDataPath(dataPath);
        return dataPath;
    }

    /// <summary>Starts the game as the host does (StartScene and its first frames); returns the save folder.</summary>
    public static string Boot(string dataPath = null)
    {
        dataPath = Reset(dataPath);
        Host.Scenes.Start();
        return dataPath;
    }

    /// <summary>True when a line the game logged contains the text.</summary>
    public static bool Logged(string text)
    {
        foreach (string line in Debug.History)
            if (line.Contains(text))
                return true;
        return false;
    }

    /// <summary>Whether the UI group on the named object shows (alpha above 0, active).</summary>
    public static bool Shown(string objectName)
    {
        GameObject go = GameObject.Find(objectName);
        return go != null && go.activeInHierarchy && go.GetComponent<CanvasGroup>().alpha > 0f;
    }
}
