/*
 * Kills any LivingThing whose primary physics collider enters this trigger, and flashes the zone's
 * first material yellow for one second as feedback.
 */
using UnityEngine;
using System.Collections;

public class InstaDeathZone : MonoBehaviour
{
	private Material m_HazardMaterial;

	private Color m_OriginialHazardColor;

	private void Awake()
	{
		m_HazardMaterial = GetComponent <Renderer>().materials[0];
		m_OriginialHazardColor = m_HazardMaterial.color;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		switch( other.name )
		{
		case MechanicsController.PhysicalObjectPrimaryColliderName:
			{
				LivingThing livingThing = other.transform.parent.GetComponent<LivingThing>();
				if(livingThing != null)
				{
					m_HazardMaterial.color = Color.yellow;
					// Stopping before starting restarts the one-second timer on each kill, so
					// back-to-back kills keep the zone yellow until a second after the last one.
					StopCoroutine("CR_ReturnHazardBackToNormal");
					StartCoroutine("CR_ReturnHazardBackToNormal");
					livingThing.Kill(CauseOfDeath.DeathZone);
				}
			}
			break;
		}
	}

	private IEnumerator CR_ReturnHazardBackToNormal()
	{
		yield return new WaitForSeconds(1.0f);
		m_HazardMaterial.color = m_OriginialHazardColor;
	}
}
