/*
 * Tracks whether a physics object is alive, how hot it is, and how it dies from heat or hard
 * impacts. Physics callbacks count contacts and snapshot speed each fixed step, while Update heats
 * the object while it is in a hot area, cools it after a delay once it leaves, and scales the
 * sizzle sound and particles by temperature. HeatUp starts the burn effects and calls Kill once
 * the temperature passes the limit. Kill swaps to the dead collider, and Reset restores the living
 * state and clears the burn effects.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;

public class PhysicalDestructible : PhysicalObject 
{
	/// <summary>
	/// Contact count from the previous physics step, copied in FixedUpdate from the counter that
	/// OnCollisionStay2D increments.
	/// </summary>
	public int m_NumObjectsTouchingMeLastFrame { get; private set; }
	public float m_SqrVelocityLastFrame { get; protected set; }
	public float m_LastTimeGotBurnt { get; protected set; }
	public float m_Temperature { get; protected set; }
	public bool m_Alive { get; protected set; }
	
	private FMOD.Studio.EventInstance m_SoundEventLavaBurn;
	private ParticleSystem m_ParticleSystemSizzling;
	private Collider2D m_ColliderDead;
	/// <summary>
	/// Temperature that cooling stops at and that Reset restores.
	/// </summary>
	private float m_BaseTemperature;
	private float m_ParticlesSizzlingStartSizeMax;
	private float m_ParticlesSizzlingEmissionMax;
	private bool m_InHotArea;
	/// <summary>
	/// Degrees added on every Update frame while inside the current hot area; it is not scaled by
	/// deltaTime.
	/// </summary>
	private float m_HeatTransferRateOfCurrentHotArea;
	protected int m_NumObjectsTouchingMeThisFrame;

	[SerializeField] private ParticleSystem m_ParticlePrefabSizzling;
	[SerializeField] private float m_MaxTempCanWithstand = 500.0F;
	[SerializeField] private float m_TimeBeforeCoolingDownAfterLeavingHeat = 0.5F;
	[SerializeField] private float m_TemperatureReturnToNormalRate = 200.0F; // Degrees per second
	[SerializeField] private float m_TimeToBurnForAfterDeathFromHeat = 4.0F;
	[SerializeField] private float m_SizzleParticlesFractionOfMaxSizeToStartAt = 0.3F;
	[SerializeField] protected float m_CollisionEnergyNeededToDestroy = 50.0F;

	protected override void Awake ()
	{
		base.Awake();

		// The dead collider is found by the child name "Collision_Dead"; Kill enables it and Reset
		// disables it again.
		GameObject colliderDeadGO = transform.Find("Collision_Dead").gameObject;
		Util.WarnIfObjectNull(() => colliderDeadGO);
		m_ColliderDead = colliderDeadGO.GetComponent<Collider2D>();
		Util.WarnIfObjectNull(() => m_ColliderDead);

		if (m_ParticlePrefabSizzling != null)
		{
			// The sizzle system is parented without keeping world position. Its prefab emission
			// rate and start size are recorded as the maximums that Update scales down by
			// temperature.
			m_ParticleSystemSizzling = Instantiate(m_ParticlePrefabSizzling, transform, false);
			m_ParticlesSizzlingEmissionMax = m_ParticleSystemSizzling.emission.rateOverTime.constant;
			m_ParticlesSizzlingStartSizeMax = m_ParticleSystemSizzling.main.startSize.constant;
		}
	}

	/// <summary>
	/// Unity runs FixedUpdate before the physics step's collision callbacks, so the count moved
	/// here is the total from the previous step. It is then zeroed for the next step.
	/// </summary>
	protected virtual void FixedUpdate ()
	{
		if (m_Alive)
		{
			m_SqrVelocityLastFrame = m_RigidBody.velocity.sqrMagnitude;

			m_NumObjectsTouchingMeLastFrame = m_NumObjectsTouchingMeThisFrame;
			m_NumObjectsTouchingMeThisFrame = 0;
		}
	}

	/// <summary>
	/// Every branch below runs only while alive, so a dead object neither heats nor cools.
	/// </summary>
	protected virtual void Update ()
	{
		if (m_Alive)
		{
			// Shows the temperature on the debug display only for the object that carries a
			// PlayerController.
			if (DebugHud.instance.m_DebugMode == DebugMode.Player)
			{
				PlayerController player = GetComponent<PlayerController>();
				if (player != null)
				{
					DebugHud.instance.AddDebugTextLineUpdate("Player Temp : " + m_Temperature);
					DebugHud.instance.EndDebugTextOutputThisFrame(DebugMode.Player);
				}
			}
			
			if (m_InHotArea)
			{
				HeatUp(m_HeatTransferRateOfCurrentHotArea);
			}
			else if (m_Temperature > m_BaseTemperature)
			{
				// Cooling waits until the delay after the last HeatUp call has passed. With the
				// defaults, cooling starts 0.5 s after the last heat and drops 200 degrees per
				// second, clamped at the base temperature.
				if (Time.time > m_LastTimeGotBurnt + m_TimeBeforeCoolingDownAfterLeavingHeat)
				{
					m_Temperature -= m_TemperatureReturnToNormalRate * Time.deltaTime;
					
					if (m_Temperature < m_BaseTemperature)
					{
						m_Temperature = m_BaseTemperature;
					}
				}
			}
			else if (m_ParticleSystemSizzling != null && m_ParticleSystemSizzling.isEmitting)
			{
				OnCooledDownToNormal();
			}

			if (m_ParticleSystemSizzling != null && m_ParticleSystemSizzling.isPlaying)
			{
				// Feeds the temperature as a fraction of the limit to the "hot" sound parameter.
				float fractionOfMaxTemp = m_Temperature/m_MaxTempCanWithstand;
				SoundManagerParameter eventParameter = new SoundManagerParameter("hot", fractionOfMaxTemp);
				SoundManager.Instance.UpdateEventParameter(m_SoundEventLavaBurn, eventParameter);

				// Remaps the fraction from 0..1 to the range start fraction..1 so the sizzle never
				// drops below that share of full size. With the defaults, 250 of 500 degrees gives
				// 0.5 * 0.7 + 0.3 = 0.65, so emission and start size are 65% of their maximums.
				fractionOfMaxTemp = fractionOfMaxTemp * (1.0F - m_SizzleParticlesFractionOfMaxSizeToStartAt) + m_SizzleParticlesFractionOfMaxSizeToStartAt;

				// The emission curve is copied, changed and written back to the module.
				ParticleSystem.MinMaxCurve particleEmissionMinMax = m_ParticleSystemSizzling.emission.rateOverTime;
				particleEmissionMinMax.constant = m_ParticlesSizzlingEmissionMax * fractionOfMaxTemp;
				ParticleSystem.EmissionModule emissionModule = m_ParticleSystemSizzling.emission;
				emissionModule.rateOverTime = particleEmissionMinMax;

				ParticleSystem.MainModule mainModule = m_ParticleSystemSizzling.main;
				mainModule.startSizeMultiplier = m_ParticlesSizzlingStartSizeMax * fractionOfMaxTemp;
			}
		}
	}

	/// <summary>
	/// Called once per touching collider on each physics step, so this counts contacts for the step
	/// that FixedUpdate resets.
	/// </summary>
	protected virtual void OnCollisionStay2D (Collision2D collisionInfo)
	{
		m_NumObjectsTouchingMeThisFrame++;
	}

	protected override void ImpactWithSurface (float collisionEnergy, bool collidedWithStaticSurface)
	{
		base.ImpactWithSurface(collisionEnergy, collidedWithStaticSurface);

		// Only living objects that strike a static surface can be destroyed by an impact.
		if (m_Alive && collidedWithStaticSurface)
		{
			if (HitWithEnoughEnergyToDestroy(collisionEnergy))
			{
				Debug.Log("Object: " + name + " impact with surface with collision energy: " + collisionEnergy + ", which is greater than energy needed to destroy : " + m_CollisionEnergyNeededToDestroy);
				ImpactWithEnoughEnergyToDestroy();
			}
		}
	}

	protected virtual bool HitWithEnoughEnergyToDestroy (float collisionEnergy)
	{
		// The check is strictly greater than the limit, so with the default limit energy 50
		// survives and 50.1 destroys.
		if (collisionEnergy > m_CollisionEnergyNeededToDestroy)
		{
			return true;
		}

		return false;
	}

	protected virtual void ImpactWithEnoughEnergyToDestroy ()
	{
		Kill(CauseOfDeath.HitSurfaceHard);
	}

	/// <summary>
	/// Only stores the rate; the heating itself happens in Update while the flag is set.
	/// </summary>
	public virtual void OnHotAreaEntered (float degreesToHeatPerFrame)
	{
		m_InHotArea = true;
		m_HeatTransferRateOfCurrentHotArea = degreesToHeatPerFrame;
	}
	
	public virtual void OnHotAreaLeft ()
	{
		m_InHotArea = false;
	}
	
	protected virtual void OnCooledDownToNormal ()
	{
		// Stops the burn sound with the fade flag set and stops the sizzle particles.
		SoundManager.Instance.StopEvent(m_SoundEventLavaBurn, true);
		
		m_ParticleSystemSizzling.Stop();
	}
	
	/// <summary>
	/// Records the time of the most recent heat, which is where Update measures the cooling delay
	/// from.
	/// </summary>
	public virtual void HeatUp (float degrees)
	{
		m_Temperature += degrees;
		m_LastTimeGotBurnt = Time.time;
		
		// Burn sound and particles start only when the sizzle system is not already playing, so
		// repeated heating does not start more sound instances.
		if (m_ParticleSystemSizzling != null && !m_ParticleSystemSizzling.isPlaying)
		{
			m_SoundEventLavaBurn = SoundManager.Instance.PlayEvent("event:/FX/Enviro/ObjectOnLava", transform);
			
			m_ParticleSystemSizzling.Play();
		}

		// Kill clears m_Alive, so this runs once per life, and the burn-out coroutine is started
		// only once.
		if (m_Alive && m_Temperature > m_MaxTempCanWithstand)
		{
			Kill(CauseOfDeath.ExceededMaxTemperature);
			StartCoroutine("CR_StopBurningAfterDelay");
		}
	}

	/// <summary>
	/// Lets the object burn visibly for the set time after dying from heat. It then stops the sound
	/// and particles and sets the start size to zero, but only if the object is still dead and no
	/// reset revived it.
	/// </summary>
	private IEnumerator CR_StopBurningAfterDelay ()
	{
		yield return new WaitForSeconds(m_TimeToBurnForAfterDeathFromHeat);

		if (!m_Alive && m_ParticlePrefabSizzling != null)
		{
			SoundManager.Instance.StopEvent(m_SoundEventLavaBurn, true);
			m_ParticleSystemSizzling.Stop();
			
			ParticleSystem.MainModule mainModule = m_ParticleSystemSizzling.main;
			mainModule.startSizeMultiplier = 0.0F;
		}
	}

	public virtual void Kill (CauseOfDeath causeOfDeath)
	{
		m_Alive = false;
		
		// Clears the hot-area flag through the virtual method, so subclass overrides of
		// OnHotAreaLeft also run.
		if (m_InHotArea)
		{
			OnHotAreaLeft();
		}
		
		m_ParticleSystemSplashedInsideWaterfall.Stop();

		// A pounce by the cat keeps the main collider; any other death swaps to the dead collider.
		if (causeOfDeath != CauseOfDeath.PouncedOnByCat)
		{
			m_ColliderMain.enabled = false;
			m_ColliderDead.enabled = true;
		}
		
		// This is used for collision to add force off of the object, so if we pounced on the cat let it still push it away as it's still referenced to active collider
		// Otherwise it is the dead collider that took over.
		m_ActiveCollider = causeOfDeath == CauseOfDeath.PouncedOnByCat ? m_ColliderMain : m_ColliderDead;
	}

	/// <summary>
	/// Restores the living state. The dead collider is turned off, the speed snapshot and
	/// temperature are reset, and the hot-area flag is cleared.
	/// </summary>
	protected override void Reset ()
	{
		base.Reset();
		
		m_Alive = true;

		m_ColliderDead.enabled = false;

		m_SqrVelocityLastFrame = 0.0F;

		m_Temperature = m_BaseTemperature;
		
		OnHotAreaLeft();

		if (m_ParticlePrefabSizzling != null)
		{
			// Stopping the coroutine by the same string name it was started with keeps a delayed
			// burn-out from firing after the reset. The particles are then cleared and shrunk to
			// zero size.
			StopCoroutine("CR_StopBurningAfterDelay");

			m_ParticleSystemSizzling.Stop();
			m_ParticleSystemSizzling.Clear();

			ParticleSystem.MainModule mainModule = m_ParticleSystemSizzling.main;
			mainModule.startSizeMultiplier = 0.0F;
		}
	}

	protected override void ResetOnceOnFirstTimeSubSceneLoad ()
	{
		base.ResetOnceOnFirstTimeSubSceneLoad();

		// To counter small scale objects potentially becoming static and never reset their scale
		transform.localScale = transform.root.localScale;
	}
}
