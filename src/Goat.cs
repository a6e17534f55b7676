/*
 * Makes a goat that hops left and right at random intervals while idle, and kicks physical objects
 * that enter its attack trigger. Hopping hangs off Animal's per-frame UpdateIdleBehaviour. A kick
 * runs a coroutine that holds the Attacking state, plays impact particles, pushes the object,
 * plays an angry line and then returns to normal behaviour. Both coroutines re-check m_Behaviour
 * after each wait, because capture, damage or death can change it while they sleep. A static
 * collapser event delays the next hop.
 */
using System.Collections;
using UnityEngine;

public class Goat : Animal
{
    /// <summary>
    /// Flipped on every hop together with SwapDirection, so hops alternate direction.
    /// </summary>
    bool m_FacingRight = false;
    /// <summary>
    /// Length of the hop clip, read in Awake. CR_Hop uses it to wait out the rest of the animation
    /// after lift-off.
    /// </summary>
    float m_HopAnimDuration = 0f;
    ParticleSystem m_ParticlesKickImpact;
    /// <summary>
    /// Time.time after which the next hop may start. HandleEventCollapserTriggered pushes it later.
    /// </summary>
    private float m_TimeToNextPlayIdleInteruption = 1f;

    [SerializeField] private float m_DelayBeforeKickHasImpact = 0.02f;
    [SerializeField] private float m_TimeToPlayReactionFor = 1f;

    [SerializeField] private ParticleSystem m_Prefab_ParticleSystemKickImpact;

