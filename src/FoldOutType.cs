/// <summary>
/// Which kind of fold-out UI panel sent an OnOpen event.
/// </summary>
public enum FoldOutType
{
    None,
    ZoneInfo
}
