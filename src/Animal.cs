/*
 * Runs an animal's per-frame state machine on top of LivingThing. Each Update picks a resting,
 * sliding, airborne or falling state from ground contact, motion and speed. ChangeBehaviourState
 * maps each accepted transition to an Animator cross-fade and, for some states, a voice line.
 * Every voice line goes through the single handle m_SoundEventAnimalVoice, so starting one stops
 * the one tracked before it. When the animal lies still but tilted, a coroutine hops and rotates
 * it upright and then returns control to state selection. Capture, heat, avalanche, kill and reset
 * hooks add sounds, physics toggles and attack-zone enabling to the base behaviour.
 */
using System.Collections;
using FMOD.Studio;
using UnityEngine;

public class Animal : LivingThing
{
    /// <summary>
    /// Handle to the voice event currently tracked for this animal. Each method that starts a voice
    /// line stops this handle first and then overwrites it, so lines don't overlap.
    /// </summary>
    protected EventInstance m_SoundEventAnimalVoice;

    // name
    protected string m_SoundEventNameIdle = "event:/FX/Goat/Idle";
    protected string m_SoundEventNameDazed = "event:/FX/Goat/Dazed";
    protected string m_SoundEventNameFalling = "event:/FX/Goat/Falls";
    protected string m_SoundEventNameDies = "event:/FX/Goat/Dies";
    protected string m_SoundEventNameGrappled = "event:/FX/Goat/Grappled";
    protected string m_SoundEventNameBurnt = "event:/FX/Goat/Burnt";
    protected string m_SoundEventNameKicked = "event:/FX/Goat/Kicked";
    protected string m_SoundEventNameGetBackUp = "event:/FX/Goat/GetBackUpright";
    protected string m_SoundEventNameFallsOutLevel = "event:/FX/Goat/FallOutLevel";

    /// <summary>
    /// Time.time after which the next idle sound check passes. It starts at 0, so the first Idle
    /// frame passes at once.
    /// </summary>
    private float m_TimeToNextPlayIdle = 0f;
    /// <summary>
    /// Idle sounds stay silent until AllowAnimalToMakeIdleSounds(true) is called, but the idle
    /// timer keeps advancing either way.
    /// </summary>
    private bool m_AllowedToMakeIdleSounds = false;

    [HideInInspector] public bool m_ShowDebugInfoForThisAnimal;

    [SerializeField] protected Animator m_Animator;
    [SerializeField] protected Collider2D m_AttackZoneTriggerCollider;
    /// <summary>
    /// Seconds CR_GetBackUpright waits in GettingBackUp before it plays the get-up sound and starts
    /// hopping.
    /// </summary>
    [SerializeField] private float m_DelayBeforeGettingBackUpright = 1f;
    [SerializeField] private float m_HopImpulseForceToGetBackOnFeet = 500.0f; // when we are upside down we play some anims and hop a little to right ourselves. This is FORCE to apply to hop
    [SerializeField] private float m_RotationSpeedOnGettingBackUp = 1f; //  rate at which to spin when getting the animal back up the correct way
    [SerializeField] private float m_FractionOfUpNeededToBeUpright = 0.8f; // when got animal up to this point, it has stopped spinning (Dot product)

    [SerializeField] private float m_MinTimeBetweenIdleSound = 4.5f; //  how often to make 'idle' sounds
    [SerializeField] private float m_MaxTimeBetweenIdleSound = 8.0f;

    /// <summary>
    /// Compared in squared form against velocity.sqrMagnitude, so no square root is taken each
    /// frame.
    /// </summary>
    [SerializeField] private float m_SpeedInAirAtWhichConsideredFalling = 15.0f; // if animal is travelling faster than this then animal is considered to be falling, not just airborne

    protected override void Awake()
    {
        base.Awake();
        Util.WarnIfObjectNull(() => m_Animator);
        
        // Replaces the placeholder set in LivingThing, so impact grunts use the kicked event.
        m_SoundNameCollisionImpactGrunt = "event:/FX/Goat/Kicked";
    }

