/// <summary>
/// Where the current level is in its flow, in the order a level passes through them. Analytics logs the
/// names, so keep them.
/// </summary>
public enum GameState
{
    LevelWaitBeforeStartSequence,
    LevelStartSequence,
    ReadyToStart,
    Normal,
    DeathSequence,
    SuckToEndMarkerSequence,
    LevelEndSequence
}
