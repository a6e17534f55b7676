using UnityEngine;

//------------------------------------
//Object follower for the ornamental parts of the ice claws that follow the 2D path
//------------------------------------
[RequireComponent(typeof(Rigidbody))]
public class GrappleFollower : MonoBehaviour
{
    //------------------------------------
    private bool m_GrappleLaunchedOut = false;

    //------------------------------------
    //NB:: We need to track the two 2D objects out side of the rigid bodies so we can check if the distance
    //to the rigid bodies is too great then we need to teleport it
    //if we don't do that then the body may just age off screen and be lost forever
    private GameObject m_2DCharacterBodyToFollow;
    /// <summary>
    /// Stored as the 2D objects rather than the rigidbodies so distance to them can be measured for
    /// the teleport check.
    /// </summary>
    private GameObject m_2DGrapplePosForArmToFollow;

    //------------------------------------
    [SerializeField] private Rigidbody m_3DRigidBodyGrappleArm;
    private Rigidbody m_3DRigidBodyMainBody;

    [SerializeField] private Renderer m_GrappleHookMesh;

    [SerializeField] private bool m_UseMoveToPositionDirectly = false;
    /// <summary>
    /// Following only starts once InitialiseWithObjectsToFollow supplies a body, because
    /// FixedUpdate skips while that is null.
    /// </summary>
    private bool m_CanFollow = true; //should only be false at the very start to give time for rigid body to exist

    //------------------------------------
    [SerializeField] private float m_MainBodySpeedToFollowAt = 2000.0f;
    [SerializeField] private float m_GrappleArmSpeedToFollowAt = 1000.0f;
    [SerializeField] private float m_MainBodyRotationTrackingRateGrappleNotConnected = 7.0f;
    [SerializeField] private float m_GrappleArmRotationTrackingRate = 10.0f;
    [SerializeField] private float m_DistanceFromTargetToUseTeleport = 10.0f;

    //------------------------------------
    void Start()
    {
        m_3DRigidBodyMainBody = GetComponent<Rigidbody>();
        Util.WarnIfObjectNull(() => m_3DRigidBodyGrappleArm);
        Util.WarnIfObjectNull(() => m_GrappleHookMesh);

        GrappleHook.OnGrappleLaunchedOut += HandleEventGrappleLaunchedOut;
        GrappleHook.OnGrappleReturnedToPlayer += HandleEventGrappleReturnedToPlayer;
    }

    //------------------------------------
    void OnDestroy()
    {
        GrappleHook.OnGrappleLaunchedOut -= HandleEventGrappleLaunchedOut;
        GrappleHook.OnGrappleReturnedToPlayer -= HandleEventGrappleReturnedToPlayer;
    }

    //------------------------------------
    void FixedUpdate()
    {
        if (m_CanFollow && m_2DCharacterBodyToFollow != null)
        {
            // While the grapple is out the rate stays 0, so Slerp gets t = 0 and the main body
            // holds its rotation.
            float mainBodyRotationSpeedToUse = 0.0f;

            if (!m_GrappleLaunchedOut)
            {
                mainBodyRotationSpeedToUse = m_MainBodyRotationTrackingRateGrappleNotConnected;
            }

            MoveRigidBodyToPosition(m_3DRigidBodyMainBody, m_2DCharacterBodyToFollow, m_MainBodySpeedToFollowAt, mainBodyRotationSpeedToUse, true);

            if (m_GrappleLaunchedOut)
            {
                // The arm only tracks the hook point while the grapple is launched, and otherwise
                // keeps whatever pose it has.
                MoveRigidBodyToPosition(m_3DRigidBodyGrappleArm, m_2DGrapplePosForArmToFollow, m_GrappleArmSpeedToFollowAt, m_GrappleArmRotationTrackingRate, true);
            }

        }
    }

