/*
 * Drags objects down inside a waterfall trigger and scrolls its water texture. On entry, an object
 * gets a one-off spin impulse, reduced for heavy objects, and is told it entered. While inside, a
 * force on each physics step steers its velocity toward a fixed downward speed with optional noise
 * sway, and a player is knocked off the grapple. On exit the object is told it left. The waterfall
 * sound starts each time a level begins.
 */
using UnityEngine;

public class Waterfall : MonoBehaviour
{
	[SerializeField]
	private Renderer m_WaterWithAnimatingUvs;

	[SerializeField]
	private Transform m_SoundPosition;

	[SerializeField]
	private bool m_ApplySideWaysForce;

	[SerializeField]
	private float m_ForceDownward = 20.0f;
	[SerializeField]
	private float m_ForceToTheSideMax = 10.0f;

	private Vector2 m_UvOffset = Vector2.zero;
	[SerializeField]
	private float m_WaterAnimRate = 2.0f;

	[SerializeField]
	private float m_TorqueOnBeingPulledDown = 200.0f;
	[SerializeField]
	private float m_TimeToAccelerateToWaterfallForce = 0.25f;

	[SerializeField]
	private float m_AmountToScaleDownForceForLargeObjects = 0.2f;

	[SerializeField]
	private string m_TextureName = "_MainTex";

	private void Awake()
	{
		Util.WarnIfObjectNull(() => m_WaterWithAnimatingUvs);
		Util.WarnIfObjectNull(() => m_WaterWithAnimatingUvs.materials[0]);
	}

	private void Start()
	{
		LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
	}

	private void OnDestroy()
	{
		LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		switch(other.name)
		{
		case MechanicsController.PhysicalObjectPrimaryColliderName:
		case MechanicsController.PhysicalObjectDeadColliderName:
			PhysicalObject physicalObject = other.transform.parent.GetComponent<PhysicalObject>();
			if(physicalObject != null)
			{
				float newTorqueObjectOnBeingPulledDown = m_TorqueOnBeingPulledDown;

				// Prevents them flipping too easily
				if(physicalObject.m_RigidBody.mass > LevelManager.instance.m_MassAboveWhichObjectConsideredHeavy)
				{
					newTorqueObjectOnBeingPulledDown *= m_AmountToScaleDownForceForLargeObjects;
				}

				physicalObject.m_RigidBody.AddTorque(newTorqueObjectOnBeingPulledDown, ForceMode2D.Impulse);
				
				physicalObject.WaterfallEntered(this);
			}
			break;
		}
	}
	
	private void OnTriggerExit2D(Collider2D other)
	{
		switch(other.name)
		{
		case MechanicsController.PhysicalObjectPrimaryColliderName:
		case MechanicsController.PhysicalObjectDeadColliderName:
			PhysicalObject physicalObject = other.transform.parent.GetComponent<PhysicalObject>();
			if(physicalObject != null)
			{
				physicalObject.WaterfallLeft();
			}
			break;
		}
	}

	private void OnTriggerStay2D(Collider2D other)
	{
		switch(other.name)
		{
		case MechanicsController.PhysicalObjectPrimaryColliderName:
		case MechanicsController.PhysicalObjectDeadColliderName:
			PhysicalObject physicalObject = other.transform.parent.GetComponent<PhysicalObject>();
			if(physicalObject != null)
			{
				float sidewaysVelocity = 0.0f;
				if(m_ApplySideWaysForce)
				{
					// Example: a noise value of 0.7 with a maximum of 10 gives a sideways speed of
					// 2.
					sidewaysVelocity = (Util.PerlinNoise(LevelManager.instance.GetTimeBeenPlayingLevel(), 0.0f) - 0.5f) * m_ForceToTheSideMax;
				}

				Vector2 desiredVelocity = new Vector2(sidewaysVelocity, -m_ForceDownward);
				Vector2 changeInVelocity = desiredVelocity - physicalObject.m_RigidBody.velocity;

				if(physicalObject.m_RigidBody.mass > LevelManager.instance.m_MassAboveWhichObjectConsideredHeavy)
				{
					changeInVelocity = changeInVelocity * m_AmountToScaleDownForceForLargeObjects;
				}
				
				// Force is mass times velocity change divided by the acceleration time. Example:
				// mass 2, velocity (0, -5), desired (0, -20) and time 0.25 give a change of (0,
				// -15) and a force of (0, -120). Heavy objects have the change scaled down first.
				physicalObject.m_RigidBody.AddForce(physicalObject.m_RigidBody.mass * changeInVelocity / m_TimeToAccelerateToWaterfallForce, ForceMode2D.Force);

				PlayerController player = other.transform.parent.GetComponent<PlayerController>();
				if(player != null)
				{
					if(player.m_Grapple.m_GrappleAttached)
					{
						// Being in the water breaks an attached grapple; this is checked on every
						// physics step.
						player.DisconnectFromGrapple();
					}
				}
			}
			break;
		}
	}
	
	private void LateUpdate()
	{
		// Water UV animation
		
		m_UvOffset.y += m_WaterAnimRate*Time.deltaTime;
		if(m_WaterWithAnimatingUvs.enabled)
		{
			// Scrolling is skipped while the renderer is disabled, but the offset keeps advancing,
			// so the water does not resume from its old position.
			m_WaterWithAnimatingUvs.materials[0].SetTextureOffset(m_TextureName, m_UvOffset);
		}
	}

	private void HandleEventPlayerStartingLevel()
	{
		SoundManager.Instance.PlayEvent("event:/FX/Enviro/MountainAmbienceWaterfall", m_SoundPosition);
	}
}
