/// <summary>
/// An action that a Triggerable on the same object performs when it is triggered.
/// </summary>
public interface ITriggerable
{
    void PerformTriggeredAction();
}
