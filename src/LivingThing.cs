/*
 * Adds a behaviour state and an injury model to a destructible physics object. Impacts with static
 * surfaces above one energy threshold play a grunt whose velocity parameter follows the energy.
 * Impacts above a higher threshold daze the creature, and a second daze-level hit while dazed
 * kills it. ChangeBehaviourState is the gate for state changes: it ignores repeats, blocks
 * everything except None once Dead, and stamps the time of the change. Kill, Reset and impulse
 * reactions stop or start named coroutines and rely on ReturnToNormalBehaviour setting None so the
 * subclass picks a fresh state.
 */
using System.Collections;
using FMOD.Studio;
using UnityEngine;

public class LivingThing : PhysicalDestructible
{
    /// <summary>
    /// Dazed particle instance created in Awake under m_ParticlesDazedPosition.
    /// </summary>
    ParticleSystem m_ParticleSystemDazed;

    [SerializeField] private ParticleSystem m_ParticlePrefabDazed;
    [SerializeField] private Transform m_ParticlesDazedPosition;
    [SerializeField] private float m_DazedTimeAfterImpact = 1.5f;

    /// <summary>
    /// Subclasses assign their own event path in Awake, as Animal does.
    /// </summary>
    protected string m_SoundNameCollisionImpactGrunt = "living thing class spawned incorrectly";

    // when we're hit hard on surface we become 'Dazed' and playing particles while die if we hit again while dazed. Otherwise spin and carry on..
    [SerializeField] private float m_AngularVelocityFromHittingSurfaceHard = 250.0f;
    [SerializeField] private float m_WaitBeforeApplyingSpinOnHardImpact = 0.15f;
    [SerializeField] private float m_AngularVelocityFromHittingHazard = 400.0f;
    [SerializeField] private float m_AvalancheDownwardKnockoffForceMag = 3.0f;
    [SerializeField] protected float m_CollisionEnergyMinToCauseInjury = 10.0f; //Y velocity in landing needed to play 'hit' sound
    [SerializeField] protected float m_CollisionEnergyNeededToDaze = 27.0f; //Y velocity in landing to cause daze
    [SerializeField] protected float m_CollisionEnergyThatCausesCatToDrop = 20.0f; // collision energy at which a swinging captive makes its captor let go

