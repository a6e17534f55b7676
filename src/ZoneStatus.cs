/// <summary>
/// Progress of a map zone: Inaccessible, then Locked once reachable, Playable once paid for,
/// Completed. Saved by number: never renumber.
/// </summary>
public enum ZoneStatus
{
    Inaccessible,
    Locked,
    Playable,
    Completed
}
