using System;
using UnityEngine;

/// <summary>
/// A set of levels for a player to play. Could be an episode of levels, or all levels within a tree, etc.
/// </summary>
[Serializable]
public class EndlessLevelSet
{
    /// <summary>
    /// Index of the current level to display
    /// </summary>
    [HideInInspector]
    public int m_CurrentLevelIndex;

    /// <summary>
    /// List of levels in the level set to be played
    /// </summary>
    public string[] m_LevelNames;
}

/// <summary>
/// Contains info about which level sets that should be spawned and 
/// how many levels of each defined level set to spawn.
/// </summary>
[Serializable]
public class EndlessLevelConfig
{
    /// <summary>
    /// The index of the level set to spawn from.
    /// Relative among the endless world's level sets.
    /// </summary>
    public int m_SetToSpawnFromIndex;

    /// <summary>
    /// The number of levels to spawn from the defined level set.
    /// </summary>
    public int m_NumLevelsToSpawn;
}

// A constructed level out of "level sets" and "islands."
[Serializable]
public class EndlessStage
{
    /// <summary>
    /// Defined level sets to spawn and the number of levels to spawn from each.
    /// </summary>
    public EndlessLevelConfig[] m_EndlessLevelConfigs;
}
