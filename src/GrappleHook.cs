/*
 * Moves the grapple hook in a straight line from a launch point to a target, then swaps its
 * travelling look for its connected look and reports where it landed. LaunchGrapple sets up the
 * launch point, the target and the trip length, and raises the launched-out event. Update then
 * advances the hook each frame until it arrives, at which point it fires the connected event,
 * shakes the camera and plays snow particles. Three static events let other objects react without
 * holding a reference; GrappleFollower, for one, hides and shows its own hook mesh on the
 * launched-out and returned events. The hook's parent can be swapped and later restored, using the
 * grandparent recorded in Start.
 */
using UnityEngine;

public class GrappleHook : SceneObject
{
    //------------------------------------
    static string m_GrappleComeLooseAnimName = "GrappleHookComeLoose";

    //------------------------------------
    private FMOD.Studio.EventInstance m_SoundEventLaunchGrapple;

    //------------------------------------
    [SerializeField] private GameObject m_GrappleHookTravellingObj;
    [SerializeField] private GameObject m_GrappleHookConnectedObj;

    /// <summary>
    /// Cached in Awake from the two hook objects. While the hook is out only one of them is
    /// enabled: the travelling one in flight, the connected one after arrival.
    /// </summary>
    private Renderer m_GrappleHookTravellingRenderer;
    private Renderer m_GrappleHookConnectedRenderer;

    /// <summary>
    /// Recorded in Start. m_OriginalParent is the parent of the hook's parent, and
    /// ResetParentToOriginal puts that parent back under it.
    /// </summary>
    private Transform m_OriginalParent;
    private Vector3 m_OriginalScale;
    private Quaternion m_OriginalRotation;

    [SerializeField] private float m_GrappleFireOutSpeed = 100.0f;

    /// <summary>
    /// Multiplier on m_GrappleFireOutSpeed, sampled by the fraction of the trip already covered: 0
    /// at the launch point, 1 at the target.
    /// </summary>
    [SerializeField] private AnimationCurve m_GrappleSpeedModifierOverDist;

    /// <summary>
    /// Flight state set by LaunchGrapple and read by Update. Distances are measured along the
    /// straight line from m_GrappleLaunchPos toward the target, not as the hook's current world
    /// distance.
    /// </summary>
    private Vector3 m_GrappleLaunchPos;
    private float m_CurrentGrappleDistanceFromLaunchPos;
    private float m_InitialDistanceOfGrappleToTarget;
    private bool m_GrappleTravellingToTarget = false;

    /// <summary>
    /// Holds the landing point. LaunchGrapple moves it to the target, and Update snaps the hook
    /// onto it on arrival.
    /// </summary>
    [SerializeField] private Transform m_DummyEndTarget;

    [SerializeField] private ParticleSystem m_ParticlesConnectGrappleSnow;

    //------------------------------------
    private Animator m_GrappleHookAnimator;
    //------------------------------------
    //Events
    //------------------------------------
    public delegate void GrappleHookAction(Vector2 pointConnectedTo);
    /// <summary>
    /// The event is static, so listeners hear a connection from any hook instance. The point
    /// arrives as a Vector2, so the z of the end target is dropped.
    /// </summary>
    public static event GrappleHookAction OnGrappleConnectedToTarget; //fired when the grapple reaches its target
    public void SendEventGrappleConnectedToTarget(Vector2 pointConnectedTo)
    {
        if (OnGrappleConnectedToTarget != null)
            OnGrappleConnectedToTarget(pointConnectedTo);
    }

    //------------------------------------
    public delegate void GrappleHookLaunchAction();
    public static event GrappleHookLaunchAction OnGrappleLaunchedOut; //fired when the grapple is launched
    public void SendEventGrappleLaunchedOut()
    {
        if (OnGrappleLaunchedOut != null)
            OnGrappleLaunchedOut();
    }

    //------------------------------------
    public static event GrappleHookLaunchAction OnGrappleReturnedToPlayer; //fired when the grapple returns to the player
    public void SendEventGrappleReturnedToPlayer()
    {
        if (OnGrappleReturnedToPlayer != null)
            OnGrappleReturnedToPlayer();
    }

