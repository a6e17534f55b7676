/*
 * Makes a solid scene object break loose and fall when triggered, then harm the destructibles it
 * hits or pins. PerformTriggeredAction is the single entry point; it is reached from a grapple
 * connecting, a fast physical object entering the trigger, an avalanche hit, or any outside
 * caller. With an animator it plays a collapse animation, whose event later calls
 * AnimTrig_SwitchControlToPhysics; without one it hands the body to physics at once. Once falling,
 * CR_FallingChecks records the velocity each frame, and the trigger callbacks use it to start
 * coroutines that kill, crush or unhook touching destructibles. m_StartedCollapsing gates all of
 * this until Reset makes the body kinematic again, stops the coroutines and rewinds the animator
 * and particles.
 */
using System.Collections;
using UnityEngine;



// A collapser is any solid object that triggers an action, utilising the axe grapple script to perform the trigger, and then falls to the ground.
// It can destroy player robots if it falls on them. I make available lots of useful callbacks to use for sound and camera effects, including
// the ability to tell if the object is currently falling.
public class Collapser : PhysicalObject, ITriggerable
{
    public delegate void CollapserAction();

    /// <summary>
    /// Static, so every collapser in the scene fires the same event, and subscribers are not told
    /// which one collapsed.
    /// </summary>
    public static event CollapserAction OnCollapserTriggered;
    /// <summary>
    /// Kept from PlayEvent so Deactivate can stop the rolling sound, which is only started for the
    /// giant boulder.
    /// </summary>
    private FMOD.Studio.EventInstance m_SoundEventBoulderStartedRolling;
    private Animator m_Animator;
    // Crushing checks
    private float m_LastTimeVelocityRecorded;
    /// <summary>
    /// Set whenever IsCrushImpactEventValid sees a fast, fresh velocity reading, whatever the
    /// vector comparison returns; for m_TimePlayerImpactEventValidFor seconds afterwards the check
    /// keeps passing.
    /// </summary>
    private float m_LastTimeHadValidCrushImpactEvent;
    private bool m_HasAnimator;
    private bool m_StartedCollapsing;
    private ParticleSystem m_ParticlesRubble;
    private MeshFilter m_MainMesh;
    protected string m_SoundNameCollapserBreakingFree = "event:/FX/Enviro/RockPulledOut";
    protected string m_SoundNameCollisionImpactHeavy = "event:/FX/Enviro/RockHitsGroundLarge";
    // On Triggers
    [SerializeField] private bool m_TriggerOnGrappleConnect = true;
    /// <summary>
    /// Compared as a square against the other object's squared speed, so 5 means a speed above 5
    /// (squared speed above 25).
    /// </summary>
    [SerializeField] private float m_PhysicalObjVelocityMagRequiredToTrigger = 5;
    [SerializeField] private float m_MinImpactSpeedForHeavyCollision = 14f;
    /// <summary>
    /// Like the kill threshold below, this is compared as a square against the squared change in
    /// the destructible's velocity across the delay; kill is tested first, so a change between 14
    /// and 22 only unhooks the grapple.
    /// </summary>
    [SerializeField] private float m_VelocityChangeNeededForImpactGrappleDisconnect = 14f;
    [SerializeField] private float m_VelocityChangeNeededForKillByImpact = 22f;
    /// <summary>
    /// Fixed physics steps to wait before measuring how much the hit changed the destructible's
    /// velocity.
    /// </summary>
    [SerializeField] private int m_NumFramesDelayForDestructibleImpactCheck = 3;

