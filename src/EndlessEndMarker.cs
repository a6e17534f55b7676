using UnityEngine;

/// <summary>
/// Sends OnReachedEnd once per instance, either when triggered or when a resurrection places the
/// player above this marker.
/// </summary>
public class EndlessEndMarker : MonoBehaviour, ITriggerable
{
	private Triggerable m_Triggerable;

	private int m_NumTimesTriggeredEvent;

	public delegate void EndlessEndMarkerAction ();
	public static event EndlessEndMarkerAction OnReachedEnd;

	private void Awake()
	{
		m_Triggerable = GetComponent<Triggerable>();
		Util.WarnIfObjectNull(() => m_Triggerable);
	}

	private void Start()
	{
		IntroSequence.OnPlayerResurrectionFinished += HandleEventResurrectFinished;
	}

	private void OnDestroy()
	{
		IntroSequence.OnPlayerResurrectionFinished -= HandleEventResurrectFinished;
	}

	#region ITriggerable implementation

	public void PerformTriggeredAction ()
	{
		// The counter is never reset here, so later triggers on this instance are ignored.
		if( m_NumTimesTriggeredEvent == 0 )
		{
			m_NumTimesTriggeredEvent++;
			Debug.Log("End marker triggered: " + this.name + ", instance id: " + GetInstanceID() + ", num times triggered: " + m_NumTimesTriggeredEvent);
			SendEventReachedEnd();
		}
	}

	#endregion

	// The climber reaching the top of the sub-scene triggers the marker; nothing else calls its Triggerable.
	private void OnTriggerEnter2D(Collider2D other)
	{
		if( other.name == MechanicsController.PhysicalObjectPrimaryColliderName && other.transform.parent != null && other.transform.parent.CompareTag("Player") )
		{
			m_Triggerable.AttemptToTrigger();
		}
	}

	private void HandleEventResurrectFinished(Vector2 playerPos)
	{
		// Had the case of a weird situation where the flagpole was a little above the player so they couldn't
		// trigger it and then the end flag came up
		// as the player disconnected from the grapple so it looked like they'd won but hadn't
		// Checking it's the first time they've resurrected
		// so this only happens if for some reason they died AFTER triggering the flagpole and so have already disconnected it
		if( m_NumTimesTriggeredEvent == 0 )
		{
			// Only a marker below the player's resurrection point is forced, since the player can
			// no longer reach it to trigger it.
			if( transform.position.y < playerPos.y )
			{
				Debug.Log ("Triggering endlessMarker on resurrect since it's y position is " + transform.position.y + " but player is above at " + playerPos.y);
				m_Triggerable.AttemptToTrigger();
			}
		}
	}

	public void SendEventReachedEnd()
	{
		if(OnReachedEnd != null)
		{
			OnReachedEnd();
		}
	}
}
