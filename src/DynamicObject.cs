/*
 * Gives scene objects a restorable starting state and grapple bookkeeping. Awake records the
 * parent and world pose, ResetOnceOnFirstTimeSubSceneLoad records the pose again, and Reset puts
 * both back, clears the grapple flag and stamps m_TimeLastReset for subclasses to read.
 * GrappleConnected and GrappleDisconnected toggle the flag that subclasses check before using
 * m_ConnectedGrapple.
 */
using UnityEngine;

public class DynamicObject : SceneObject
{
    protected GrappleScript m_ConnectedGrapple;
    public bool m_IsGrappleAttachedToMe { get; protected set; }
    public float m_TimeLastReset { get; protected set; }
    protected Vector3 m_InitialPosition { get; private set; }
    protected Quaternion m_InitialRotation { get; private set; }
    private Transform m_OriginalParent;

    protected override void Start()
    {
        base.Start();
        m_IsGrappleAttachedToMe = false;
    }

    protected virtual void Awake()
    {
        // Stored so ResetPositionAndRotation can put the object back under this parent if it was
        // re-parented during play.
        m_OriginalParent = transform.parent;
        BackupCurrentPositionAndRotation();
        // A hugely negative value keeps subclasses that ignore updates for a while after
        // m_TimeLastReset from skipping the first seconds of play before any reset has happened.
        m_TimeLastReset = -999999.9f;
    }

    protected virtual void BackupCurrentPositionAndRotation()
    {
        m_InitialPosition = transform.position;
        m_InitialRotation = transform.rotation;
    }

    protected override void Reset()
    {
        m_IsGrappleAttachedToMe = false;
        m_TimeLastReset = Time.time;
        ResetPositionAndRotation();
    }

    protected virtual void ResetPositionAndRotation()
    {
        // Re-parenting comes first so the world position and rotation set next are the final ones,
        // whatever the parent's own transform is.
        transform.SetParent(m_OriginalParent);
        transform.position = m_InitialPosition;
        transform.rotation = m_InitialRotation;
    }

    protected override void ResetOnceOnFirstTimeSubSceneLoad()
    {
        // Captures the pose as it stands when the sub-scene first loads, before the base method
        // runs, so later resets return here instead of to the pose seen in Awake.
        BackupCurrentPositionAndRotation();
        base.ResetOnceOnFirstTimeSubSceneLoad();
    }

    protected override void TidyUpOnSubSceneLoaded()
    {
        if (EndlessModeManager.instance.ShouldThisObjectBeTidiedUp(gameObject))
        {
            Destroy(gameObject);
        }
    }

    public virtual void GrappleConnected(GrappleScript grapple)
    {
        m_ConnectedGrapple = grapple;
        m_IsGrappleAttachedToMe = true;
    }

    public virtual void GrappleDisconnected()
    {
        m_IsGrappleAttachedToMe = false;
    }

    public virtual bool IsCurrentlyInMotion()
    {
        // Frame 1 of the trace is the caller, whose method name goes into the warning.
        System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();

        Debug.LogWarning("IsCurrentlyInMotion was called directly in DynamicObject by " + name + " " +
                "from function " + trace.GetFrame(1).GetMethod().Name + ", instead of being overidden by a child class. Doing nothing.");
        return false;
    }
}
