using System.Collections;
using UnityEngine;

public class Avalanche : SceneObject, ITriggerable
{
    private FMOD.Studio.EventInstance m_SoundEventAvalancheWarning;
    private FMOD.Studio.EventInstance m_SoundEventAvalancheSequence;
    private CameraFollower m_CameraFollower; // When this script is added to a scenery background, it follows the camera and performs the avalance after a specified delay
    private bool m_AttachedToCamera;
    [SerializeField] private ParticleSystem m_AvalancheWarningParticles;
    [SerializeField] private ParticleSystem m_AvalancheMainParticles;
    public bool m_AvalancheActive { get; private set; }
    [SerializeField] private float m_TimeToEmitParticlesFor = 3;
    [SerializeField] private float m_ShakeFadeOutTime = 1.2f; // Once the actual avalance ends, I play the warning rumble again. It lasts this many seconds.
    [SerializeField] private float m_AdvanceWarningBeforeAvalancheStarts = 2f; // I play the warning rumble for this many seconds before the main sound plays. In reality it can take up to a second for the sound to start fading in, but this works OK.
    [SerializeField] private Transform m_AnchorSoundLocation;

    void Awake()
    {
        Util.WarnIfObjectNull(() => m_AvalancheWarningParticles);
        Util.WarnIfObjectNull(() => m_AvalancheMainParticles);

        m_CameraFollower = GetComponent<CameraFollower>();
        if (m_CameraFollower)
        {
            m_AttachedToCamera = true;
        }
    }

    public void PerformTriggeredAction()
    {
        if (m_AttachedToCamera)
        {
            m_CameraFollower.StartFollowing();
        }

        // A repeat trigger while the avalanche is active does not restart the sounds or particles.
        // Camera following above still restarts on every call.
        if (!m_AvalancheActive)
        {
            m_AvalancheActive = true;
            StopCoroutine("CR_FadeOutAvalancheEffects"); // it is only running if we have previously triggered and it has failed to stop for a reason. e.g. it could be running is player dies while avalanche occurs.
            StartCoroutine("CR_RunAvalancheSequence");
        }
    }

    private IEnumerator CR_RunAvalancheSequence()
    {
        // The sequence begins at the end of the triggering frame, not inside
        // PerformTriggeredAction.
        yield return new WaitForEndOfFrame();

        m_SoundEventAvalancheWarning = SoundManager.Instance.PlayEvent("event:/FX/Enviro/AvalanchePreRumble", m_AnchorSoundLocation);
        CameraShaker.instance.StartCamShake(ShakeType.Avalanche);
        m_AvalancheWarningParticles.Play();
        // With the defaults the warning runs for 2 s, the main particles for 3 s, and the shake
        // for 1.2 s more, so about 6.2 s in total.
        yield return new WaitForSeconds(m_AdvanceWarningBeforeAvalancheStarts);

        m_SoundEventAvalancheSequence = SoundManager.Instance.PlayEvent("event:/FX/Enviro/AvalancheSnowFalling", m_AnchorSoundLocation);
        m_AvalancheWarningParticles.Stop();
        m_AvalancheMainParticles.Play();
        yield return new WaitForSeconds(m_TimeToEmitParticlesFor);
        StopAvalanche(false);
    }

    /// <summary>
    /// A hard stop cuts both sound events at once and skips the fade-out coroutine. A soft stop
    /// leaves the sounds running and lets the camera shake run m_ShakeFadeOutTime longer.
    /// </summary>
    private void StopAvalanche(bool hardStop)
    {
        m_AvalancheActive = false;

        m_AvalancheMainParticles.Stop();
        m_AvalancheWarningParticles.Stop();

        if (m_AttachedToCamera)
        {
            m_CameraFollower.StopFollowing();
        }

        if (hardStop)
        {
            SoundManager.Instance.StopEvent(m_SoundEventAvalancheWarning, false);
            SoundManager.Instance.StopEvent(m_SoundEventAvalancheSequence, false);
        }
        else
        {
            StartCoroutine("CR_FadeOutAvalancheEffects");
        }
    }

    private IEnumerator CR_FadeOutAvalancheEffects()
    {
        yield return new WaitForSeconds(m_ShakeFadeOutTime);
        CameraShaker.instance.StopCamShake(ShakeType.Avalanche);
    }
    protected override void Reset()
    {
        if(m_AvalancheActive)
        {
            // Stop the sequence first, so that it cannot later call StopAvalanche(false) and start
            // a shake fade-out after the reset. Stopping by name works only because it was started
            // by name.
            StopCoroutine("CR_RunAvalancheSequence");
            StopAvalanche(true);
        }

        // Particles are cleared and rewound even when no avalanche was active, so a restart shows
        // no leftover snow.
        m_AvalancheMainParticles.Clear();
        m_AvalancheMainParticles.time = 0;
        m_AvalancheWarningParticles.Clear();
        m_AvalancheWarningParticles.time = 0;
    }
}
