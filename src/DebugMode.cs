/// <summary>
/// What the debug HUD shows. The number is the key that selects it (1 to 4), so keep the order.
/// </summary>
public enum DebugMode
{
    None,
    Grapple,
    Player,
    Camera,
    Animals
}