    [SerializeField] private float m_TimeBetweenMovementsMin = 2f; // how infrequently the goat may hop around the level
    [SerializeField] private float m_TimeBetweenMovementsMax = 4f;
    [SerializeField] private float m_HopStrength = 300;
    [SerializeField] private float m_HopVelocityFactorXMin = 0.1f;
    [SerializeField] private float m_HopVelocityFactorXMax = 0.2f;
    [SerializeField] private float m_ForceToKickAt = 20.0f;
    [SerializeField] private float m_AngularVelocityToApplyOnKick = 400.0f;

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_Prefab_ParticleSystemKickImpact);
        // The particles are parented to the rigidbody's transform, so they follow the goat. Each
        // kick repositions them.
        m_ParticlesKickImpact = Instantiate(m_Prefab_ParticleSystemKickImpact, m_RigidBody.transform);
        m_HopAnimDuration = Util.GetAnimationClipLength(m_Animator, "GoatAmature|Hop");
    }

    protected override void Start()
    {
        base.Start();

        // Subscribed in Start and removed in OnDestroy, so the static event stops holding a
        // reference to a destroyed goat.
        Collapser.OnCollapserTriggered += HandleEventCollapserTriggered;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Collapser.OnCollapserTriggered -= HandleEventCollapserTriggered;
    }

    protected override void ImpactWithSurface(float collisionEnergyFactor, bool collidedWithStaticSurface)
    {
        base.ImpactWithSurface(collisionEnergyFactor, collidedWithStaticSurface);

        if (m_ShowDebugInfoForThisAnimal)
        {
            Debug.Log(name + ": collisionEnergyFactor: " + collisionEnergyFactor);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only Idle, Airborne and Falling goats kick. The other collider must be named
        // Collision_Main or Collision_Dead, its parent must carry a PhysicalObject that is not
        // already caught, and the parent must not be a Collapser.
        if (m_Behaviour == BehaviourState.Idle ||
            m_Behaviour == BehaviourState.Airborne ||
            m_Behaviour == BehaviourState.Falling)
        {
            switch (other.name)
            {
                case "Collision_Main":
                case "Collision_Dead":
                    var physicalObject = other.transform.parent.GetComponent<PhysicalObject>();
                    if (physicalObject != default(PhysicalObject) && physicalObject.m_CaughtByAnimal == false)
                    {
                        var collapser = other.transform.parent.GetComponent<Collapser>();
                        if (collapser == default(Collapser)) // collapsers are not kicked
                        {
                            Kick(physicalObject);
                        }
                    }
                break;
            }
        }
        else
        {
            // Toggling the trigger off and on in any other state makes it report an object that is
            // still overlapping again later, so the object can be kicked once the goat is back in
            // a kicking state.
            m_AttackZoneTriggerCollider.enabled = false;
            m_AttackZoneTriggerCollider.enabled = true;
        }
    }

    private void Kick(PhysicalObject objectKicked)
    {
        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
        
        // A one-shot sound not stored in the voice handle, so later voice lines do not cut it off.
        SoundManager.Instance.PlayOneShotSound("event:/FX/Goat/Kick", transform);

        StartCoroutine("CR_KickAndReturnToNormalState", objectKicked);
    }

    protected override void UpdateIdleBehaviour()
    {
        base.UpdateIdleBehaviour();

        // Example: if Idle was entered at 20 with the default minimum of 2, the earliest hop is
        // after 22. The next one is then a random 2 to 4 seconds later.
        if (Time.time > (m_TimeLastChangedState + m_TimeBetweenMovementsMin) && Time.time > m_TimeToNextPlayIdleInteruption)
        {
            StartCoroutine("CR_Hop");

            m_TimeToNextPlayIdleInteruption = Time.time + Util.Random(m_TimeBetweenMovementsMin, m_TimeBetweenMovementsMax);
        }
    }

    IEnumerator CR_Hop()
    {
        ChangeBehaviourState(BehaviourState.Hopping);

        var timeBeforeLiftOff = 0.48f; // this is where in the animation the goat actually leaves the ground. Will need to change it if animation changes

        yield return new WaitForSeconds(timeBeforeLiftOff);

        if (m_Behaviour == BehaviourState.Hopping)
        {
            // The horizontal factor is negated when turning left. With strength 300 and a factor
            // of 0.15, the impulse is (45, 300) or (-45, 300).
            var hopDirectionX = Util.Random(m_HopVelocityFactorXMin, m_HopVelocityFactorXMax);
            if (m_FacingRight)
            {
                SwapDirection();
                hopDirectionX = -hopDirectionX;
                m_FacingRight = false;
            }
            else
            {
                SwapDirection();
                m_FacingRight = true;
            }

            var hopVelocity = m_HopStrength * (new Vector3(hopDirectionX, 1, 0));
            m_RigidBody.AddForce(hopVelocity, ForceMode2D.Impulse);

            yield return new WaitForSeconds(m_HopAnimDuration - timeBeforeLiftOff);

            // Re-picks a state only if still hopping after the wait.
            if (m_Behaviour == BehaviourState.Hopping) // might not have been hopping after this wait - e.g. might have been captured by player instead...
            {
                UpdateToMostAppropriateNormalState();
            }
        }
    }

    IEnumerator CR_KickAndReturnToNormalState(PhysicalObject objectKicked)
    {
        ChangeBehaviourState(BehaviourState.Attacking);

        // The trigger stays off during the attack, so the same or another object can't start a
        // second kick.
        m_AttackZoneTriggerCollider.enabled = false;

        // move particles somewhere between goat and object being kicked
        m_ParticlesKickImpact.transform.position = (objectKicked.transform.position - m_RigidBody.transform.position) * 0.5f + m_RigidBody.transform.position;
        m_ParticlesKickImpact.Play();

        yield return new WaitForSeconds(m_DelayBeforeKickHasImpact);

        if (m_Behaviour == BehaviourState.Attacking)
        {
            // object getting hit like the goat has kicked it
            objectKicked.ApplyImpulseForce(m_RigidBody.position, m_ForceToKickAt, m_AngularVelocityToApplyOnKick);

            yield return new WaitForSeconds(0.2f);

            SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
            m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent("event:/FX/Goat/Angry", transform);

            yield return new WaitForSeconds(m_TimeToPlayReactionFor);
        }

        // maybe this goat or object will have been killed during the coroutine, so need to check we should return to normal behaviour
        if (m_Behaviour == BehaviourState.Attacking)
        {
            ReturnToNormalBehaviour();
        }
        // Turns the trigger back on unless the goat is dead, keeping the disable done in
        // Animal.Kill.
        if (m_Behaviour != BehaviourState.Dead)
        {
            m_AttackZoneTriggerCollider.enabled = true;
        }
    }

    public override void Kill(CauseOfDeath causeOfDeath)
    {
        base.Kill(causeOfDeath);
    }

    protected override void Reset()
    {
        base.Reset();

        // Stops, clears and rewinds the kick particles so a reset goat shows no leftover burst.
        m_ParticlesKickImpact.Stop();
        m_ParticlesKickImpact.Clear();
        m_ParticlesKickImpact.time = 0f;
    }

    private void HandleEventCollapserTriggered()
    {
        // The delay is added rather than assigned, so several collapsers in a row stack their
        // delays.
        m_TimeToNextPlayIdleInteruption += m_TimeToAvoidHoppingAfterCollapserTriggered;
    }

    [SerializeField] float m_TimeToAvoidHoppingAfterCollapserTriggered = 5.0f;
}