    // Falling checks
    protected Vector2 m_VelocityLastFrame;
    /// <summary>
    /// Keeps the CR_FallingChecks loop running; Reset clears it.
    /// </summary>
    protected bool m_PerformingFallingChecks;
    [SerializeField] private bool m_TriggeredOnHardPhysicalObjImpact;
    [SerializeField] private bool m_IsGiantScaryBoulderOfDeath;
    // Crush Checks
    [SerializeField] private float m_ImpactSpeedThatResultsInCrush = 4;
    [SerializeField] private float m_ChangeInVelocityNeededForCrush = 3;
    /// <summary>
    /// A velocity recorded longer ago than this (0.05 s by default) is too stale for the crush
    /// test.
    /// </summary>
    [SerializeField] private float m_TimeOverWhichVelocityCheckInvalid = 0.05f;
    [SerializeField] private float m_TimePlayerImpactEventValidFor = 0.05f;
    [SerializeField] private int m_NumFramesDelayForCollisionCheck = 4;
    // Giant Boulder of Death
    [SerializeField] private float m_SpeedUnderWhichBoulderConsideredStationary = 0.6f;
    // Big Hit Data
    [SerializeField] private float m_SpeedLossThatTriggersHeavyHit = 20f;
    [SerializeField] private float m_CollisionEnergyNeededForCamShake = 15;

    protected override void Awake()
    {
        base.Awake();
        m_Animator = GetComponent<Animator>();
        if (m_Animator != null)
        {
            m_HasAnimator = true;
        }
        // Replaces the inherited light impact sound name; GetImpactWithSurfaceSound picks between
        // it and the heavy one by mass.
        m_SoundNameCollisionImpact = "event:/FX/Enviro/RockHitsGround";
        // This mesh becomes the emission shape of the rubble particles when the collapse starts.
        m_MainMesh = GetComponentInChildren<MeshFilter>();
        Util.WarnIfObjectNull(() => m_MainMesh);
    }

