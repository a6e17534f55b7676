using System.Collections;
using UnityEngine;

/// <summary>
/// A dynamic object driven by a 2D rigidbody. It turns collisions into surface impacts, tracks
/// ground contact, can be kicked, blown up, caught by animals, splashed by waterfalls and hit by
/// avalanches, and is reeled in while a grapple is attached to it.
/// </summary>
public class PhysicalObject : DynamicObject
{
    public Rigidbody2D m_RigidBody { get; private set; }
    public Collider2D m_ActiveCollider { get; protected set; }
    public bool m_TouchingGround { get; private set; }
    public bool m_CaughtByAnimal { get; private set; }
    /// <summary>
    /// Kept after release, since the player and living things still ask who had them.
    /// </summary>
    public Animal m_AnimalThatHasCaughtMe { get; private set; }

    /// <summary>
    /// The child collider named Collision_Main, found once in Awake because the player renames it
    /// later.
    /// </summary>
    protected Collider2D m_ColliderMain;
    protected ParticleSystem m_ParticleSystemSplashedInsideWaterfall;
    /// <summary>
    /// Sound played on hitting a surface. Subclasses set it in Awake; empty plays nothing.
    /// </summary>
    protected string m_SoundNameCollisionImpact = "";

    private bool m_InitiallyKinematic;
    private bool m_InitiallySimulated;
    private int m_NumSurfacesTouching;

    public float m_ReelInSpeedFactor = 1.0f;

    [SerializeField] private ParticleSystem m_ParticlePrefabSplashedInsideWaterfall;
    [SerializeField] private float m_MinCollisionEnergyForImpactSound = 2.0f;
    [SerializeField] private float m_CollisionEnergyForLoudestImpactSound = 30.0f;
    [SerializeField] private float m_SpeedBelowWhichConsideredStill = 0.1f;
    [SerializeField] private float m_AngularSpeedBelowWhichConsideredStill = 5.0f;

    protected override void Awake()
    {
        base.Awake();

        m_RigidBody = GetComponent<Rigidbody2D>();
        Util.WarnIfObjectNull(() => m_RigidBody);

        Transform colliderMainTransform = transform.Find(MechanicsController.PhysicalObjectPrimaryColliderName);
        if (colliderMainTransform != null)
        {
            m_ColliderMain = colliderMainTransform.GetComponent<Collider2D>();
        }
        Util.WarnIfObjectNull(() => m_ColliderMain);
        m_ActiveCollider = m_ColliderMain;

        if (m_RigidBody != null)
        {
            m_InitiallyKinematic = m_RigidBody.isKinematic;
            m_InitiallySimulated = m_RigidBody.simulated;
        }

        // Never left null: Kill and the ice shatter stop these particles without checking.
        if (m_ParticlePrefabSplashedInsideWaterfall != null)
        {
            m_ParticleSystemSplashedInsideWaterfall = Instantiate(m_ParticlePrefabSplashedInsideWaterfall, transform, false);
        }
        else
        {
            GameObject splashObject = new GameObject("ParticlesSplashedInsideWaterfall");
            splashObject.transform.SetParent(transform, false);
            m_ParticleSystemSplashedInsideWaterfall = splashObject.AddComponent<ParticleSystem>();
        }
        m_ParticleSystemSplashedInsideWaterfall.Stop();
    }

    #region Collisions

    protected virtual void OnCollisionEnter2D(Collision2D collisionInfo)
    {
        m_NumSurfacesTouching++;
        m_TouchingGround = true;

        // The impact speed is the collision energy. A surface counts as static when it has no body
        // of its own or that body is not simulated dynamically.
        float collisionEnergy = collisionInfo.relativeVelocity.magnitude;
        Rigidbody2D otherBody = collisionInfo.rigidbody;
        bool collidedWithStaticSurface = (otherBody == null || otherBody.isKinematic);

        ImpactWithSurface(collisionEnergy, collidedWithStaticSurface);
    }

    protected virtual void OnCollisionExit2D(Collision2D collisionInfo)
    {
        m_NumSurfacesTouching--;
        if (m_NumSurfacesTouching <= 0)
        {
            m_NumSurfacesTouching = 0;
            m_TouchingGround = false;
        }
    }

    protected virtual void ImpactWithSurface(float collisionEnergy, bool collidedWithStaticSurface)
    {
        if (collisionEnergy < m_MinCollisionEnergyForImpactSound)
        {
            return;
        }

        string soundName = GetImpactWithSurfaceSound();
        if (!string.IsNullOrEmpty(soundName))
        {
            FMOD.Studio.EventInstance soundEvent = SoundManager.Instance.PlayEvent(soundName, transform);
            SoundManagerParameter parameter = new SoundManagerParameter("velocity", GetCollisionEnergySoundFactor(collisionEnergy));
            SoundManager.Instance.UpdateEventParameter(soundEvent, parameter);
        }
    }

    protected virtual string GetImpactWithSurfaceSound()
    {
        return m_SoundNameCollisionImpact;
    }

