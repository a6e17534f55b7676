// Stand-in for the FMOD Studio API (FMOD.Studio.EventInstance, PLAYBACK_STATE, RESULT): an event instance holds
// its path, playback state, parameters and volume; nothing sounds. A fade-out stop is STOPPING until the next frame.
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct VECTOR { public float x, y, z; }

    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, STOPPED, STOPPING }

    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public class EventInstance
    {
        private readonly string m_Path;
        private PLAYBACK_STATE m_State = PLAYBACK_STATE.STOPPED;
        private bool m_Released;
        private int m_StopFrame;
        private float m_Volume = 1f;
        private ATTRIBUTES_3D m_Attributes;
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        // Every instance created, in order (test hook: what the game asked FMOD for).
        public static readonly List<EventInstance> Created = new List<EventInstance>();

        public EventInstance(string path)
        {
            m_Path = path;
            Created.Add(this);
        }

        public string path { get { return m_Path; } }

        public RESULT start()
        {
            if (m_Released) return RESULT.ERR_INVALID_HANDLE;
            m_State = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (m_Released) return RESULT.ERR_INVALID_HANDLE;
            // A fade-out stop stays STOPPING only until the next frame here, whereas FMOD Studio
            // keeps it STOPPING for as long as the event's authored fade-out runs.
            m_State = mode == STOP_MODE.ALLOWFADEOUT && m_State == PLAYBACK_STATE.PLAYING ? PLAYBACK_STATE.STOPPING : PLAYBACK_STATE.STOPPED;
            m_StopFrame = UnityEngine.Time.frameCount;
            return RESULT.OK;
        }

        public RESULT release()
        {
            m_Released = true;
            if (m_State != PLAYBACK_STATE.STOPPING) m_State = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            if (m_State == PLAYBACK_STATE.STOPPING && UnityEngine.Time.frameCount > m_StopFrame) m_State = PLAYBACK_STATE.STOPPED;
            state = m_State;
            return m_Released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (m_Released) return RESULT.ERR_INVALID_HANDLE;
            m_Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume) { m_Volume = volume; return RESULT.OK; }
        /// <summary>
        /// Here finalVolume is always the set volume; FMOD Studio also folds in the volumes of the
        /// buses and VCAs the event plays through.
        /// </summary>
        public RESULT getVolume(out float volume, out float finalVolume) { volume = m_Volume; finalVolume = volume; return RESULT.OK; }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { m_Attributes = attributes; return RESULT.OK; }

        public override string ToString() { return "EventInstance(" + m_Path + ", " + m_State + ")"; }
    }
}