    protected override void Start()
    {
        base.Start();
        // Made per collapser from a virtual prefab getter, so subclasses can use different rubble;
        // it stays parented to this object.
        m_ParticlesRubble = Instantiate(GetRubbleParticlePrefab(), transform, false);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Checked only before collapsing: a physical object's main collider, whose component sits
        // on its parent, sets the collapse off if it arrives faster than the threshold.
        if (m_TriggeredOnHardPhysicalObjImpact && !m_StartedCollapsing)
        {
            switch (other.name)
            {
                case "Collision_Main":
                    PhysicalObject physicalObject = other.transform.parent.GetComponent<PhysicalObject>();
                    if (physicalObject != null)
                    {
                        if (physicalObject.m_RigidBody.velocity.sqrMagnitude > m_PhysicalObjVelocityMagRequiredToTrigger * m_PhysicalObjVelocityMagRequiredToTrigger)
                        {
                            PerformTriggeredAction();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        // Runs after the block above, so a collapser with no animator that was just triggered
        // there already counts as in physics motion here.
        if (IsInPhysicsMotion())
        {
            switch (other.name)
            {
                case "Collision_Main":
                    PhysicalDestructible destructible = other.transform.parent.GetComponent<PhysicalDestructible>();
                    if ( destructible != null)
                    {
                        // Started by name so that Reset can stop it by name; one copy runs for
                        // each destructible that enters.
                        StartCoroutine("CR_CollisionImpactWithDestructible", destructible);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    private IEnumerator CR_CollisionImpactWithDestructible(PhysicalDestructible physicalDestructible)
    {
        // Only a fast-moving collapser counts as a heavy hit; at 14 its squared speed must exceed
        // 196.
        if (m_RigidBody.velocity.sqrMagnitude > m_MinImpactSpeedForHeavyCollision * m_MinImpactSpeedForHeavyCollision)
        {
            // The target's velocity is taken now and compared after the delay. From (0,0) to
            // (-15,10) gives a squared change of 325, which is above 196 but below 484, so the
            // grapple is disconnected but the target is not killed.
            Vector2 initialVelocity = physicalDestructible.m_RigidBody.velocity;
            for (int i = 0; i < m_NumFramesDelayForDestructibleImpactCheck; i++)
            {
                yield return new WaitForFixedUpdate();
            }
            // The target may have died during the wait; a dead one is left alone.
            if (physicalDestructible.m_Alive)
            {
                Vector2 currentVelocity = physicalDestructible.m_RigidBody.velocity;
                float deltaVelocity = (initialVelocity - currentVelocity).sqrMagnitude;

                if (deltaVelocity > m_VelocityChangeNeededForKillByImpact * m_VelocityChangeNeededForKillByImpact)
                {
                    physicalDestructible.Kill(CauseOfDeath.HitHardByObject);
                }
                else if (deltaVelocity > m_VelocityChangeNeededForImpactGrappleDisconnect * m_VelocityChangeNeededForImpactGrappleDisconnect)
                {
                    // Only destructibles that also carry a PlayerController can be unhooked.
                    PlayerController playerController = physicalDestructible.GetComponent<PlayerController>();
                    if (playerController != null)
                    {
                        playerController.DisconnectFromGrapple();
                    }
                }
            }
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Runs for every overlapping collider on each physics step, so the checks below repeat
        // while contact lasts.
        if (IsInPhysicsMotion())
        {
            switch (other.name)
            {
                case "Collision_Main":

                    if(m_IsGiantScaryBoulderOfDeath)
                    {
                        if(m_RigidBody.velocity.sqrMagnitude > m_SpeedUnderWhichBoulderConsideredStationary * m_SpeedUnderWhichBoulderConsideredStationary) // Stop boulder from crushing people in middle of levels and accidentally rolling down
                        {
                            PhysicalDestructible physicalDestructible = other.transform.parent.GetComponent<PhysicalDestructible>();
                            // The giant boulder kills only while moving, and only a target
                            // touching at least two objects.
                            if (physicalDestructible != null && physicalDestructible.m_Alive && physicalDestructible.m_NumObjectsTouchingMeLastFrame >= 2)
                            {
                                physicalDestructible.Kill(CauseOfDeath.HitHardByObject);
                            }
                        }
                    }

                    // Called once per overlapping collider per step, and it also refreshes the
                    // validity timestamp, so several crush coroutines can start for the same
                    // target.
                    if (IsCrushImpactEventValid())
                    {
                        PhysicalDestructible destructible = other.transform.parent.GetComponent<PhysicalDestructible>();
                        if (destructible != null && destructible.m_Alive)
                        {
                            StartCoroutine("CR_CheckIfDestructibleCrushed", destructible);
                        }
                    }

                    break;
                default:
                    break;
            }
        }
    }


    /// <summary>
    /// Virtual so that subclasses can supply their own rubble prefab.
    /// </summary>
    protected virtual ParticleSystem GetRubbleParticlePrefab()
    {
        return LevelManager.instance.m_Prefab_CollapserRubbleParticles;
    }

    protected override void ImpactWithSurface(float collisionEnergy, bool collidedWithStaticSurface)
    {
        base.ImpactWithSurface(collisionEnergy, collidedWithStaticSurface);
        // The camera only shakes when the collision energy is above
        // m_CollisionEnergyNeededForCamShake, 15 by default.
        if(collisionEnergy > m_CollisionEnergyNeededForCamShake)
        {
            PlaySurfaceImpactCamShake();
        }
    }

    protected void PlaySurfaceImpactCamShake()
    {
        CameraShaker.instance.StartCamShake(ShakeType.LargeObjectHitGround, this.gameObject);
    }

    protected override string GetImpactWithSurfaceSound()
    {
        string soundToReturn;
        // A mass strictly below the level threshold plays the normal sound; a mass equal to it or
        // above plays the heavy sound.
        if (m_RigidBody.mass < LevelManager.instance.m_MassAboveWhichPlayHeavyImpactSounds)
        {
            soundToReturn = m_SoundNameCollisionImpact;
        }
        else
        {
            soundToReturn = m_SoundNameCollisionImpactHeavy;
        }
        return soundToReturn;
    }

    /// <summary>
    /// False throughout the collapse animation, so the trigger checks stay off until the animation
    /// event disables the animator and physics takes over.
    /// </summary>
    private bool IsInPhysicsMotion()
    {
        if (!m_StartedCollapsing)
        {
            return false;
        }

        if (m_HasAnimator && m_Animator.enabled)
        {
            return false;
        }

        if(m_RigidBody.isKinematic)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Two routes to true: a valid event within the last m_TimePlayerImpactEventValidFor seconds,
    /// or a fresh reading fast enough to crush. When the speed test passes, its vector comparison
    /// replaces the earlier result, so it can turn a true from the time window into false.
    /// </summary>
    private bool IsCrushImpactEventValid()
    {
        bool toReturn = false;

        if(Time.time - m_LastTimeHadValidCrushImpactEvent < m_TimePlayerImpactEventValidFor)
        {
            toReturn = true;
        }

        // At the default of 4, a velocity of (3,3) has a squared speed of 18, above 16, so it
        // passes. The freshness part relies on CR_FallingChecks stamping
        // m_LastTimeVelocityRecorded each frame.
        if (m_RigidBody.velocity.sqrMagnitude > m_ImpactSpeedThatResultsInCrush * m_ImpactSpeedThatResultsInCrush && Time.time - m_LastTimeVelocityRecorded < m_TimeOverWhichVelocityCheckInvalid)
        {
            toReturn = Util.AreTheseTwoVectorsDifferentEnough(m_RigidBody.velocity, m_VelocityLastFrame, m_ChangeInVelocityNeededForCrush);
            m_LastTimeHadValidCrushImpactEvent = Time.time;
        }

        return toReturn;
    }

    /// <summary>
    /// Kills the target if, at any of up to m_NumFramesDelayForCollisionCheck fixed steps, it
    /// touched two or more objects in the previous frame, which suggests it is pinned between this
    /// and something else. The coroutine stops early once the target has died.
    /// </summary>
    private IEnumerator CR_CheckIfDestructibleCrushed(PhysicalDestructible physicalDestructible)
    {
        for(int i = 0; i < m_NumFramesDelayForCollisionCheck; i++)
        {
            if(physicalDestructible.m_NumObjectsTouchingMeLastFrame >= 2)
            {
                physicalDestructible.Kill(CauseOfDeath.Crushed);
                yield break;
            }
            yield return new WaitForFixedUpdate();
            if(!physicalDestructible.m_Alive)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// The collapse starts before the base class handles the connection.
    /// </summary>
    public override void GrappleConnected(GrappleScript grapple)
    {
        if (m_TriggerOnGrappleConnect)
        {
            PerformTriggeredAction();
        }
        base.GrappleConnected(grapple);
    }

    /// <summary>
    /// The m_StartedCollapsing guard makes repeated triggers no-ops until Reset. The static event
    /// fires before any sound, animation or physics starts.
    /// </summary>
    public void PerformTriggeredAction()
    {
        if(!m_StartedCollapsing)
        {
            m_StartedCollapsing = true;
            SendEventCollapserTriggered();

            if (m_HasAnimator)
            {
                SoundManager.Instance.PlayOneShotSound( m_SoundNameCollapserBreakingFree, this.transform);
                // Mass below the level threshold plays "Collapsing"; anything heavier plays
                // "CollapsingLarge".
                if (m_RigidBody.mass < LevelManager.instance.m_MassAboveWhichCollapserUseLargeAnim)
                {
                    m_Animator.Play("Collapsing");
                }
                else
                {
                    m_Animator.Play("CollapsingLarge");
                }
            }
            else
            {
                FallUsingPhysics();
            }

            if (m_ParticlesRubble != null)
            {
                // The shape module is a handle to the particle system, so setting the mesh on this
                // local copy changes the live emitter.
                var shape = m_ParticlesRubble.shape;
                shape.mesh = m_MainMesh.mesh;
                m_ParticlesRubble.Play();
            }

            CameraShaker.instance.StartCamShake(ShakeType.FallingRockComeLoose, this.gameObject);

            if (m_IsGiantScaryBoulderOfDeath)
            {
                // Stored so that Deactivate can stop this looping roll sound.
                m_SoundEventBoulderStartedRolling = SoundManager.Instance.PlayEvent("event:/FX/Enviro/BoulderRolls", this.transform);
                CameraShaker.instance.StartCamShake(ShakeType.GiantBoulderRolling, this.gameObject);
            }
        }
    }

    /// <summary>
    /// Meant to be called by an animation event. Disabling the animator stops it from driving the
    /// transform, so the rigidbody can move the object.
    /// </summary>
    public void AnimTrig_SwitchControlToPhysics()
    {

        if (m_HasAnimator)
        {
            m_Animator.enabled = false;
        }
        else
        {
            Debug.LogWarning("Something weird going on - we are calling a function that should be called by the animation only, yet there is no animator present. On collapser " + name);
        }
        FallUsingPhysics();
    }

    private void FallUsingPhysics()
    {
        // Waking the body makes the simulation move it at once rather than leaving it asleep where
        // it hangs.
        m_RigidBody.isKinematic = false;
        m_RigidBody.WakeUp();
        StartCoroutine("CR_FallingChecks");
    }

    /// <summary>
    /// While the body is awake, this stores the velocity and time at the end of each frame, so the
    /// physics callbacks compare against the previous frame. The loop ends when the body sleeps or
    /// the flag is cleared, and it then zeroes the stored velocity.
    /// </summary>
    private IEnumerator CR_FallingChecks()
    {
        m_PerformingFallingChecks = true;
        while (m_RigidBody.IsAwake() && m_PerformingFallingChecks)
        {
            m_VelocityLastFrame = m_RigidBody.velocity;
            m_LastTimeVelocityRecorded = Time.time;
            yield return new WaitForEndOfFrame();
        }
        m_PerformingFallingChecks = false;
        m_VelocityLastFrame.x = 0;
        m_VelocityLastFrame.y = 0;
    }

    /// <summary>
    /// Being hit by an avalanche also sets the collapse off.
    /// </summary>
    protected override void OnHitByAvalanche(GameObject avalancheParticleSys)
    {
        base.OnHitByAvalanche(avalancheParticleSys);
        PerformTriggeredAction();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        if(m_IsGiantScaryBoulderOfDeath)
        {
            // The roll sound is faded out rather than cut off.
            SoundManager.Instance.StopEvent(m_SoundEventBoulderStartedRolling, true);
        }
    }

    /// <summary>
    /// Returns the collapser to its untriggered, kinematic state so it can be triggered again. The
    /// coroutines are stopped by name, which only works because they were started by name.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        m_StartedCollapsing = false;
        m_RigidBody.isKinematic = true;
        m_PerformingFallingChecks = false;
        m_VelocityLastFrame.x = 0;
        m_VelocityLastFrame.y = 0;
        StopCoroutine("CR_CollisionImpactWithDestructible");
        StopCoroutine("CR_CheckIfDestructibleCrushed");
        StopCoroutine("CR_FallingChecks");

        if (m_ParticlesRubble != null)
        {
            m_ParticlesRubble.Stop();
            m_ParticlesRubble.Clear();
            m_ParticlesRubble.time = 0;
        }

        if (m_HasAnimator)
        {
            m_Animator.enabled = true;
            // "NoMotion" rewinds the animated pose, which the collapse animation had moved.
            m_Animator.Play("NoMotion");
        }
    }

    public override bool IsCurrentlyInMotion()
    {
        // True from the moment of triggering for as long as the rigidbody is not sleeping.
        if (m_StartedCollapsing && !m_RigidBody.IsSleeping())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public float GetMovementSpeed()
    {
        // Returns the actual speed rather than the squared speed used by the checks above.
        return m_RigidBody.velocity.magnitude;
    }

    public void SendEventCollapserTriggered()
    {
        if (OnCollapserTriggered != null)
        {
            OnCollapserTriggered();
        }
    }

}