    protected override void Update()
    {
        base.Update();

        if (m_ShowDebugInfoForThisAnimal)
        {
            DebugHud.instance.AddDebugTextLineUpdate(name + ": behaviour is: " + m_Behaviour);
        }
        if (m_ShowDebugInfoForThisAnimal)
        {
            DebugHud.instance.AddDebugTextLineUpdate("m_TouchingGround: " + m_TouchingGround);
        }

        // Only passive states are re-picked every frame. States such as Hopping, Attacking, Dazed
        // or GettingBackUp are left alone until the coroutine that set them hands control back.
        switch (m_Behaviour)
        {
            case BehaviourState.None:
            case BehaviourState.Idle:
            case BehaviourState.Sliding:
            case BehaviourState.Airborne:
            case BehaviourState.Falling:
                UpdateToMostAppropriateNormalState();
                break;
        }

        // Reads m_Behaviour again, so a state chosen by the switch above takes effect in the same
        // frame. Only Idle has per-frame work here.
        switch (m_Behaviour)
        {
            case BehaviourState.Idle:
                UpdateIdleBehaviour();
                break;
            case BehaviourState.Sliding:
                break;
            case BehaviourState.Airborne:
                break;
            case BehaviourState.Falling:
                break;                
        }
    }

    /// <summary>
    /// The old state is saved before the base call overwrites it; the Airborne case needs it.
    /// Animations and sounds run only when the base accepts the change: the state must differ and
    /// the animal must not be dead (moving to None is still allowed). Requesting the same state
    /// every frame therefore does not restart the animation.
    /// </summary>
    protected override bool ChangeBehaviourState(BehaviourState newState)
    {
        var oldBehaviourState = m_Behaviour;

        if (base.ChangeBehaviourState(newState))
        {
            switch (newState)
            {
                // None shares the Idle animation. ReturnToNormalBehaviour sets None, and the next
                // Update re-picks a concrete state from it.
                case BehaviourState.None:
                case BehaviourState.Idle:
                    m_Animator.CrossFade("Idle", 0.3f);
                    break;
                case BehaviourState.Sliding:
                    m_Animator.CrossFade("Sliding", 0.3f);
                    break;
                case BehaviourState.Airborne:
                    if (oldBehaviourState != BehaviourState.GettingBackUp) // blending into airborne while in getting up animation looks odd
                    {
                        m_Animator.CrossFade("Airborne", 0.2f);
                    }
                    break;
                case BehaviourState.Hopping:
                    m_Animator.CrossFade("Hop", 0.15f);
                    break;
                case BehaviourState.GettingBackUp:
                    break;
                case BehaviourState.Falling:
                    SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
                    m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameFalling, transform);

                    m_Animator.CrossFade("Falling", 0.15f);
                    break;
                case BehaviourState.Attacking:
                    // Play starts the attack clip at once instead of blending into it. Dead uses
                    // Play the same way below.
                    m_Animator.Play("Attack");
                    break;
                case BehaviourState.DealingWithCapturedPrey:
                    m_Animator.CrossFade("DealWithCapturedPrey", 0.25f);
                    break;
                case BehaviourState.HangingOntoSwinger:
                    m_Animator.CrossFade("HangingOntoSwinger", 0.2f);
                    break;
                case BehaviourState.Dazed:
                    SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
                    m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameDazed, transform);

                    m_Animator.CrossFade("Dazed", 0.1f);
                    break;
                case BehaviourState.FlyingFromImpact:
                    SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
                    m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameKicked, transform);

