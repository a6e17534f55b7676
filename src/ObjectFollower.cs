using UnityEngine;

//! Used to follow the position of an object
/*!
    It will try to attain the position of a target object, but if for some reason 
    the distance between it and the target object is too great it will 
    just teleport them instead.
*/
public class ObjectFollower : MonoBehaviour
{
	private Rigidbody m_RigidBody = null;

	public GameObject m_ObjectToFollow = null;
	[SerializeField] private bool m_UseMoveToPositionDirectly = false;
	[SerializeField] private GameObject m_RootObjToUseOnTeleport = null;

	private bool m_Following = true;

	[SerializeField] private float m_SpeedToFollowAt = 2000.0f;
	[SerializeField] private float m_TimeToAccelerate = 1.0f;
	[SerializeField] private float m_DistanceFromTargetToUseTeleport = 10.0f;
	[SerializeField] private float m_RotationTrackingRate = 14.0f;
	
	private void Start () 
	{
		if(m_ObjectToFollow == null)
		{
			Debug.LogError("m_ObjectToFollow has not been set, nothing to follow");
		}

		if(m_RootObjToUseOnTeleport == null)
		{
			Debug.LogWarning("m_RootObjToUseOnTeleport has not been set, not using it during teleportation, will use this object instead");
		}

	    m_RigidBody = GetComponent<Rigidbody>();
	    if(m_RigidBody == null)
	    {
	    	Debug.LogError("No rigid body present to follow");
	    }
	}

	/// <summary>
	/// Runs in FixedUpdate so forces are applied in step with physics.
	/// </summary>
	private void FixedUpdate()
	{
		if(m_Following)
		{
			if(m_ObjectToFollow != null)
			{
			    // Find distance between the two objects first, if it is too great just instantly move us to the target object
			    float distBetweenObjects = Vector3.Distance(m_ObjectToFollow.transform.position, transform.position);
			    // Past this distance the follower snaps onto the target instead of being pushed.
			    // With the default 10 units, a gap of 12 teleports.
			    if(distBetweenObjects > m_DistanceFromTargetToUseTeleport)
			    {
			    	Debug.Log(GetInstanceID() + " Teleporting as object follower for obj: " + name + " distance target ojb: " + distBetweenObjects + " greater than m_DistanceFromTargetToUseTeleport: " + m_DistanceFromTargetToUseTeleport);
			        // Teleport ourselves onto the endless player
			        if(m_RootObjToUseOnTeleport != null)
			        {
			        	m_RootObjToUseOnTeleport.transform.position = m_ObjectToFollow.transform.position;
						m_RootObjToUseOnTeleport.transform.rotation = m_ObjectToFollow.transform.rotation;
					}
					else
					{
						transform.position = m_ObjectToFollow.transform.position;
						transform.rotation = m_ObjectToFollow.transform.rotation;
					}
			        // Velocity is zeroed after a teleport so momentum from before the jump does
			        // not carry it off the target.
			        m_RigidBody.velocity = new Vector3(0,0,0);
			        m_RigidBody.angularVelocity = new Vector3(0, 0, 0);
			    }
			    else
			    {
			    	if(m_UseMoveToPositionDirectly)
			    	{
			    		// MovePosition ignores the speed and acceleration settings and goes
			    		// straight to the target each physics step.
			    		m_RigidBody.MovePosition(m_ObjectToFollow.transform.position);
			    	}
			    	else 
			    	{
					    if(distBetweenObjects > m_DistanceFromTargetToUseTeleport)
					    {
					        distBetweenObjects = m_DistanceFromTargetToUseTeleport;
					    }
					    // The desired speed scales with distance. With the defaults, 5 units away
					    // gives 0.5 * 2000 = 1000, and at the teleport distance it reaches the
					    // full 2000.
					    float normalisedMoveFactor = distBetweenObjects / m_DistanceFromTargetToUseTeleport;

					    float forceMagnitude = normalisedMoveFactor * m_SpeedToFollowAt;

					    Vector3 direction = (m_ObjectToFollow.transform.position - m_RigidBody.transform.position).normalized;
					    Vector3 force = forceMagnitude * direction;
					    // Subtracting the current velocity makes this a correction toward the
					    // desired velocity rather than extra speed. With VelocityChange and
					    // m_TimeToAccelerate of 1, it reaches the desired velocity in one step.
					    // The value must be above zero.
					    Vector3 forceToUse = force - m_RigidBody.velocity;
					    m_RigidBody.AddForce(forceToUse / m_TimeToAccelerate, ForceMode.VelocityChange);
					}

				    // Rotate as well
				    m_RigidBody.transform.rotation = Quaternion.Slerp(m_RigidBody.transform.rotation, m_ObjectToFollow.transform.rotation, Time.deltaTime * m_RotationTrackingRate);
				}
			}
		}
	}
}