    //------------------------------------
    private void Awake()
    {
        Util.WarnIfObjectNull(() => m_GrappleHookTravellingObj);
        Util.WarnIfObjectNull(() => m_GrappleHookConnectedObj);

        m_GrappleHookTravellingRenderer = m_GrappleHookTravellingObj.GetComponent<Renderer>();
        m_GrappleHookConnectedRenderer = m_GrappleHookConnectedObj.GetComponent<Renderer>();

        Util.WarnIfObjectNull(() => m_GrappleHookTravellingRenderer);
        Util.WarnIfObjectNull(() => m_GrappleHookConnectedRenderer);
        Util.WarnIfObjectNull(() => m_DummyEndTarget);
        Util.WarnIfObjectNull(() => m_ParticlesConnectGrappleSnow);

        m_GrappleHookAnimator = GetComponentInChildren<Animator>();

        Util.WarnIfObjectNull(() => m_GrappleHookAnimator);
    }

    //------------------------------------
    protected override void Start ()
    {
        base.Start();

        // This takes the grandparent, not the parent, because the hook's direct parent is the node
        // that SetNewParent and ResetParentToOriginal move around.
        m_OriginalParent = transform.parent.transform.parent;

        m_OriginalScale = transform.localScale;
        m_OriginalRotation = transform.localRotation;

        // Removed again in OnDestroy, so a destroyed hook is not called when the static event
        // fires later.
        LevelManager.OnPlayerKilled += HandleEventPlayerKilled;
    }
    
    //------------------------------------
    protected override void OnDestroy()
    {
        base.OnDestroy();

        LevelManager.OnPlayerKilled -= HandleEventPlayerKilled;
    }

    //------------------------------------
    private void Update()
    {
        if (m_GrappleTravellingToTarget)
        {
            // Example: with an initial distance of 20 and 5 already covered, the curve is sampled
            // at 0.25. With speed 100, a curve value of 0.5 and a 0.02 s frame, the hook then
            // advances 1 unit.
            float speedModifierForCurrentDistFactor = m_GrappleSpeedModifierOverDist.Evaluate(m_CurrentGrappleDistanceFromLaunchPos / m_InitialDistanceOfGrappleToTarget);

            m_CurrentGrappleDistanceFromLaunchPos += Time.deltaTime * m_GrappleFireOutSpeed * speedModifierForCurrentDistFactor;

            // Once the covered distance reaches or passes the trip length, the hook is placed
            // exactly on the target rather than beyond it. Flight also stops, so this branch runs
            // once per launch.
            if (m_CurrentGrappleDistanceFromLaunchPos >= m_InitialDistanceOfGrappleToTarget)
            {
                transform.position = m_DummyEndTarget.position;
                m_GrappleTravellingToTarget = false;
                SendEventGrappleConnectedToTarget(m_DummyEndTarget.position);
                m_GrappleHookTravellingRenderer.enabled = false;
                m_GrappleHookConnectedRenderer.enabled = true;
                CameraShaker.instance.StartCamShake(ShakeType.ConnectGrappleSnow);
                m_ParticlesConnectGrappleSnow.Play();
            }
            else
            {
                // The position is rebuilt from the launch point every frame instead of being
                // stepped from the last position, so the hook stays on the straight line to the
                // target.
                Vector3 diff = m_DummyEndTarget.position - m_GrappleLaunchPos;
                transform.position = m_GrappleLaunchPos + (diff.normalized * m_CurrentGrappleDistanceFromLaunchPos);
            }
        }
    }

    //------------------------------------
    public void ConnectToHardIce()
    {
        m_GrappleHookAnimator.Play(m_GrappleComeLooseAnimName);
    }