                    m_Animator.CrossFade("Falling", 0.05f);
                    break;
                case BehaviourState.Dead:
                    m_Animator.Play("Killed");
                    break;
            }

            return true;
        }
        return false;
    }

    public override void GrappleConnected(GrappleScript grapple)
    {
        base.GrappleConnected(grapple);

        // A dead animal gets no grappled sound.
        if (m_Behaviour != BehaviourState.Dead)
        {
            SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
            m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameGrappled, transform);
        }
    }

    public override void OnHotAreaEntered(float heatTransferRate)
    {
        // Plays the burnt line on every entry, whatever the state. OnHotAreaLeft stops whichever
        // voice event is tracked at that moment.
        base.OnHotAreaEntered(heatTransferRate);

        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
        m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameBurnt, transform);
    }

    public override void OnHotAreaLeft()
    {
        base.OnHotAreaLeft();
        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, true);
    }

    /// <summary>
    /// Picks the passive state from physics. Example with the default 15: in the air and moving at
    /// speed 16 gives 256 &gt; 225, so Falling; at speed 10 it gives 100 &lt; 225, so Airborne.
    /// Moving on the ground gives Sliding. When still, a dot of up with world up below 0.8 (a tilt
    /// of about 37 degrees or more) starts the get-up coroutine; otherwise the state is Idle. An
    /// animal that is not alive is sent to Dead.
    /// </summary>
    protected override void UpdateToMostAppropriateNormalState()
    {
        if (m_Alive)
        {
            if (m_TouchingGround == false && IsCurrentlyInMotion())
            {
                if (m_RigidBody.velocity.sqrMagnitude > m_SpeedInAirAtWhichConsideredFalling * m_SpeedInAirAtWhichConsideredFalling)
                {
                    ChangeBehaviourState(BehaviourState.Falling);
                }
                else
                {
                    ChangeBehaviourState(BehaviourState.Airborne);
                }
            }
            else if (IsCurrentlyInMotion())
            {
                ChangeBehaviourState(BehaviourState.Sliding);
            }
            else if (Vector3.Dot(m_RigidBody.transform.up, Vector3.up) < m_FractionOfUpNeededToBeUpright)
            {
                // The coroutine switches to GettingBackUp at once. That state is not re-picked by
                // Update, so the coroutine is not started again on the next frame.
                StartCoroutine("CR_GetBackUpright");
            }
            else
            {
                ChangeBehaviourState(BehaviourState.Idle);
            }
        }
        else
        {
            ChangeBehaviourState(BehaviourState.Dead);
        }
    }

    public void AllowAnimalToMakeIdleSounds(bool allow)
    {
        m_AllowedToMakeIdleSounds = allow;
    }

    protected virtual void UpdateIdleBehaviour()
    {
        // The timer is re-armed with a random delay on every expiry, even while sounds are
        // disallowed. Example with defaults: an expiry at Time.time 10 sets the next one between
        // 14.5 and 18.
        if (Time.time > m_TimeToNextPlayIdle)
        {
            m_TimeToNextPlayIdle = Time.time + Util.Random(m_MinTimeBetweenIdleSound, m_MaxTimeBetweenIdleSound);

            if (m_AllowedToMakeIdleSounds)
            {
                SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
                m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameIdle, transform);
            }
        }
    }

    /// <summary>
    /// Runs only while the state stays GettingBackUp. It waits, plays the get-up line and zeroes
    /// the local Y euler angle. Then, each frame, it hops when at rest (at most once per second)
    /// and rotates toward upright, until up is within the upright fraction. If another path changes
    /// the state, the loop ends without re-picking a state.
    /// </summary>
    protected IEnumerator CR_GetBackUpright()
    {
        var timeNextAllowedToJump = 0f;
        var gotBackUpSuccessfully = false;

        ChangeBehaviourState(BehaviourState.GettingBackUp);

        yield return new WaitForSeconds(m_DelayBeforeGettingBackUpright);

        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
        m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameGetBackUp, transform);

        // reset the rotation around remaining axis
        var rotationReset = transform.localRotation.eulerAngles;
        // Clears the Y euler component, so only the X and Z parts of the tilt remain for the slerp
        // below.
        rotationReset.y = 0f;
        transform.localRotation = Quaternion.Euler(rotationReset);

        while (!gotBackUpSuccessfully)
        {
            // if no longer getting back up, abandon this state
            if (m_Behaviour != BehaviourState.GettingBackUp)
            {
                break;
            }

            // Uses the same threshold that started the coroutine. Once it is passed, the loop ends
            // and the state is re-picked.
            if (Vector3.Dot(m_RigidBody.transform.up, Vector3.up) > m_FractionOfUpNeededToBeUpright)
            {
                gotBackUpSuccessfully = true;
                break;
            }

            // timeNextAllowedToJump starts at 0, so the first hop can come on the first pass once
            // the body is at rest.
            if (IsCurrentlyInMotion() == false && Time.time > timeNextAllowedToJump)
            {
                var hopLiftOffVector = Vector3.up * m_HopImpulseForceToGetBackOnFeet;
                m_RigidBody.AddForce(hopLiftOffVector, ForceMode2D.Impulse);
                timeNextAllowedToJump = Time.time + 1f;

                m_Animator.Play("GetBackUpright");
            }

            if (m_ShowDebugInfoForThisAnimal)
            {
                DebugHud.instance.AddDebugTextLineUpdate(name + ": current rotation: " + transform.rotation);
            }

            // Builds the rotation that carries the current forward onto world forward.
            // transform.rotation moves toward it by a fraction Time.deltaTime * speed each frame;
            // with speed 1 at 60 fps that is about 1/60 of the remaining way.
            var targetRotation = Quaternion.FromToRotation(m_RigidBody.transform.forward, Vector3.forward);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * m_RotationSpeedOnGettingBackUp);

            if (m_ShowDebugInfoForThisAnimal)
            {
                DebugHud.instance.AddDebugTextLineUpdate(name + ": targetRotation: " + targetRotation);
            }

            if (m_ShowDebugInfoForThisAnimal)
            {
                DebugHud.instance.AddDebugTextLineUpdate(name + ": m_RigidBody.transform.forward: " + m_RigidBody.transform.forward);
            }

            if (m_ShowDebugInfoForThisAnimal)
            {
                DebugHud.instance.AddDebugTextLineUpdate(name + ": Vector3.forward: " + Vector3.forward);
            }

            if (m_ShowDebugInfoForThisAnimal)
            {
                DebugHud.instance.AddDebugTextLineUpdate("m_RotationSpeedOnGettingBackUp: " + m_RotationSpeedOnGettingBackUp);
            }

            // One step per rendered frame.
            yield return new WaitForEndOfFrame();
        }

        // Only a successful get-up re-picks the state. An interrupted loop leaves the state that
        // interrupted it in place.
        if (gotBackUpSuccessfully)
        {
            UpdateToMostAppropriateNormalState();
        }
    }

    public override void ApplyImpulseForce(Vector2 sourcePosition, float impulseForce, float angularVelocityToApply)
    {
        base.ApplyImpulseForce(sourcePosition, impulseForce, angularVelocityToApply);
    }

    protected override void OnHitByAvalanche(GameObject avalancheParticle)
    {
        base.OnHitByAvalanche(avalancheParticle);

        // An avalanche kills only an animal that is neither Dead nor None.
        if (m_Behaviour != BehaviourState.Dead && m_Behaviour != BehaviourState.None)
        {
            Kill(CauseOfDeath.Avalanche);
        }
    }

    public override void CaughtByAnimal(Animal animal)
    {
        base.CaughtByAnimal(animal);

        // Physics is switched off while another animal holds this one and switched back on in
        // ReleasedByAnimal.
        m_RigidBody.simulated = false;
    }

    public override void ReleasedByAnimal()
    {
        base.ReleasedByAnimal();

        m_RigidBody.simulated = true;
    }

    /// <summary>
    /// Empty hooks for captor subclasses. LivingThing calls OnSwingerHittingSurfaceHard on the
    /// animal that caught it.
    /// </summary>
    public virtual void OnPreyConnectingGrappleWhilstCaptured()
    {
    }

    public virtual void OnPreyBeingStolenByOtherAnimal(Animal stealer)
    {
    }

    public virtual void OnSwingerBeingStolenByOtherAnimal(Animal stealer)
    {
    }

    public virtual void OnSwingerHittingSurfaceHard()
    {
    }

    public override void Kill(CauseOfDeath causeOfDeath)
    {
        base.Kill(causeOfDeath);

        // Stops the tracked voice, then plays either the fall-out-of-level line or the ordinary
        // death line in its place.
        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);

        if (causeOfDeath != CauseOfDeath.FellOutOfLevel)
        {
            m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameDies, transform);
        }
        else
        {
            m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameFallsOutLevel, transform);
            Debug.Log("falling out level, playing: " + m_SoundEventNameFallsOutLevel);
        }

        
        // Disabling the attack trigger means a dead animal raises no more attack-zone events.
        // Reset turns it back on.
        m_AttackZoneTriggerCollider.enabled = false;
    }

    protected override void Reset()
    {
        base.Reset();

        // Pairs with the disable in Kill.
        m_AttackZoneTriggerCollider.enabled = true;
    }
}
