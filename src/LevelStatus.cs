/// <summary>
/// Progress of a level. Hidden (0) is the default. Saved by number: never renumber.
/// </summary>
public enum LevelStatus
{
    Hidden,
    Locked,
    Playable,
    Completed
}
