/// <summary>
/// Whether a level pickup has been collected on this run.
/// </summary>
public enum PickupState
{
    NotCollected,
    Collected
}
