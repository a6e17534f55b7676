/// <summary>
/// Which camera shake config to play. Stored in scenes (CamShakeConfig), so new values go at the
/// end.
/// </summary>
public enum ShakeType
{
    Avalanche,
    CollapsingPanelComeLoose,
    ConnectGrappleSnow,
    ExplosionDynamite,
    FallingRockComeLoose,
    GiantBoulderRolling,
    KickedByGoat,
    LargeObjectHitGround,
    LaunchGrapple,
    WallCollision,
    WallCollisionHeavy
}
