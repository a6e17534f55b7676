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
}
