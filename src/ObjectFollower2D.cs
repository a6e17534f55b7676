using UnityEngine;

//! Allows for an object with a Rigidbody2D attached to follow another object.
/*!
    It will give the rigidbody2d a velocity to move towards the target object. This can be instantly overridden 
    if the distance is too great or a direct move operation is chosen.
*/
public class ObjectFollower2D : MonoBehaviour
{
	private Rigidbody2D m_RigidBody2D = null;

	// A certain amount of change is desired in the velocity vector to accelerate the object in the direction of its target, 
	// here that change is calculated by subtracting the current velocity...

	public GameObject m_ObjectToFollow = null;
	[SerializeField] private bool m_UseMoveToPositionDirectly = false;
	[SerializeField] private GameObject m_RootObjToUseOnTeleport = null;

	private bool m_Following = true;

	[SerializeField] private float m_SpeedToFollowAt = 40.0f;
	[SerializeField] private float m_TimeToAccelerate = 0.5f; // This value roughly dictates the time to accelerate (it is divided by though, could take 10 seconds if it is 1 for example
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

	    m_RigidBody2D = GetComponent<Rigidbody2D>();
	    if(m_RigidBody2D == null)
	    {
	    	Debug.LogError("No rigid body present to follow");
	    }
	}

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
			        m_RigidBody2D.velocity = new Vector2(0,0);
			        m_RigidBody2D.angularVelocity = 0.0f;
			    }
			    else
			    {
			    	if(m_UseMoveToPositionDirectly)
			    	{
			    		Debug.Log(GetInstanceID() + " original pos: " + m_RigidBody2D.transform.position + ", object to follow post: " + m_ObjectToFollow.transform.position);
						// MovePosition takes a Vector2, so the target's z is dropped here.
						m_RigidBody2D.MovePosition(m_ObjectToFollow.transform.position);
						Debug.Log(GetInstanceID() + " oew pos set to: " + m_RigidBody2D.transform.position + ", object to follow post: " + m_ObjectToFollow.transform.position);
			    	}
			    	else
			    	{
					    // Unlike the 3D follower, the desired speed does not scale with distance.
					    // It is always m_SpeedToFollowAt toward the target.
					    Vector2 direction = (m_ObjectToFollow.transform.position - m_RigidBody2D.transform.position).normalized;
					    Vector2 force = m_SpeedToFollowAt * direction;
					    // Subtracting the current velocity steers toward the desired velocity.
					    // ForceMode2D.Force spreads this over time and mass, so with mass 1, a
					    // 0.02 s step and m_TimeToAccelerate 0.5, each step closes 4% of the
					    // velocity gap. A smaller value closes it faster, and the value must be
					    // above zero.
					    Vector2 forceToUse = force - m_RigidBody2D.velocity;
					    m_RigidBody2D.AddForce(forceToUse / m_TimeToAccelerate, ForceMode2D.Force);
					}

					// Rotate as well
					m_RigidBody2D.transform.rotation = Quaternion.Slerp(m_RigidBody2D.transform.rotation, m_ObjectToFollow.transform.rotation, Time.deltaTime * m_RotationTrackingRate);
		    	}
		    }
		}
	}
}
