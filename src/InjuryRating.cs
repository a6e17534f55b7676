/// <summary>
/// Medal for the injuries taken on a level. The values 0 to 3 are the injury counts themselves
/// and a lower value is better; 4 or more injuries is Hospitalised.
/// </summary>
public enum InjuryRating
{
    NoInjuries = 0,
    OneInjury = 1,
    TwoInjuries = 2,
    ThreeInjuries = 3,
    Hospitalised = 4
}
