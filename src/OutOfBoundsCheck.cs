using UnityEngine;
using System.Collections;

/// <summary>
/// Level bounds: kills living things that leave and freezes other physical objects after a delay.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class OutOfBoundsCheck : SceneObject
{
	[SerializeField]
	private float m_DelayTillFreezeOutOfBoundsObject = 2.0f;
	[SerializeField]
	private float m_TimeAfterBeingInitialisedObjCanBeChecked = 0.2f;

	[SerializeField]
	private float m_YOffsetForEndlessMode = 65.0f;
	protected override void Start()
	{
		base.Start();

		if(LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			// Endless mode raises the bounds by the configured offset, 65 units by default.
			transform.position = new Vector3( transform.position.x, transform.position.y + m_YOffsetForEndlessMode, transform.position.z);
		}
	}

	private void OnTriggerExit2D (Collider2D other)
	{
		switch(other.name)
		{
		case MechanicsController.PhysicalObjectPrimaryColliderName:
		case MechanicsController.PhysicalObjectDeadColliderName:
			// If the game is over, then don't signal them disappearing so won't get more hate!
			if(LevelManager.instance.m_GameState != GameState.DeathSequence)
			{
				PhysicalObject physicalObject = other.transform.parent.GetComponent<PhysicalObject>();
				// Objects whose active collider is already disabled are ignored, avoiding repeat
				// handling.
				if(physicalObject != null && physicalObject.m_ActiveCollider.enabled)
				{
					if(other.name == MechanicsController.PhysicalObjectPrimaryColliderName)
					{
						// If a living thing got outside of the level bounds
						// then kill it instantly
						// prevents living dead things from floating offscreen
						LivingThing livingThing = other.transform.parent.GetComponent<LivingThing>();
						if(livingThing != null)
						{
							// Gives feedback that they died, then prevents the same check below skipping them and continuing to load the end screen
							livingThing.Kill(CauseOfDeath.OutOfLevelBounds);
							if(livingThing.tag == "Player")
							{
								// The player is only killed here; the death flow handles them, so
								// they are not frozen.
								return;
							}
						}
					}

					// Don't do a hard disable on them. It causes them to pop at the end of pulling the flag
					// instead, just put them static, preventing them moving, but keeping them still in place
					if(Time.time > physicalObject.m_TimeLastReset + m_TimeAfterBeingInitialisedObjCanBeChecked)
					{
						StartCoroutine("CR_StopObjectAfterDelay", physicalObject);
					}
				}
			}
			break;
		}
	}

	private IEnumerator CR_StopObjectAfterDelay(PhysicalObject physicalObject)
	{
		yield return new WaitForSeconds(m_DelayTillFreezeOutOfBoundsObject);
		if(physicalObject != null)
		{
			physicalObject.Deactivate();
		}
	}

	protected override void Reset()
	{
		// Stops all pending freezes by name so objects from the previous run are not deactivated
		// after a reset.
		StopCoroutine("CR_StopObjectAfterDelay");
	}
}
