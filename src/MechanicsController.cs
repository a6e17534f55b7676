/// <summary>
/// Names shared by the game's mechanics. The collider names are compared against collider object
/// names in switch statements, so they are constants.
/// </summary>
public static class MechanicsController
{
    /// <summary>
    /// Child object holding a physical object's collider while it is alive and in play.
    /// </summary>
    public const string PhysicalObjectPrimaryColliderName = "Collision_Main";

    /// <summary>
    /// Child object holding the collider a destructible switches to once it has been killed.
    /// </summary>
    public const string PhysicalObjectDeadColliderName = "Collision_Dead";
}
