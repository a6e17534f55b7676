using UnityEngine;
using System.Collections.Generic;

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

/// <summary>
/// The game's only door to FMOD. Plays events at a transform and keeps those from PlayEvent
/// following it, stops them, sets their parameters, and holds the sound and music volumes, which
/// it applies to every event it starts. Persistent singleton; made on first use, because the game
/// manager sets the volumes from its own Awake.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager _instance = null;
    public static SoundManager Instance
    {
        get
        {
            if (_instance == null)
            {
                Debug.Log("No SoundManager yet, creating one");
                GameObject soundManagerObject = new GameObject("SoundManager");
                // AddComponent runs Awake at once, which sets _instance.
                soundManagerObject.AddComponent<SoundManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Events under this path are music and take the music volume; everything else is sound FX.
    /// </summary>
    private const string m_MusicEventPathPrefix = "event:/Music/";

    private float m_FXVolume = 1f;
    private float m_MusicVolume = 1f;

    /// <summary>
    /// Every event started with PlayEvent and not yet stopped, with the transform it follows.
    /// </summary>
    private List<SoundManagerMovingSound> m_ActiveSounds = new List<SoundManagerMovingSound>();
    /// <summary>
    /// The path of each event in m_ActiveSounds, to tell music from FX when a volume changes.
    /// </summary>
    private Dictionary<FMOD.Studio.EventInstance, string> m_ActiveSoundPaths = new Dictionary<FMOD.Studio.EventInstance, string>();

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        // Walk backwards so finished sounds can be dropped on the way.
        for (int i = m_ActiveSounds.Count - 1; i >= 0; i--)
        {
            FMOD.Studio.EventInstance eventIns = m_ActiveSounds[i].GetEventInstance();
            if (!IsPlaying(eventIns))
            {
                RemoveActiveSoundAt(i);
                continue;
            }

            // A sound whose object was destroyed stays where it last was.
            Transform followedTransform = m_ActiveSounds[i].GetTransform();
            if (followedTransform != null)
            {
                eventIns.set3DAttributes(GetAttributesOfTransform(followedTransform));
            }
        }
    }

    /// <summary>
    /// Starts an event at the transform and keeps it there as the transform moves, until it is
    /// stopped. Keep the returned instance to stop it or change its parameters.
    /// </summary>
    public FMOD.Studio.EventInstance PlayEvent(string eventPath, Transform transformToFollow)
    {
        FMOD.Studio.EventInstance eventIns = CreateEventInstance(eventPath, transformToFollow);
        eventIns.start();
        m_ActiveSounds.Add(new SoundManagerMovingSound(transformToFollow, eventIns));
        m_ActiveSoundPaths[eventIns] = eventPath;
        return eventIns;
    }

    /// <summary>
    /// Plays an event once where the transform is now. It cannot be stopped or changed after.
    /// </summary>
    public void PlayOneShotSound(string eventPath, Transform transformAtPosition)
    {
        FMOD.Studio.EventInstance eventIns = CreateEventInstance(eventPath, transformAtPosition);
        eventIns.start();
        // Released at once: FMOD frees a released event when it finishes playing.
        eventIns.release();
    }

    /// <summary>
    /// Stops and frees the event. Null, never started and already stopped events are ignored.
    /// </summary>
    public void StopEvent(FMOD.Studio.EventInstance eventIns, bool allowFadeOut)
    {
        if (eventIns == null)
        {
            return;
        }

        for (int i = m_ActiveSounds.Count - 1; i >= 0; i--)
        {
            if (m_ActiveSounds[i].GetEventInstance() == eventIns)
            {
                RemoveActiveSoundAt(i);
            }
        }

        if (allowFadeOut)
        {
            eventIns.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        else
        {
            eventIns.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        eventIns.release();
    }

    /// <summary>
    /// Stops every event started with PlayEvent that is still going.
    /// </summary>
    public void StopAllEvents(bool allowFadeOut)
    {
        // StopEvent removes from the list, so work on a copy.
        List<SoundManagerMovingSound> soundsToStop = new List<SoundManagerMovingSound>(m_ActiveSounds);
        for (int i = 0; i < soundsToStop.Count; i++)
        {
            StopEvent(soundsToStop[i].GetEventInstance(), allowFadeOut);
        }
        m_ActiveSounds.Clear();
        m_ActiveSoundPaths.Clear();
    }

    public void UpdateEventParameter(FMOD.Studio.EventInstance eventIns, SoundManagerParameter parameter)
    {
        if (eventIns == null)
        {
            Debug.LogWarning("Trying to set parameter " + parameter.GetName() + " on a sound event that is null");
            return;
        }
        eventIns.setParameterValue(parameter.GetName(), parameter.GetValue());
    }

    /// <summary>
    /// True while the event is starting, playing or held on a sustain point. False for null.
    /// </summary>
    public bool IsPlaying(FMOD.Studio.EventInstance eventIns)
    {
        if (eventIns == null)
        {
            return false;
        }
        FMOD.Studio.PLAYBACK_STATE playbackState;
        eventIns.getPlaybackState(out playbackState);
        if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED || playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPING)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets the volume of all sound FX, from 0 (silent) to 1, including those already playing.
    /// </summary>
    public void ChangeFXVolume(float volume)
    {
        m_FXVolume = Mathf.Clamp01(volume);
        ApplyVolumesToActiveSounds();
    }

    /// <summary>
    /// Sets the volume of all music, from 0 (silent) to 1, including tracks already playing.
    /// </summary>
    public void ChangeMusicVolume(float volume)
    {
        m_MusicVolume = Mathf.Clamp01(volume);
        ApplyVolumesToActiveSounds();
    }

    private void ApplyVolumesToActiveSounds()
    {
        for (int i = 0; i < m_ActiveSounds.Count; i++)
        {
            FMOD.Studio.EventInstance eventIns = m_ActiveSounds[i].GetEventInstance();
            eventIns.setVolume(GetVolumeForEvent(m_ActiveSoundPaths[eventIns]));
        }
    }

    private FMOD.Studio.EventInstance CreateEventInstance(string eventPath, Transform transformAtPosition)
    {
        FMOD.Studio.EventInstance eventIns = FMODUnity.RuntimeManager.CreateInstance(eventPath);
        eventIns.setVolume(GetVolumeForEvent(eventPath));
        if (transformAtPosition != null)
        {
            eventIns.set3DAttributes(GetAttributesOfTransform(transformAtPosition));
        }
        else
        {
            Debug.LogWarning("Playing sound event " + eventPath + " with no transform, it will play at the origin");
        }
        return eventIns;
    }

    private float GetVolumeForEvent(string eventPath)
    {
        if (eventPath != null && eventPath.StartsWith(m_MusicEventPathPrefix))
        {
            return m_MusicVolume;
        }
        return m_FXVolume;
    }

    private void RemoveActiveSoundAt(int index)
    {
        m_ActiveSoundPaths.Remove(m_ActiveSounds[index].GetEventInstance());
        m_ActiveSounds.RemoveAt(index);
    }

    /// <summary>
    /// FMOD's 3D position and orientation of a transform. Velocity is left at zero.
    /// </summary>
    private FMOD.ATTRIBUTES_3D GetAttributesOfTransform(Transform transformAtPosition)
    {
        FMOD.ATTRIBUTES_3D attributes = new FMOD.ATTRIBUTES_3D();
        attributes.position = ToFMODVector(transformAtPosition.position);
        attributes.forward = ToFMODVector(transformAtPosition.forward);
        attributes.up = ToFMODVector(transformAtPosition.up);
        attributes.velocity = ToFMODVector(Vector3.zero);
        return attributes;
    }

    private FMOD.VECTOR ToFMODVector(Vector3 vector)
    {
        FMOD.VECTOR fmodVector = new FMOD.VECTOR();
        fmodVector.x = vector.x;
        fmodVector.y = vector.y;
        fmodVector.z = vector.z;
        return fmodVector;
    }
}
