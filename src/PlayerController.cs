/*
 * Extends the living creature for the player. It spawns the character model that follows the
 * grapple joints, links the grapple to animal captures, and releases the grapple when the player
 * is kicked, dazed, caught or hit by an avalanche. When the player is destroyed by impact, a lower
 * energy threshold applies while the grapple line is attached. Kill is blocked outside normal game
 * state. Kills, resets and injury hits are broadcast through static events, and the subscription
 * to the grapple-connected event made in Start is removed in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;

[RequireComponent (typeof(GrappleScript))]
public class PlayerController : LivingThing
{
	/// <summary>
	/// Time of the last DisconnectFromGrapple call, which OnHitByAvalanche uses to limit how often
	/// an avalanche knocks the player off the line.
	/// </summary>
	public float m_LastTimeDisconnectedFromGrapple { get; private set; }
	
	protected FMOD.Studio.EventInstance m_SoundEventPlayerVoiceBurning;
	protected FMOD.Studio.EventInstance m_SoundEventDazedCartoonEffect;
	private GrappleFollower m_GrappleFollower;
	public GrappleScript m_Grapple { get; private set; }

	[SerializeField] private GameObject m_SwingableCharacter;
	[SerializeField] private GameObject m_AttachJointCharacter;
	[SerializeField] private GameObject m_AttachJointGrapple;
	[SerializeField] private float m_AvalancheSpeedThatDisconnectsGrapple = 10.0F;
	[SerializeField] private float m_MinTimeBetweenKnockOffGrappleFromAvalance = 0.84F;
	[SerializeField] private float m_CollisionEnergyNeededToDestroyWhenOnLine = 45.0F;

	protected override void Awake () 
	{
		base.Awake();

		m_Grapple = GetComponent<GrappleScript>();

		// Sets the sound event names used by the inherited impact handling.
		m_SoundNameCollisionImpactGrunt = "event:/FX/Character/HitWallGrunt";
		m_SoundNameCollisionImpact = "event:/FX/Character/HitWall";
	}

	protected override void Start () 
	{
		base.Start();

		if (m_SwingableCharacter == null)
		{
			Debug.LogError("Could not spawn swingable character, was not specified in player controller");
		}
		else
		{
			// The model is spawned at the player's position and rotation without a parent. The
			// grapple follower inside it is given both attach joints to track, and any missing
			// piece is logged as an error instead.
			GameObject spawnedModel = Instantiate(m_SwingableCharacter, transform.position, transform.rotation);
			m_GrappleFollower = spawnedModel.GetComponentInChildren<GrappleFollower>();

			if (m_GrappleFollower == null)
			{
				Debug.LogError("Cannot get spawned character mesh to follow player since there is no grapple follower on it");
			}
			else if (m_AttachJointCharacter == null)
			{
				Debug.LogError("No attach joint for main character specified, cannot get the character mesh to follow the player");
			}
			else if (m_AttachJointGrapple == null)
			{
				Debug.LogError("No attach joint specified for grapple arm, cannot get the character mesh to follow the player");
			}
			else
			{
				m_GrappleFollower.InitialiseWithObjectsToFollow(m_AttachJointCharacter, m_AttachJointGrapple);
			}
		}

		GrappleHook.OnGrappleConnectedToTarget += HandleEventGrappleConnectedToTarget;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Removing the handler from the static event stops it from being invoked on a destroyed
		// player.
		GrappleHook.OnGrappleConnectedToTarget -= HandleEventGrappleConnectedToTarget;
	}

	/// <summary>
	/// Empty override, so the player skips whatever the base class does here.
	/// </summary>
	protected override void ResetPositionAndRotation()
	{
	}

	public override void OnHotAreaEntered (float heatTransferRate)
	{
		base.OnHotAreaEntered(heatTransferRate);

		// Any earlier burning voice is stopped without fading before a new one starts, so entering
		// hot areas again does not layer voices. The voice is attached to the camera.
		SoundManager.Instance.StopEvent(m_SoundEventPlayerVoiceBurning, false);
		m_SoundEventPlayerVoiceBurning = SoundManager.Instance.PlayEvent("event:/FX/Character/PlayerOnLava", Camera.main.transform);		
	}

	public override void OnHotAreaLeft ()
	{
		base.OnHotAreaLeft();
		SoundManager.Instance.StopEvent(m_SoundEventPlayerVoiceBurning, true);
	}

	protected override void OnHitByAvalanche (GameObject avalancheParticleSys)
	{
		base.OnHitByAvalanche(avalancheParticleSys);

		// Avalanche hits are ignored while dead or climbing.
		if (m_Behaviour != BehaviourState.Dead && m_Behaviour != BehaviourState.Climbing)
		{
			// Compares the change in squared speed against the squared threshold. Going from speed
			// 2 to 11 gives 121 - 4 = 117, which is more than 10 * 10 = 100, so the hit counts.
			if (Mathf.Abs(m_SqrVelocityLastFrame - m_RigidBody.velocity.sqrMagnitude) > m_AvalancheSpeedThatDisconnectsGrapple * m_AvalancheSpeedThatDisconnectsGrapple)
			{
				SendEventPlayerInjuryCollision(1.0F);

				// Within 0.84 s of the last disconnect, the hit still sends the injury event but
				// does not release the grapple again.
				if (Time.time > m_LastTimeDisconnectedFromGrapple + m_MinTimeBetweenKnockOffGrappleFromAvalance)
				{
					DisconnectFromGrapple();
				}
			}
		}
	}

	public void DisconnectFromGrapple()
	{
		m_Grapple.RetractGrappleLineBackToPlayer();
		m_LastTimeDisconnectedFromGrapple = Time.time;
	}

	protected override void InjuryFromImpact (float collisionEnergyFactor)
	{
		base.InjuryFromImpact(collisionEnergyFactor);
		// Shakes the camera after the base injury handling, then passes the impact factor to
		// injury listeners.
		CameraShaker.instance.StartCamShake(ShakeType.WallCollision);

		SendEventPlayerInjuryCollision(collisionEnergyFactor);
	}

	protected override bool HitWithEnoughEnergyToDestroy (float collisionEnergy)
	{
		float energyNeedToDestroy = m_CollisionEnergyNeededToDestroy;

		// An attached grapple swaps the inherited threshold for the on-line one, which defaults to
		// 45, so the player is easier to destroy while swinging. The check is still strictly
		// greater than the threshold.
		if (m_Grapple.m_GrappleAttached)
		{
			energyNeedToDestroy = m_CollisionEnergyNeededToDestroyWhenOnLine;
		}

		if (collisionEnergy > energyNeedToDestroy)
		{
			return true;
		}

		return false;
	}

	protected override void ImpactWithSurfaceHardEnoughToDaze ()
	{
		// Heavy camera shake comes first. After the base daze handling, the dazed sound starts and
		// the grapple is released.
		CameraShaker.instance.StartCamShake(ShakeType.WallCollisionHeavy);
		
		base.ImpactWithSurfaceHardEnoughToDaze();
		
		m_SoundEventDazedCartoonEffect = SoundManager.Instance.PlayEvent("event:/FX/Character/Dazed", transform);
		
		DisconnectFromGrapple();
	}

	protected override void StopDazedEffects (bool fadeAway)
	{
		base.StopDazedEffects(fadeAway);
		// The dazed sound is stopped with the same fade setting that the base class receives.
		SoundManager.Instance.StopEvent(m_SoundEventDazedCartoonEffect, fadeAway);
	}

	public override void ApplyImpulseForce (Vector2 sourcePosition, float impulseForce, float angularVelocityToApply)
	{
		// Plays the kick sound and releases the grapple before the base call applies the impulse.
		// Camera shake and a half-strength injury event follow.
		SoundManager.Instance.PlayOneShotSound("event:/FX/Character/PlayerKicked", transform);
		
		DisconnectFromGrapple();

		base.ApplyImpulseForce(sourcePosition, impulseForce, angularVelocityToApply);

		CameraShaker.instance.StartCamShake(ShakeType.KickedByGoat);

		SendEventPlayerInjuryCollision(0.5F);
	}

	public override void CaughtByAnimal (Animal animal)
	{
		base.CaughtByAnimal(animal);

		// Re-enables the active collider after the base capture handling, then drops the grapple.
		m_ActiveCollider.enabled = true;

		DisconnectFromGrapple();
	}

	/// <summary>
	/// Started when the grapple connects while the player is held. It keeps its own reference to
	/// the capturing animal and joins that animal's body to the player's fixed joint, so the animal
	/// swings with the player. The coroutine checks once per frame until the animal stops hanging
	/// on.
	/// </summary>
	private IEnumerator CR_AnimalHangingOntoPlayer()
	{
		ChangeBehaviourState(BehaviourState.CaughtByAnimalAndSwinging);

		// Connect the animal to the fixed joint so that it (the animal) can pull on the player when the player
		// swings around
		Animal animalThatCaughtMe = m_AnimalThatHasCaughtMe;
		FixedJoint2D attachJoint = GetComponent<FixedJoint2D>();
		if (attachJoint != null)
		{
			attachJoint.connectedBody = animalThatCaughtMe.m_RigidBody;
			attachJoint.enabled = true;
		}
		else
		{
			Debug.LogError("Cannot attach animal to hang from player as player has no FixedJoint2D");
		}

		while (animalThatCaughtMe.m_Behaviour == BehaviourState.HangingOntoSwinger)
		{
			yield return new WaitForEndOfFrame();
		}

		if (attachJoint != null)
		{
			// The joint is cleared only once the player is alive again.
			while (!m_Alive)
			{
				yield return new WaitForEndOfFrame();
			}

			// Animal has let go, so get rid of the joint
			attachJoint.connectedBody = null;
			attachJoint.enabled = false;
		}

		// Returns to normal only if no other state change, such as death, has replaced the
		// swinging state in the meantime.
		if (m_Behaviour == BehaviourState.CaughtByAnimalAndSwinging)
		{
			ReturnToNormalBehaviour();
		}
	}

	private void HandleEventGrappleConnectedToTarget (Vector2 target)
	{
		// Only a grapple connection made while caught hands control to the hanging coroutine.
		if (m_Behaviour == BehaviourState.CaughtByAnimal)
		{
			m_AnimalThatHasCaughtMe.OnPreyConnectingGrappleWhilstCaptured();
			StartCoroutine("CR_AnimalHangingOntoPlayer");
		}
	}

	public override void Kill (CauseOfDeath causeOfDeath)
	{
		// Do not kill the player if the game isn't in the state that the player can be killed
		if (LevelManager.instance.m_GameState != GameState.Normal)
		{
			return;
		}

		// The burning voice is stopped and listeners get the cause and the furthest distance
		// climbed before the base kill runs.
		SoundManager.Instance.StopEvent(m_SoundEventPlayerVoiceBurning, true);
		SendEventPlayerKilled(causeOfDeath, m_Grapple.m_MaxDistanceClimbedSoFar);
		base.Kill(causeOfDeath);

		if (causeOfDeath == CauseOfDeath.FellOutOfLevel)
		{
			SoundManager.Instance.PlayEvent("event:/FX/Character/PlayerFallingOut", transform);
		}
	}

	public void EnableForGameplay()
	{
		// Makes the body respond to physics again. The collider gets back its active name, and
		// toggling it off and on makes the physics engine register it afresh.
		m_RigidBody.isKinematic = false;

		m_ColliderMain.name = "Collision_Main";
		m_ColliderMain.enabled = false;
		m_ColliderMain.enabled = true;
	}

	protected override void Reset ()
	{
		base.Reset();

		// The dazed sound is cut without fading and the grapple line snaps back to the player. The
		// reset-complete event is then sent, and the main collider is renamed until
		// EnableForGameplay restores its name.
		SoundManager.Instance.StopEvent(m_SoundEventDazedCartoonEffect, false);
		m_Grapple.ResetGrappleLineBackToPlayerImmediately();

		SendEventPlayerResetComplete();

		m_ColliderMain.name = "Collision_MainDeactivated";
	}

	/// <summary>
	/// Static events reach every subscriber whatever the instance, and each sender checks for no
	/// subscribers before invoking.
	/// </summary>
	public static event PlayerKillAction OnPlayerKilled;
	public void SendEventPlayerKilled (CauseOfDeath causeOfDeath, float maxDistClimbedSoFar)
	{
		if (OnPlayerKilled != null)
		{
			OnPlayerKilled(causeOfDeath, maxDistClimbedSoFar);
		}
	}

	public static event PlayerAction OnPlayerResetComplete;
	public void SendEventPlayerResetComplete ()
	{
		if (OnPlayerResetComplete != null)
		{
			OnPlayerResetComplete();
		}
	}

	public static event PlayerCollisionAction OnPlayerInjuryCollision;
	public void SendEventPlayerInjuryCollision (float impactForceFactor)
	{
		if (OnPlayerInjuryCollision != null)
		{
			OnPlayerInjuryCollision(impactForceFactor);
		}
	}

	public delegate void PlayerAction();
	public delegate void PlayerCollisionAction(float impactForce);
	public delegate void PlayerKillAction (CauseOfDeath causeOfDeath, float maxDistClimbedSoFar);
}