    //------------------------------------
    //When we spawn in a playercharacter we tell this to follow the 2D character that we spawned
    public void InitialiseWithObjectsToFollow(GameObject bodyToFollow, GameObject grappleToFollow)
    {
        // If either argument is null, the previous targets are kept unchanged.
        if (bodyToFollow == null)
        {
            Debug.LogError("m_ObjectToFollow is null, nothing to follow");
            return;
        }

        if (grappleToFollow == null)
        {
            Debug.LogError("grappleToFollow is null, no grapple to follow");
            return;
        }

        m_2DCharacterBodyToFollow = bodyToFollow;
        m_2DGrapplePosForArmToFollow = grappleToFollow;
        m_CanFollow = true;
    }
    
    //------------------------------------
    private void MoveRigidBodyToPosition(Rigidbody rigidBody3D, GameObject objectToFollow, float speedToFollowAt, float rotationTrackingRate, bool teleportIfTooFar)
    {
        //if the dist between the 3D object and the target object is too high we should just teleport it to be on top of the target object
        float distanceBetweenTargetAndCurrentPos = Vector3.Distance(rigidBody3D.transform.position, objectToFollow.transform.position);

        // Past the threshold the body snaps onto the target with zero velocity, and this step's
        // rotation smoothing is skipped.
        if ((teleportIfTooFar) && (distanceBetweenTargetAndCurrentPos > m_DistanceFromTargetToUseTeleport))
        {
            Debug.Log(GetInstanceID() + " Teleporting as object follower for obj: " + rigidBody3D.name + " distance target ojb: " + distanceBetweenTargetAndCurrentPos + " greater than m_DistanceFromTargetToUseTeleport: " + m_DistanceFromTargetToUseTeleport);
            rigidBody3D.transform.position = objectToFollow.transform.position;
            rigidBody3D.transform.rotation = objectToFollow.transform.rotation;
            rigidBody3D.velocity = new Vector3(0, 0, 0);
            rigidBody3D.angularVelocity = new Vector3(0, 0, 0);
            return;
        }

        if (m_UseMoveToPositionDirectly)
        {
            rigidBody3D.MovePosition(objectToFollow.transform.position);
        }
        else
        {
            // Clamped so speedPercentage stays within 0 to 1. With a threshold of 10, a distance
            // of 4 and a speed of 2000, the target speed is 800.
            if (distanceBetweenTargetAndCurrentPos > m_DistanceFromTargetToUseTeleport)
            {
                distanceBetweenTargetAndCurrentPos = m_DistanceFromTargetToUseTeleport;
            }

            float speedPercentage = (distanceBetweenTargetAndCurrentPos / m_DistanceFromTargetToUseTeleport);
            //move the velocity of the object to follow to be easier to follow
            float speedToFollow = speedPercentage * speedToFollowAt;

            Vector3 direction = (objectToFollow.transform.position - rigidBody3D.transform.position).normalized;
            
            Vector3 target = speedToFollow * (direction);
            // VelocityChange with the difference sets the velocity to the target in one step,
            // whatever the mass.
            Vector3 velocityChange = target - rigidBody3D.velocity;
            rigidBody3D.AddForce(velocityChange, ForceMode.VelocityChange);
        }

        // Inside FixedUpdate, Time.deltaTime is the fixed step: a rate of 10 with a step of 0.02
        // gives t = 0.2.
        rigidBody3D.transform.rotation = Quaternion.Slerp(rigidBody3D.transform.rotation, objectToFollow.transform.rotation, Time.deltaTime * rotationTrackingRate);
    }
    //------------------------------------
    private void HandleEventGrappleLaunchedOut()
    {
        // The hook mesh is hidden while the grapple is out and shown again when it returns.
        m_GrappleHookMesh.enabled = false;
        m_GrappleLaunchedOut = true;
    }

    //------------------------------------
    private void HandleEventGrappleReturnedToPlayer()
    {
        m_GrappleHookMesh.enabled = true;
        m_GrappleLaunchedOut = false;
    }
}
