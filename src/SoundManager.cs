using UnityEngine;

/// <summary>
/// Immutable name and value pair; both are set once in the constructor and are only read after
/// that.
/// </summary>
public class SoundManagerParameter
{
    string name;
    float value;

    public SoundManagerParameter(string name, float value)
    {
        this.name = name;
        this.value = value;
    }

    public string GetName() {
        return name;
    }

    public float GetValue() {
        return value;
    }
}

/// <summary>
/// Pairs an FMOD event instance with the transform it was created for. Both are fixed at
/// construction.
/// </summary>
internal class SoundManagerMovingSound
{
    private Transform transform;
    private FMOD.Studio.EventInstance eventIns;

    public SoundManagerMovingSound(Transform transform, FMOD.Studio.EventInstance eventIns) {
        this.transform = transform;
        this.eventIns = eventIns;
    }

    public Transform GetTransform() {
        return transform;
    }

    public FMOD.Studio.EventInstance GetEventInstance() {
        return eventIns;
    }
}