    /// <summary>
    /// Collision energy mapped onto 0..1 for the sound's "velocity" parameter, 1 at or above the
    /// loudest-impact energy.
    /// </summary>
    protected float GetCollisionEnergySoundFactor(float collisionEnergy)
    {
        if (m_CollisionEnergyForLoudestImpactSound <= 0.0f)
        {
            return 1.0f;
        }
        return Mathf.Clamp01(collisionEnergy / m_CollisionEnergyForLoudestImpactSound);
    }

    private void OnParticleCollision(GameObject other)
    {
        // Only particles thrown by an avalanche knock things about.
        if (other.GetComponentInParent<Avalanche>() != null)
        {
            OnHitByAvalanche(other);
        }
    }

    protected virtual void OnHitByAvalanche(GameObject avalancheParticle)
    {
        if (m_CaughtByAnimal || m_RigidBody.isKinematic)
        {
            return;
        }

        // Wakes a resting body so the snow hitting it is felt by the physics at once.
        m_RigidBody.WakeUp();
    }

    #endregion

    #region Forces

    /// <summary>
    /// Pushes the object directly away from the source with the given impulse and spins it the way
    /// it is thrown.
    /// </summary>
    public virtual void ApplyImpulseForce(Vector2 sourcePosition, float impulseForce, float angularVelocityToApply)
    {
        Vector2 directionAway = m_RigidBody.position - sourcePosition;
        if (directionAway.sqrMagnitude < 0.0001f)
        {
            // Source on top of the object, so throw it straight up.
            directionAway = Vector2.up;
        }
        directionAway.Normalize();

        m_RigidBody.WakeUp();
        m_RigidBody.AddForce(directionAway * impulseForce, ForceMode2D.Impulse);

        // Thrown to the right it tumbles clockwise, to the left anticlockwise.
        if (directionAway.x > 0.0f)
        {
            m_RigidBody.angularVelocity = -angularVelocityToApply;
        }
        else
        {
            m_RigidBody.angularVelocity = angularVelocityToApply;
        }
    }

    public override void GrappleConnected(GrappleScript grapple)
    {
        base.GrappleConnected(grapple);

        StopCoroutine("CR_ReelInTowardsGrapple");
        StartCoroutine("CR_ReelInTowardsGrapple");
    }

    /// <summary>
    /// Each physics step while the grapple holds this object, adds the velocity change the grapple
    /// asks for. Bodies held still (kinematic, or taken out of physics by an animal) are skipped.
    /// </summary>
    private IEnumerator CR_ReelInTowardsGrapple()
    {
        while (m_IsGrappleAttachedToMe && m_ConnectedGrapple != null)
        {
            yield return new WaitForFixedUpdate();

            if (m_IsGrappleAttachedToMe && m_ConnectedGrapple != null && m_ConnectedGrapple.m_GrappleAttached &&
                !m_RigidBody.isKinematic && m_RigidBody.simulated)
            {
                m_RigidBody.velocity += m_ConnectedGrapple.CalcVelocityToPullInConnectedObj(this);
            }
        }
    }

    public override bool IsCurrentlyInMotion()
    {
        if (m_RigidBody.isKinematic || !m_RigidBody.simulated || m_RigidBody.IsSleeping())
        {
            return false;
        }

        if (m_RigidBody.velocity.sqrMagnitude > m_SpeedBelowWhichConsideredStill * m_SpeedBelowWhichConsideredStill)
        {
            return true;
        }

        return Mathf.Abs(m_RigidBody.angularVelocity) > m_AngularSpeedBelowWhichConsideredStill;
    }

    /// <summary>
    /// Freezes the object where it is without disabling it, so it does not pop out of view.
    /// </summary>
    public virtual void Deactivate()
    {
        m_RigidBody.velocity = Vector2.zero;
        m_RigidBody.angularVelocity = 0.0f;
        m_RigidBody.isKinematic = true;
    }

    #endregion

    #region Animals and waterfalls

    public virtual void CaughtByAnimal(Animal animal)
    {
        m_CaughtByAnimal = true;
        m_AnimalThatHasCaughtMe = animal;
    }

    public virtual void ReleasedByAnimal()
    {
        m_CaughtByAnimal = false;
    }

    public virtual void WaterfallEntered(Waterfall waterfall)
    {
        m_ParticleSystemSplashedInsideWaterfall.Play();
    }

    public virtual void WaterfallLeft()
    {
        m_ParticleSystemSplashedInsideWaterfall.Stop();
    }

    #endregion

    protected override void Reset()
    {
        base.Reset();

        StopCoroutine("CR_ReelInTowardsGrapple");

        m_RigidBody.velocity = Vector2.zero;
        m_RigidBody.angularVelocity = 0.0f;
        m_RigidBody.isKinematic = m_InitiallyKinematic;
        m_RigidBody.simulated = m_InitiallySimulated;

        // Kill switches these over to the dead collider, and nothing else switches them back.
        if (m_ColliderMain != null)
        {
            m_ColliderMain.enabled = true;
        }
        m_ActiveCollider = m_ColliderMain;

        m_CaughtByAnimal = false;
        m_AnimalThatHasCaughtMe = null;

        m_ParticleSystemSplashedInsideWaterfall.Stop();

        // The surface contacts are left as they are: moving the object back does not end a contact
        // the physics still has, and the exit messages keep the count right.
    }
}
