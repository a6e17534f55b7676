/*
 * Makes a background panel come loose and shatter through its animation. A trigger, such as a
 * grapple connecting, plays a sound, emits debris particles shaped like the panel mesh, shakes the
 * camera and starts the "Collapsing" animation. Animation events drive the rest: one shatters the
 * child Shatterable, and the last hides the panel, retracts any attached grapple, turns off the
 * animator and the 3D collider, and marks the panel shattered. Reset restores the renderer,
 * collider, animator and particles so the panel can collapse again.
 */
using UnityEngine;

public class CollapsingPanel : DynamicObject, ITriggerable
{
    private Animator m_Animator;
    private Vector2 m_VelocityLastFrame;
    private Renderer m_Renderer;
    private float m_LastTimeVelocityRecorded;
    private bool m_HasAnimator;
    private bool m_StartedCollapsing;
    private Shatterable m_ShatterableObj;
    private ParticleSystem m_ParticlesDebris;
    [SerializeField] private bool m_TriggerOnGrappleConnect = true;
    private MeshFilter m_PanelMesh;
    private Collider m_Collider;
    public bool m_Shattered { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        m_Animator = GetComponent<Animator>();
        if (m_Animator != null)
        {
            m_HasAnimator = true;
        }
        GameObject colliderObj = transform.Find("Collision_Background3D").gameObject;
        Util.WarnIfObjectNull(() => colliderObj);
        m_Collider = colliderObj.GetComponent<Collider>();
        Util.WarnIfObjectNull(() => m_Collider);
        m_Renderer = GetComponentInChildren<Renderer>();
        Util.WarnIfObjectNull(() => m_Renderer);
        m_ShatterableObj = GetComponentInChildren<Shatterable>();
        // Particles
        m_PanelMesh = GetComponentInChildren<MeshFilter>();
        Util.WarnIfObjectNull(() => m_PanelMesh);
    }

    protected override void Start()
    {
        base.Start();
        m_ParticlesDebris = Instantiate(LevelManager.instance.m_Prefab_CollapsingPanelRubbleParticles, transform, false);
    }

    public override void GrappleConnected(GrappleScript grapple)
    {
        base.GrappleConnected(grapple);
        // The base class handles the connection first; only then does the collapse start, unlike
        // Collapser, which reverses this order.
        if (m_TriggerOnGrappleConnect)
        {
            PerformTriggeredAction();
        }
    }

    public void PerformTriggeredAction()
    {
        // Triggers repeat as no-ops until Reset. Without an animator, only the sound, particles
        // and shake happen here.
        if (!m_StartedCollapsing)
        {
            m_StartedCollapsing = true;
            SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/SnowPanelComesOff", this.transform);

            if (m_ParticlesDebris != null)
            {
                var shape = m_ParticlesDebris.shape;
                shape.mesh = m_PanelMesh.mesh;
                m_ParticlesDebris.Play();
            }

            CameraShaker.instance.StartCamShake(ShakeType.CollapsingPanelComeLoose, this.gameObject);
            if (m_HasAnimator)
            {
                m_Animator.Play("Collapsing");
            }

        }
    }

    protected override void Reset()
    {
        base.Reset();
        m_StartedCollapsing = false;

        if (m_HasAnimator)
        {
            m_Animator.enabled = true;
            m_Animator.Play("NoMotion");
        }

        if (m_ParticlesDebris != null)
        {
            m_ParticlesDebris.Stop();
            m_ParticlesDebris.Clear();
            m_ParticlesDebris.time = 0;
        }

        // Turns back on what AnimTrig_FinishedAnimation switched off.
        m_Renderer.enabled = true;
        m_Collider.enabled = true;
        m_Shattered = false;
    }

    public override bool IsCurrentlyInMotion()
    {
        // Stays true after shattering until Reset.
        if (m_StartedCollapsing)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    #region Anim Events
    public void AnimTrig_FinishedAnimation()
    {
        if (m_ShatterableObj != null)
        {
            // The panel's renderer is hidden only when there is a Shatterable, whose pieces take
            // the panel's place.
            m_Renderer.enabled = false;
        }

        if (m_IsGrappleAttachedToMe)
        {
            m_ConnectedGrapple.RetractGrappleLineBackToPlayer();
        }

        if (m_HasAnimator)
        {
            m_Animator.enabled = false;
        }

        m_Shattered = true;
        // With the collider off, the shattered panel can no longer be grappled or collided with.
        m_Collider.enabled = false;
    }

    public void AnimTrigTest()
    {
        Debug.Log("Test");
    }

    /// <summary>
    /// An animation event that shatters the child Shatterable, if the panel has one.
    /// </summary>
    public void AnimTrig_BeginShattering()
    {
        if (m_ShatterableObj != null)
        {
            m_ShatterableObj.Shatter();
        }
    }
    #endregion
}
