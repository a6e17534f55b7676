/// <summary>
/// The bonus challenge set on a level. None (0) is a normal run with no challenge.
/// </summary>
public enum ChallengeType
{
    None,
    Timed,
    Injury
}
