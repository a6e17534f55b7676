/// <summary>
/// The environment of a map zone, which picks its ambience. Saved by number: never renumber. Warm
/// (0) is the fallback.
/// </summary>
public enum EnviroType
{
    Warm,
    Cool,
    Sand,
    Lava
}
