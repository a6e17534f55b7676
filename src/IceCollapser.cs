/*
 * Makes a collapsing icicle that can shatter. A surface impact whose energy exceeds
 * m_CollisionEnergyNeededToShatter, or a call to Exploded from an explosive, leads to Shatter,
 * which breaks the mesh apart, moves the physics collider to the layer ignored by grapple
 * raycasts, pulls back any attached grapple and disables both colliders after a delay of physics
 * steps. Reset restores the colliders, the layer and the shattered flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IceCollapser : Collapser
{

    private Shatterable m_ShatterableObj;
    private Collider2D m_ColliderPhysics;
    private Collider2D m_ColliderTrigger;
    private int m_LayerBackup;
    public bool m_Shattered { get;  private set; }

    [SerializeField]
    private int m_NumFramesWaitOnRemovingCollisionOnCrush = 4;
    /// <summary>
    /// Scales explosion velocity into fragment velocity: a push of length 6 becomes 3.6.
    /// </summary>
    [SerializeField]
    private float m_FragmentForceOnExplosionFactor = 0.6f;
    [SerializeField]
    private float m_CollisionEnergyNeededToShatter = 8.5f;

    protected override void Awake()
    {
        base.Awake();

        m_ShatterableObj = GetComponentInChildren<Shatterable>();
        Util.WarnIfObjectNull(() => m_ShatterableObj);

        GameObject colCheckGO = transform.Find("Collision_Main").gameObject;
        Util.WarnIfObjectNull(() => colCheckGO);
        m_ColliderPhysics = colCheckGO.GetComponent<Collider2D>();
        Util.WarnIfObjectNull(() => m_ColliderPhysics);

        colCheckGO = transform.Find("Collision_Trigger").gameObject;
        Util.WarnIfObjectNull(() => colCheckGO);
        m_ColliderTrigger = colCheckGO.GetComponent<Collider2D>();
        Util.WarnIfObjectNull(() => m_ColliderTrigger);

        // Saved so Reset can undo the layer change made in Shatter.
        m_LayerBackup = m_ColliderPhysics.gameObject.layer;

        m_Shattered = false;
        m_SoundNameCollapserBreakingFree = "event:/FX/Enviro/IciclePulledOut";
    }

    protected override ParticleSystem GetRubbleParticlePrefab()
    {
        return LevelManager.instance.m_Prefab_IceCollapserRubbleParticles;
    }

    protected override void ImpactWithSurface(float collisionEnergy, bool collidedWithStaticSurface)
    {
        if (m_Shattered)
        {
            return;
        }
        if (collisionEnergy > m_CollisionEnergyNeededToShatter)
        {
            PlaySurfaceImpactCamShake();
            // A crush keeps collisions for 4 physics steps by default before removing them, while
            // Exploded removes them at once.
            Shatter(m_VelocityLastFrame, m_NumFramesWaitOnRemovingCollisionOnCrush);
        }
        else
        {
            base.ImpactWithSurface(collisionEnergy, collidedWithStaticSurface);
        }
    }

    public void Exploded(Vector2 explosionImpactVelocity)
    {
        Shatter(explosionImpactVelocity * m_FragmentForceOnExplosionFactor, 0);
    }

    private void Shatter(Vector2 shatterVelocity, int numFramesDelayBeforeCollisionRemoval)
    {
        // Runs before the guard, so the splash particles stop even on a repeat call.
        m_ParticleSystemSplashedInsideWaterfall.Stop();
        if (m_Shattered)
        {
            return;
        }
        m_Shattered = true;

        // Started by name so Reset can stop it with StopCoroutine using the same name.
        StartCoroutine("CR_TurnOffCollisionsAfterDelay", numFramesDelayBeforeCollisionRemoval);
        SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/IcicleShatter", transform);
        m_ShatterableObj.Shatter(shatterVelocity);

        m_ColliderPhysics.gameObject.layer = LevelManager.instance.m_LayerIgnoredFromGrappleRaycasts;

        if (m_IsGrappleAttachedToMe)
        {
            m_ConnectedGrapple.RetractGrappleLineBackToPlayer();
        }

        m_PerformingFallingChecks = false;
        WaterfallLeft();
    }

    private IEnumerator CR_TurnOffCollisionsAfterDelay(int numFramesDelayBeforeCollisionRemoval)
    {
        for(int i = 0; i < numFramesDelayBeforeCollisionRemoval; i++)
        {
            // With a count of 0 the loop is skipped and the colliders turn off during the
            // StartCoroutine call itself, before Shatter continues.
            yield return new WaitForFixedUpdate();
        }

        // Kinematic and asleep, the body stops moving once its colliders are gone.
        m_RigidBody.isKinematic = true;
        m_RigidBody.Sleep();
        m_ColliderPhysics.enabled = false;
        m_ColliderTrigger.enabled = false;
    }

    protected override void Reset()
    {
        base.Reset();
        // Stopping the pending coroutine keeps a delayed collider shutdown from undoing this
        // reset.
        StopCoroutine("CR_TurnOffCollisionsAfterDelay");
        m_ColliderPhysics.enabled = true;
        m_ColliderTrigger.enabled = true;
        m_ColliderPhysics.gameObject.layer = m_LayerBackup;
        m_Shattered = false;
    }
}
