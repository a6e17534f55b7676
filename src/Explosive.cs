/*
 * Runs a dynamite-style explosive through the states Normal, FuseSparking, Exploding and Exploded.
 * In FixedUpdate a sudden change in squared speed lights the fuse through PerformTriggeredAction,
 * and CR_ExplodeAfterTimer waits m_ExplosionTimer before calling Kill, which throws the body up,
 * swaps meshes and starts CR_PersistentExplosion. That coroutine opens the blast trigger for a
 * short window, during which OnTriggerEnter2D pushes, collapses, shatters or kills nearby objects
 * whose line to this explosive is clear. Reset stops both coroutines and restores meshes,
 * particles and the blast collider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Explosive : PhysicalDestructible, ITriggerable
{
    #region Instance Variables 

    [SerializeField]
    private GameObject m_MeshNormal;
    [SerializeField]
    private GameObject m_MeshExploded;
    [SerializeField]
    private ParticleSystem m_ParticlesFuse;
    [SerializeField]
    private ParticleSystem m_ParticlesExplosionBlast;
    [SerializeField]
    private ParticleSystem m_ParticlesExplosionDebris;
    [SerializeField]
    private ParticleSystem m_ParticlesExplosionSmokeTrail;
    [SerializeField]
    private Collider2D m_BlastProximityCollider;
    [SerializeField]
    private GameObject m_ExplosionCentrePointMarker;
    [SerializeField]
    private bool m_ExplosionCausesAvalanche;
    [SerializeField]
    private AnimationCurve m_ExplosionForceOverDist;

    [SerializeField]
    private float m_SpeedChangeThatDefinesShunt = 2.0f;
    [SerializeField]
    private float m_MaxExplosionForce = 6.0f;
    [SerializeField]
    private float m_ExplosionTimer = 2.0f;
    [SerializeField]
    private float m_DelayBeforeExplosionImpact = 0.1f;
    [SerializeField]
    private float m_TimeActualExplosionLastsFor = 0.5f;
    [SerializeField]
    private float m_BlastRadiusDeathDistance = 4.0f;
    [SerializeField]
    private float m_BlastRadiusDestructionDistance = 8.0f;
    [SerializeField]
    private float m_DistFromExplosionWhereForceIsMinimum = 6.0f;
    [SerializeField]
    private float m_AngularVelocityFromExplosion = 460.0f;
    [SerializeField]
    private float m_AngularVelocityToSelfFromExplosion = 500.0f;
    [SerializeField]
    private float m_UpwardForceToSelfFromExplosion = 14.0f;
    [SerializeField]
    private float m_TimeToIgnoreUpdateForOnReset = 1.0f;

    /// <summary>
    /// Kept so the fuse sound started in CR_ExplodeAfterTimer can be stopped when the timer ends or
    /// when the explosion begins.
    /// </summary>
    private FMOD.Studio.EventInstance m_SoundEventFuse;
    private ExplosionState m_ExplosionState;
    private ObjectShaker m_ObjectShaker;
    /// <summary>
    /// Lets every use of m_ObjectShaker be skipped when Awake found no shaker in the children.
    /// </summary>
    private bool m_HasObjectShaker;

    #endregion

    #region Delegate Events
    
    public delegate void ExplosiveAction();
    /// <summary>
    /// Static, so every subscriber hears whichever explosive raises it; it is only raised when
    /// m_ExplosionCausesAvalanche is set.
    /// </summary>
    public static event ExplosiveAction OnExploded;
    public void SendEventExploded()
    {
        if (OnExploded != null)
        {
            OnExploded();
        }
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_MeshNormal);
        Util.WarnIfObjectNull(() => m_MeshExploded);
        Util.WarnIfObjectNull(() => m_ParticlesFuse);
        Util.WarnIfObjectNull(() => m_ParticlesExplosionBlast);
        Util.WarnIfObjectNull(() => m_ParticlesExplosionDebris);
        Util.WarnIfObjectNull(() => m_ParticlesExplosionSmokeTrail);
        Util.WarnIfObjectNull(() => m_BlastProximityCollider);

        ObjectShaker[] shakers = GetComponentsInChildren<ObjectShaker>();
        if(shakers != null && shakers.Length > 0)
        {
            if(shakers.Length > 1)
            {
                Debug.LogWarning("Found more than one object shaker on explosive, yet was only expecting one of them for the fuse. Only using first");
            }
            m_ObjectShaker = shakers[0];
            m_HasObjectShaker = true;
            // The shake lasts as long as the fuse, matching the wait in CR_ExplodeAfterTimer.
            m_ObjectShaker.m_Duration = m_ExplosionTimer;
        }
    }

    protected override void FixedUpdate()
    {
        //Ignore when the velocity goes rapidly from (0,0) to wherever it left off for a short time after a reset
        if (m_Alive == false || Time.time <= m_TimeLastReset + m_TimeToIgnoreUpdateForOnReset)
        {
            return;
        }

        // Once exploding or exploded, neither shunt detection nor the base update runs.
        if (m_ExplosionState != ExplosionState.Normal && m_ExplosionState != ExplosionState.FuseSparking)
        {
            return;
        }

        if (m_ExplosionState == ExplosionState.Normal)
        {
            float sqrVelocity = m_RigidBody.velocity.sqrMagnitude;
            // Compares squared speeds rather than the squared change in velocity: with the default
            // threshold of 2 the limit is 4, so going from speed 3 (9) to speed 1 (1) gives a
            // change of 8 and lights the fuse. Lighting it sets FuseSparking, so later frames skip
            // this check.
            float sqrVelocityChangeSinceLastFrame = Mathf.Abs(sqrVelocity - m_SqrVelocityLastFrame);
            if (sqrVelocityChangeSinceLastFrame > (m_SpeedChangeThatDefinesShunt * m_SpeedChangeThatDefinesShunt))
            {
                PerformTriggeredAction();
            }
        }
        base.FixedUpdate();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only bodies that enter the blast trigger while the Exploding window is open are
        // affected.
        if (m_ExplosionState != ExplosionState.Exploding)
        {
            return;
        }
        switch(other.name)
        {
            case "Collision_Main":
            case "Collision_Dead":
                // Both names expect the gameplay components on the collider's parent, not on the
                // collider itself.
                Collapser collapser = other.transform.parent.GetComponent<Collapser>();
                if (collapser != null)
                {
                    collapser.PerformTriggeredAction();
                }

                PhysicalObject physicalObj = other.transform.parent.GetComponent<PhysicalObject>();
                if (physicalObj != null)
                {
                    Vector2 distVector = (physicalObj.m_RigidBody.position - m_RigidBody.position);
                    float dist = Vector2.Distance(physicalObj.m_RigidBody.position, m_RigidBody.position);

                    //Ray cast to check for unwanted collisions
                    RaycastHit2D hit = Physics2D.Raycast(
                        m_RigidBody.position, distVector, dist,
                        ~LevelManager.instance.m_LayersToIgnoreFromExplosionBlockingRaycast);
                    bool blocked = false;
                    // The ray mask inverts the ignore layers. If the first collider hit is the
                    // target's own, dist becomes the distance to its surface instead of its body
                    // position; any other collider in between blocks the blast for this target
                    // entirely.
                    if(hit.collider != null)
                    {
                        if(hit.collider.GetInstanceID() == other.GetInstanceID())
                        {
                            dist = Vector2.Distance(hit.point, m_RigidBody.position);
                        }
                        else
                        {
                            blocked = true;
                        }
                    }
                    if(blocked == false)
                    {
                        // The curve is sampled at distance divided by
                        // m_DistFromExplosionWhereForceIsMinimum: with defaults, a target 3 units
                        // away samples the curve at 0.5 and the result is multiplied by 6.
                        float forceMultiplier = m_ExplosionForceOverDist.Evaluate(dist / m_DistFromExplosionWhereForceIsMinimum);
                        float scaledExplosionForce = forceMultiplier * m_MaxExplosionForce;

                        physicalObj.ApplyImpulseForce(m_ExplosionCentrePointMarker.transform.position, scaledExplosionForce, m_AngularVelocityFromExplosion);

                        // Collapsers are only shattered, and only when they are IceCollapsers
                        // closer than m_BlastRadiusDestructionDistance (8 by default); other
                        // destructibles die only when closer than m_BlastRadiusDeathDistance (4 by
                        // default).
                        if (collapser != null)
                        {
                            IceCollapser iceCollapser = other.transform.parent.GetComponent<IceCollapser>();
                            if (iceCollapser != null && dist < m_BlastRadiusDestructionDistance)
                            {
                                // The push points from this explosive toward the target and its
                                // length equals the scaled force.
                                iceCollapser.Exploded(distVector.normalized * scaledExplosionForce);
                            }
                        }
                        else
                        {
                            PhysicalDestructible otherDestructible = other.transform.parent.GetComponent<PhysicalDestructible>();
                            if (otherDestructible != null && otherDestructible.m_Alive)
                            {
                                if(dist < m_BlastRadiusDeathDistance)
                                {
                                    otherDestructible.Kill(CauseOfDeath.Exploded);
                                }
                            }
                        }
                    }
                }
                break;
        }
    }

    public void PerformTriggeredAction()
    {
        // A dead explosive only logs a warning, so a spent one cannot be lit again.
        if (m_Alive)
        {
            m_ExplosionState = ExplosionState.FuseSparking;
            StartCoroutine("CR_ExplodeAfterTimer");
        }
        else
        {
            Debug.LogWarning("Trying to trigger Explosive: " + name + " but it is dead i.e. exploded already");
        }
    }

    IEnumerator CR_ExplodeAfterTimer()
    {
        m_SoundEventFuse = SoundManager.Instance.PlayEvent("event:/FX/Enviro/DynamiteFizzes", transform);

        m_ParticlesFuse.Play();
        if (m_HasObjectShaker)
        {
            m_ObjectShaker.StartShake();
        }

        yield return new WaitForSeconds(m_ExplosionTimer);

        // If the explosive was already killed another way, such as by a nearby blast,
        // CR_PersistentExplosion has set Exploding and this skips a second Kill.
        if (m_ExplosionState == ExplosionState.FuseSparking)
        {
            SoundManager.Instance.StopEvent(m_SoundEventFuse, false);
            m_ParticlesFuse.Stop();
            if (m_HasObjectShaker)
            {
                m_ObjectShaker.StopShake();
            }

            Kill(CauseOfDeath.SelfExploded);
        }
    }

    IEnumerator CR_PersistentExplosion()
    {
        m_ExplosionState = ExplosionState.Exploding;

        SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/DynamiteExplodes", transform);
        // Stops the fuse sound here too, because Kill can arrive by another path while the fuse is
        // still fizzing.
        SoundManager.Instance.StopEvent(m_SoundEventFuse, false);

        m_ParticlesFuse.Stop();
        if (m_HasObjectShaker)
        {
            m_ObjectShaker.StopShake();
        }
        m_ParticlesExplosionBlast.Play();
        m_ParticlesExplosionDebris.Play();
        m_ParticlesExplosionSmokeTrail.Play();
        CameraShaker.instance.StartCamShake(ShakeType.ExplosionDynamite, gameObject);

        if(m_ExplosionCausesAvalanche)
        {
            SendEventExploded();
        }

        // The blast collider opens only after m_DelayBeforeExplosionImpact and stays open for
        // m_TimeActualExplosionLastsFor; with defaults, from 0.1 to 0.6 seconds after this
        // coroutine starts.
        yield return new WaitForSeconds(m_DelayBeforeExplosionImpact);
        
        m_BlastProximityCollider.enabled = true;

        yield return new WaitForSeconds(m_TimeActualExplosionLastsFor);

        m_ExplosionState = ExplosionState.Exploded;
        m_BlastProximityCollider.enabled = false;
    }


    public override void Kill(CauseOfDeath causeOfDeath)
    {
        base.Kill(causeOfDeath);

        //Calculate an up force and some angular velocity if it kills and extra part of self
        if (causeOfDeath == CauseOfDeath.SelfExploded)
        {
            // Multiplying by mass makes the impulse give the same upward change in speed whatever
            // the body weighs: 14 units per second by default.
            m_RigidBody.AddForce(m_RigidBody.mass * Vector2.up * m_UpwardForceToSelfFromExplosion, ForceMode2D.Impulse);
            // The spin direction depends only on whether Util.Random(1,2) returns 1.
            if(Util.Random(1,2) == 1)
            {
                m_RigidBody.angularVelocity = m_AngularVelocityToSelfFromExplosion;
            }
            else
            {
                m_RigidBody.angularVelocity = -m_AngularVelocityToSelfFromExplosion;
            }
        }

        if (m_IsGrappleAttachedToMe)
        {
            // The grapple is pulled back at once so it is not left attached to an exploded object.
            m_ConnectedGrapple.ResetGrappleLineBackToPlayerImmediately();
        }

        StartCoroutine("CR_PersistentExplosion");

        Util.SetVisible(m_MeshNormal, false);
        Util.SetVisible(m_MeshExploded, true);
    }

    protected override void Reset()
    {
        base.Reset();

        // An explosive still in Normal has never lit its fuse or exploded, so the visual and
        // collider cleanup below is skipped for it.
        if(m_ExplosionState != ExplosionState.Normal)
        {
            StopCoroutine("CR_ExplodeAfterTimer");
            StopCoroutine("CR_PersistentExplosion");

            Util.SetVisible(m_MeshNormal, true);
            Util.SetVisible(m_MeshExploded, false);

            if (m_HasObjectShaker)
            {
                m_ObjectShaker.StopShake();
            }

            m_ParticlesFuse.Stop();
            m_ParticlesFuse.Clear();
            // Clearing and rewinding each system removes leftover particles so the next play
            // starts from the beginning.
            m_ParticlesFuse.time = 0;

            m_ParticlesExplosionBlast.Clear();
            m_ParticlesExplosionBlast.time = 0;
            m_ParticlesExplosionDebris.Clear();
            m_ParticlesExplosionDebris.time = 0;
            m_ParticlesExplosionSmokeTrail.Clear();
            m_ParticlesExplosionSmokeTrail.time = 0;

            m_BlastProximityCollider.enabled = false;

            m_SqrVelocityLastFrame = 0.0f;
        }
        // Set on every path, so any state left over before the reset ends as Normal.
        m_ExplosionState = ExplosionState.Normal;
    }

    private enum ExplosionState
    {
        Normal = 0,
        FuseSparking = 1,
        Exploding = 2,
        Exploded = 3
    }
}
