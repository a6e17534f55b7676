/// <summary>
/// Why a living thing was killed; passed to Kill and to every OnPlayerKilled listener.
/// </summary>
public enum CauseOfDeath
{
    Avalanche,
    ChallengeFailed,
    Crushed,
    DeathZone,
    ExceededMaxTemperature,
    Exploded,
    FellOutOfLevel,
    HitHardByObject,
    HitSurfaceHard,
    HitSurfaceHardWhenDazed,
    KilledByCatHangingOn,
    OutOfLevelBounds,
    PouncedOnByCat,
    SelfExploded
}