    /// <summary>
    /// Changed through ChangeBehaviourState, apart from the direct write in ResetState.
    /// </summary>
    public BehaviourState m_Behaviour { get; private set; }
    /// <summary>
    /// Set on every accepted state change. Goat uses it to hold off hopping just after one.
    /// </summary>
    public float m_TimeLastChangedState { get; protected set; }

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_ParticlePrefabDazed);
        Util.WarnIfObjectNull(() => m_ParticlesDazedPosition);
        m_ParticleSystemDazed = Instantiate(m_ParticlePrefabDazed, m_ParticlesDazedPosition);
    }

    protected override void ImpactWithSurface(float collisionEnergy, bool collidedWithStaticSurface)
    {
        base.ImpactWithSurface(collisionEnergy, collidedWithStaticSurface);

        // if hit hard, from a static pillar/tower/platform, then this could be an injury
        if (m_Behaviour != BehaviourState.Dead &&
            m_Behaviour != BehaviourState.None &&
            collidedWithStaticSurface)
        {
            // Example with defaults: energy 25 only plays the injury grunt (above 10, not above
            // 27). Energy 30 dazes, or kills if already dazed, and also plays the grunt, since it
            // passes both checks.
            if (collisionEnergy > m_CollisionEnergyNeededToDaze)
            {
                Debug.Log("Object: " + name + " impact with surface with collision energy: " + collisionEnergy + ", which is enough to cause daze : " + m_CollisionEnergyNeededToDaze );
                if (m_Behaviour == BehaviourState.Dazed)
                {
                    Kill(CauseOfDeath.HitSurfaceHardWhenDazed);
                }
                else
                {                    
                    ImpactWithSurfaceHardEnoughToDaze();
                }
            }

            if (collisionEnergy > m_CollisionEnergyMinToCauseInjury)
            {
                InjuryFromImpact(collisionEnergy);
            }
        }
    }

    protected virtual void InjuryFromImpact(float collisionEnergy)
    {
        // A swinging captive hit above 20 tells its captor through OnSwingerHittingSurfaceHard
        // before the grunt plays.
        if (collisionEnergy > m_CollisionEnergyThatCausesCatToDrop)
        {
            if (m_Behaviour == BehaviourState.CaughtByAnimalAndSwinging)
            {
                m_AnimalThatHasCaughtMe.OnSwingerHittingSurfaceHard();
            }
        }

        var injurySoundFactor = GetCollisionEnergySoundFactor(collisionEnergy);

        // This event is not stored in the voice handle; its velocity parameter is set straight
        // after it starts.
        var soundEvent = SoundManager.Instance.PlayEvent(m_SoundNameCollisionImpactGrunt, transform);
        var parameter = new SoundManagerParameter("velocity", injurySoundFactor);
        SoundManager.Instance.UpdateEventParameter(soundEvent, parameter);
    }

    protected virtual void ImpactWithSurfaceHardEnoughToDaze()
    {
        // Stop then start restarts the daze, so each new hard hit gives a full daze period again.
        StopCoroutine("CR_MakeDazed");
        StartCoroutine("CR_MakeDazed");
    }

    protected override void ImpactWithEnoughEnergyToDestroy()
    {
        // only kill things if they're touching the ground. eg if a cat is swinging and an object it has
        // hanging on to an object hits at great speed it shouldn't die
        if (m_TouchingGround)
        {
            base.ImpactWithEnoughEnergyToDestroy();
        }
    }

    IEnumerator CR_MakeDazed()
    {
        ChangeBehaviourState(BehaviourState.Dazed);
        m_ParticleSystemDazed.Play();
        yield return new WaitForSeconds(m_WaitBeforeApplyingSpinOnHardImpact);

        // Spin direction follows the sign of horizontal velocity; a velocity of exactly zero spins
        // negative.
        if (m_RigidBody.velocity.x > 0.0f)
        {
            m_RigidBody.angularVelocity = m_AngularVelocityFromHittingSurfaceHard;
        }
        else
        {
            m_RigidBody.angularVelocity = -m_AngularVelocityFromHittingSurfaceHard;
        }

        yield return new WaitForSeconds(m_DazedTimeAfterImpact);
        // Particles fade out rather than vanishing, then the state returns to None for the
        // subclass to re-pick.
        StopDazedEffects(true);
        ReturnToNormalBehaviour();
    }

    protected virtual void StopDazedEffects(bool fadeAway)
    {
        m_ParticleSystemDazed.Stop();
        // On fade the particles and time are kept so the effect can wind down; a hard stop clears
        // and rewinds it.
        if (!fadeAway)
        {
            m_ParticleSystemDazed.Clear();
            m_ParticleSystemDazed.time = 0f;
        }
    }

    protected virtual bool ChangeBehaviourState(BehaviourState newState)
    {
        // Once Dead, only None is accepted; Reset goes through ResetState to revive. A request for
        // the current state returns false, and callers use that to skip animations and sounds.
        if (m_Behaviour == BehaviourState.Dead && newState != BehaviourState.None) // we're dead. ignore other stuff
        {
            Debug.Log("Trying to set state to " + newState + " but living thing: " + name + ", id: " + GetInstanceID() + " is actually dead. Doing nothing");
            return false;
        }

        if (newState != m_Behaviour)
        {
            m_Behaviour = newState;
            m_TimeLastChangedState = Time.time;
            return true;
        }
        return false;
    }

    public override void CaughtByAnimal(Animal animal)
    {
        base.CaughtByAnimal(animal);
        ChangeBehaviourState(BehaviourState.CaughtByAnimal);
    }

    public override void ReleasedByAnimal()
    {
        base.ReleasedByAnimal();

        ReturnToNormalBehaviour();
    }

    protected void SwapDirection()
    {
        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    public override void Kill(CauseOfDeath causeOfDeath)
    {
        base.Kill(causeOfDeath);

        // None is the one state Dead still accepts, so a daze coroutine left running would move
        // the corpse back to None when it ends.
        StopCoroutine("CR_MakeDazed");

        StopDazedEffects(false);

        ChangeBehaviourState(BehaviourState.Dead);

        switch (causeOfDeath)
        {
            case CauseOfDeath.HitSurfaceHard:
                m_RigidBody.velocity = new Vector3(0, 0);
                m_RigidBody.angularVelocity = 0;
                break;
            case CauseOfDeath.HitSurfaceHardWhenDazed:
                break;
            case CauseOfDeath.DeathZone:
                // Spins at the hazard rate in the direction it was already turning; zero angular
                // velocity gives a negative spin.
                if (m_RigidBody.angularVelocity > 0.0f )
                {
                    m_RigidBody.angularVelocity = m_AngularVelocityFromHittingHazard;
                }
                else
                {
                    m_RigidBody.angularVelocity = -m_AngularVelocityFromHittingHazard;
                }
                break;
            case CauseOfDeath.Crushed:
                break;
            case CauseOfDeath.HitHardByObject:
                if (m_RigidBody.angularVelocity > 0.0f)
                {
                    m_RigidBody.angularVelocity = m_AngularVelocityFromHittingHazard;
                }
                else
                {
                    m_RigidBody.angularVelocity = -m_AngularVelocityFromHittingHazard;
                }
                break;
            case CauseOfDeath.Avalanche:
                // Downward impulse scaled by mass. For example, mass 1 with gravity (0, -9.81) and
                // factor 3 gives (0, -29.43).
                m_RigidBody.AddForce(m_RigidBody.mass *  Physics2D.gravity * m_AvalancheDownwardKnockoffForceMag, ForceMode2D.Impulse);
                break;
            case CauseOfDeath.Exploded:
                if (m_RigidBody.angularVelocity > 0.0f)
                {
                    m_RigidBody.angularVelocity = m_AngularVelocityFromHittingHazard;
                }
                else
                {
                    m_RigidBody.angularVelocity = -m_AngularVelocityFromHittingHazard;
                }
                break;
            case CauseOfDeath.SelfExploded:
                // do nothing with phsyics
                break;
            case CauseOfDeath.ExceededMaxTemperature:
                if (m_RigidBody.angularVelocity > 0.0f)
                {
                    m_RigidBody.angularVelocity = m_AngularVelocityFromHittingHazard;
                }
                else
                {
                    m_RigidBody.angularVelocity = -m_AngularVelocityFromHittingHazard;
                }
                break;
            default:
                break;
        }
    }

    protected virtual void ReturnToNormalBehaviour()
    {
        ChangeBehaviourState(BehaviourState.None);
    }

    protected virtual void ResetState()
    {
        // The direct write sets Idle even from Dead. Because Idle differs from None, the next call
        // is always accepted, stamps the time, and plays Animal's Idle cross-fade.
        m_Behaviour = BehaviourState.Idle;
        ReturnToNormalBehaviour();
    }

    protected virtual void UpdateToMostAppropriateNormalState()
    {
        ChangeBehaviourState(BehaviourState.Idle);
    }

    public override void ApplyImpulseForce(Vector2 sourcePosition, float impulseForce, float angularVelocityToApply)
    {
        base.ApplyImpulseForce(sourcePosition, impulseForce, angularVelocityToApply);

        // Earlier reaction coroutines are not stopped, so several can run at once. Each returns to
        // normal only if the state is still FlyingFromImpact when it wakes.
        StartCoroutine("CR_ReactionToHitWithForce");
    }

    IEnumerator CR_ReactionToHitWithForce()
    {
        // The captor is told before the state leaves CaughtByAnimalAndSwinging.
        if (m_Behaviour == BehaviourState.CaughtByAnimalAndSwinging)
        {
            m_AnimalThatHasCaughtMe.OnSwingerHittingSurfaceHard();
        }

        ChangeBehaviourState(BehaviourState.FlyingFromImpact);
        yield return new WaitForSeconds(1.0f);

        if (m_Behaviour == BehaviourState.FlyingFromImpact)
        {
            ReturnToNormalBehaviour();
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();
        // Ignored if already dead, like any other state change.
        ChangeBehaviourState(BehaviourState.Deactivated);
    }

    protected override void Reset()
    {
        base.Reset();

        // The daze is stopped before ResetState, so it can't later override the reset state.
        StopCoroutine("CR_MakeDazed");

        StopDazedEffects(false);

        ResetState();
    }
}
