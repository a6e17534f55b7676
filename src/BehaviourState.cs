/// <summary>
/// What a living thing is doing. None must stay 0: a fresh thing starts there and the next Update
/// picks its physics state.
/// </summary>
public enum BehaviourState
{
    None,
    Idle,
    Sliding,
    Airborne,
    Falling,
    Hopping,
    GettingBackUp,
    Attacking,
    CapturingPrey,
    DealingWithCapturedPrey,
    HangingOntoSwinger,
    CaughtByAnimal,
    CaughtByAnimalAndSwinging,
    Dazed,
    FlyingFromImpact,
    Dead,
    Deactivated,
    Climbing
}
