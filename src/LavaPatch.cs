/*
 * Tells a PhysicalDestructible when its primary collider enters or leaves this lava. On entry it
 * passes the level's heat transfer rate scaled to one physics step.
 */
using UnityEngine;

public class LavaPatch : MonoBehaviour
{
	private float m_RateOfHeatTransfer;
	
	private void Start()
	{
		m_RateOfHeatTransfer = LevelManager.instance.m_LavaPatchHeatTransferRate;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		switch( other.name )
		{
		case MechanicsController.PhysicalObjectPrimaryColliderName:
			PhysicalDestructible destructible = other.transform.parent.GetComponent<PhysicalDestructible>();
			if(destructible != null)
			{
				// Example: a rate of 50 with a 0.02 s fixed step passes 1. This is sent once per
				// entry, not on every step.
				destructible.OnHotAreaEntered(m_RateOfHeatTransfer * Time.fixedDeltaTime);
			}
			break;
		}
	}
	
	private void OnTriggerExit2D(Collider2D other)
	{
		switch( other.name )
		{
		case MechanicsController.PhysicalObjectPrimaryColliderName:
			PhysicalDestructible destructible = other.transform.parent.GetComponent<PhysicalDestructible>();
			if(destructible != null)
			{
				destructible.OnHotAreaLeft();
			}
			break;
		}
	}
}