    //------------------------------------
    public void LaunchGrapple(Vector3 initialPosition, Vector3 target)
    {
        SendEventGrappleLaunchedOut();

        // Stops any launch sound still playing from a previous shot before starting the new one,
        // so the field only holds the newest instance.
        SoundManager.Instance.StopEvent(m_SoundEventLaunchGrapple, false);
        m_SoundEventLaunchGrapple = SoundManager.Instance.PlayEvent("event:/FX/Character/ShootingOutGrapple", transform);

        m_GrappleHookConnectedRenderer.enabled = false;
        m_GrappleHookTravellingRenderer.enabled = true;

        Vector3 travelDirection = target - initialPosition;

        // Only the travelling object faces the flight direction. The connected object instead gets
        // a random roll of up to 120 degrees, added on top of its current rotation at each launch.
        m_GrappleHookTravellingObj.transform.rotation = Quaternion.LookRotation(travelDirection);

        m_GrappleHookConnectedObj.transform.Rotate(Vector3.forward, Random.Range(0.0f, 120.0f));

        m_GrappleLaunchPos = initialPosition;

        transform.position = initialPosition;

        m_DummyEndTarget.transform.position = target;

        m_GrappleTravellingToTarget = true;

        // Measured after transform.position is set to the launch point, so this is the
        // launch-to-target length. The covered distance then restarts at zero.
        m_InitialDistanceOfGrappleToTarget = Vector3.Distance(transform.position, target);

        m_CurrentGrappleDistanceFromLaunchPos = 0.0f;

        CameraShaker.instance.StartCamShake(ShakeType.LaunchGrapple);
    }

    //------------------------------------
    public void CancelGrappleTravellingToTarget()
    {
        // Leaves the hook where it is. No connected event is sent and the renderers are not
        // switched.
        m_GrappleTravellingToTarget = false;
    }

    //------------------------------------
    public void ResetParentToOriginal()
    {
        // The hook is detached first so that its parent can be re-parented and reset without
        // dragging the hook along. SetParent keeps world placement by default, so the hook
        // reattaches where it was in the world, and only its scale and rotation are restored.
        Transform currParent = transform.parent;

        transform.parent = null;
        currParent.transform.SetParent(m_OriginalParent);
        currParent.transform.localPosition = new Vector3(0, 0, 0);
        currParent.transform.localScale = new Vector3(1, 1, 1);
        currParent.transform.localRotation = Quaternion.identity;
        transform.SetParent(currParent);
        transform.localScale = m_OriginalScale;
        transform.localRotation = m_OriginalRotation;
    }

    //------------------------------------
    public void SetNewParent(Transform newParent)
    {
        // Uses the same detach and reattach as ResetParentToOriginal, but the parent goes under
        // newParent. The parent's local values are reset while it is still under its old parent,
        // and the hook's own scale and rotation are left unchanged.
        Transform currParent = transform.parent;

        transform.parent = null;
        currParent.transform.localPosition = new Vector3(0, 0, 0);
        currParent.transform.localScale = new Vector3(1, 1, 1);
        currParent.transform.localRotation = Quaternion.identity;
        currParent.transform.SetParent(newParent);
        transform.SetParent(currParent);
    }

    //------------------------------------
    public void ReturnGrappleEndToPlayer()
    {
        // Hides both hook looks. The returned event then lets GrappleFollower show its own hook
        // mesh again.
        m_GrappleHookConnectedRenderer.enabled = false;
        m_GrappleHookTravellingRenderer.enabled = false;
        SendEventGrappleReturnedToPlayer();
    }
    
    //------------------------------------
    private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath)
    {
        // A failed challenge is the one cause of death that leaves the grapple as it is.
        if (causeOfDeath != CauseOfDeath.ChallengeFailed)
        {
            ReturnGrappleEndToPlayer();
        }
    }
    
    //------------------------------------
    protected override void Reset()
    {
        // Stopping, clearing and rewinding the snow particles lets the next connection play them
        // from the start with no particles left over.
        m_ParticlesConnectGrappleSnow.Stop();
        m_ParticlesConnectGrappleSnow.Clear();
        m_ParticlesConnectGrappleSnow.time = 0.0f;
    }
}
