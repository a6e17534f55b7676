/*
 * Runs the helicopter intro. It plays the fly-in clip while blending an intro camera toward the
 * main camera's pose, then raises OnFinishedIntroSequence. When a level starts, it resets the
 * helicopter and parents the player to it at the spawn point. When the climb starts, the player
 * goes back to its original parent and the helicopter flies away. On resurrection, the helicopter
 * keeps its original offset from the spawn point, now relative to the last safe grapple position.
 */
using UnityEngine;
using System.Collections;

public class IntroSequence : MonoBehaviour
{
	private const string m_HeliFlyToReadyPosAnimName = "Helicopter_FlyToReadyPosition";
	private const string m_HeliFlyAwayAfterIntroAnimName = "Helicopter_FlyAwayAfterIntro";
	private const string m_HeliFlyHoverAtPositionAnimName = "Helicopter_HoverAtReadyPosition";
	
	private float m_InitialFOV;
	
	private FMOD.Studio.EventInstance m_SoundEventHeliFly;

	[SerializeField]
	private Animator m_HeliFlyToReadPosAnim;

	[SerializeField]
	private Rigidbody m_HeliRigidBody;

	[SerializeField]
	private Camera m_IntroCamera;

	[SerializeField]
	private AnimationCurve m_CameraPosOverTime;
	
	private Vector3 m_BackupOfParentPosition;

	// Saving this so we can reset to the original spot
	// When they resurrect, we move the player to the last safe grapple position, but need to work out an offset from their old platform anchor
	// to maintain while they are moving during the intro
	private Vector3 m_OriginalOffsetFromHeliPlayerPosToBaseStartPos;

	private PlayerController m_Player;
	private Transform m_PlayerParentBackup;

	/// <summary>
	/// Length of the fly-to-ready-position clip, read once in Awake; the intro camera blend lasts
	/// exactly this long.
	/// </summary>
	private float m_AnimDuration;

	private Camera m_TargetCamera;
	/// <summary>
	/// Main camera z saved in Start and forced back on every blend step, so only its x and y can
	/// change during the intro.
	/// </summary>
	private float m_TargetCamPositionBackupZ;

	public delegate void IntroSequenceAction ();
	public static event IntroSequenceAction OnFinishedIntroSequence;

	public delegate void PlayerResurrectionAction (Vector2 position);
	public static event PlayerResurrectionAction OnPlayerResurrectionFinished;

	private void Awake()
	{
		Util.WarnIfObjectNull(() => m_IntroCamera);
		Util.WarnIfObjectNull(() => m_HeliFlyToReadPosAnim);
		m_AnimDuration = Util.GetAnimationClipLength(m_HeliFlyToReadPosAnim, m_HeliFlyToReadyPosAnimName);
		Util.WarnIfObjectNull(() => transform.parent);
		m_BackupOfParentPosition = transform.parent.position;
		m_Player = (PlayerController)FindObjectOfType(typeof(PlayerController));
		Util.WarnIfObjectNull(() => m_Player);
		Util.WarnIfObjectNull(() => m_Player.transform.parent);
		m_PlayerParentBackup = m_Player.transform.parent;
	}
		
	private void Start()
	{
		LevelManager.OnStartedClimbingMountain += HandleEventStartedClimbingMountain;
		LevelManager.OnPlayerStartingLevel += HandleEventStartingLevel;
		LevelManager.OnPlayerResurrecting += HandleEventPlayerResurrected;

		m_TargetCamera = Camera.main;
		Util.WarnIfObjectNull(() => m_TargetCamera);
		m_TargetCamPositionBackupZ = Camera.main.transform.position.z;

		m_InitialFOV = m_IntroCamera.fieldOfView;
		// Turns off rendering from the main camera, while its transform still serves as the blend
		// target for the intro camera.
		Camera.main.enabled = false;

		// Save
		m_OriginalOffsetFromHeliPlayerPosToBaseStartPos = transform.parent.position - LevelManager.instance.m_PlayerSpawnPosition.position;
	}

	private void OnDestroy()
	{
		LevelManager.OnStartedClimbingMountain -= HandleEventStartedClimbingMountain;
		LevelManager.OnPlayerStartingLevel -= HandleEventStartingLevel;
		LevelManager.OnPlayerResurrecting -= HandleEventPlayerResurrected;
	}

	public void StartSequence()
	{
		StartCoroutine ("CR_RunIntroSequence");
	}

	private IEnumerator CR_RunIntroSequence()
	{
		m_SoundEventHeliFly = SoundManager.Instance.PlayEvent("event:/FX/Level/HeliFlying", m_HeliRigidBody.transform);

		m_HeliFlyToReadPosAnim.Play(m_HeliFlyToReadyPosAnimName);

		float timeStartedIntroSequence = Time.time;

		// Target field of view is sampled once at the start, whereas the target position and
		// rotation are re-read on each step.
		float targetFOV = m_TargetCamera.fieldOfView;

		m_TargetCamera.transform.position = new Vector3( m_TargetCamera.transform.position.x,
														 m_TargetCamera.transform.position.y,
														 m_TargetCamPositionBackupZ );
		
		// For the rotation interpolation
		Vector3 initialCamPos = m_IntroCamera.transform.position;
		Quaternion initialCamRot = m_IntroCamera.transform.rotation;

		// Progress is elapsed time divided by the clip length. With a 4 s clip, 1 s in gives 0.25,
		// which the curve then maps to the blend fraction.
		while( Time.time < timeStartedIntroSequence + m_AnimDuration )
		{
			// Does nothing but reset it in case someone moves it
			m_TargetCamera.transform.position = new Vector3( m_TargetCamera.transform.position.x,
															 m_TargetCamera.transform.position.y,
															 m_TargetCamPositionBackupZ );
			
			// We do the following cause camera target could move, so we can't just use the target position of the camera for the camera pos interpolation
			float interpolationFraction = m_CameraPosOverTime.Evaluate(((Time.time - timeStartedIntroSequence) / m_AnimDuration));
			// Vector3.Slerp interpolates the positions as directions from the world origin along
			// with their lengths, so the camera moves on an arc rather than a straight line.
			m_IntroCamera.transform.position = Vector3.Slerp(initialCamPos, m_TargetCamera.transform.position, interpolationFraction);
			m_IntroCamera.transform.rotation = Quaternion.Slerp(initialCamRot, m_TargetCamera.transform.rotation, interpolationFraction);

			m_IntroCamera.fieldOfView = Mathf.Lerp(m_InitialFOV, targetFOV, interpolationFraction);
			
			yield return new WaitForFixedUpdate();
		}

		m_IntroCamera.enabled = false;

		SendEventFinishedIntroSequence();
	}

	private void HandleEventStartedClimbingMountain()
	{
		// Undoes the helicopter parenting done in HandleEventStartingLevel before the helicopter
		// leaves.
		m_Player.gameObject.transform.SetParent(m_PlayerParentBackup);
		StartCoroutine("CR_FlyHeliAway");
	}

	/// <summary>
	/// Waits 1 s, sets the sound's stop parameter and plays the fly-away clip. After 3 s more, it
	/// stops the sound and hides the helicopter.
	/// </summary>
	private IEnumerator CR_FlyHeliAway()
	{
		yield return new WaitForSeconds(1f);

		SoundManagerParameter paramStop = new SoundManagerParameter("stop", 1f);
		SoundManager.Instance.UpdateEventParameter(m_SoundEventHeliFly, paramStop);

		m_HeliFlyToReadPosAnim.Play(m_HeliFlyAwayAfterIntroAnimName);
		yield return new WaitForSeconds(3f);

		SoundManager.Instance.StopEvent(m_SoundEventHeliFly, true);

		Util.SetVisible(m_HeliRigidBody.gameObject, false);
	}

	private void HandleEventPlayerResurrected()
	{
		// Example: a safe grapple point of (10, 50) with a stored offset of (2, 5) puts the
		// helicopter's parent at (12, 55), keeping its z.
		Vector2 newStartPosition = m_Player.m_Grapple.m_LastSafeGrapplePosition;
		Debug.Log ("HandleEventPlayerResurrected setting pos to: " + newStartPosition);

		Vector2 newParentPos = newStartPosition + (Vector2)m_OriginalOffsetFromHeliPlayerPosToBaseStartPos;
		transform.parent.position = new Vector3( newParentPos.x, newParentPos.y, transform.parent.position.z );

		SendEventPlayerResurrectionFinished(newStartPosition);
	}

	private void HandleEventStartingLevel()
	{
		// Stops a pending fly-away so it cannot hide the helicopter or stop its sound after the
		// restart.
		StopCoroutine("CR_FlyHeliAway");

		transform.parent.position = m_BackupOfParentPosition;

		m_HeliFlyToReadPosAnim.Play(m_HeliFlyHoverAtPositionAnimName);

		FMOD.Studio.PLAYBACK_STATE playbackState = new FMOD.Studio.PLAYBACK_STATE();
		// The sound is replayed only when an instance exists but is no longer playing, so a
		// restart mid-flight does not add a second helicopter loop.
		if(m_SoundEventHeliFly != null)
		{
			m_SoundEventHeliFly.getPlaybackState(out playbackState);
			if( playbackState != FMOD.Studio.PLAYBACK_STATE.PLAYING)
			{
				m_SoundEventHeliFly = SoundManager.Instance.PlayEvent("event:/FX/Level/HeliFlying", m_HeliRigidBody.transform);
			}
		}

		Util.SetVisible(m_HeliRigidBody.gameObject, true);

		m_Player.transform.position = LevelManager.instance.m_PlayerSpawnPosition.position;
		m_Player.transform.rotation = LevelManager.instance.m_PlayerSpawnPosition.rotation;

		// The player now rides along with the helicopter's animations until the climb starts.
		m_Player.gameObject.transform.SetParent(m_HeliRigidBody.gameObject.transform);
	}

	#region Actions
	public void SendEventFinishedIntroSequence()
	{
		if(OnFinishedIntroSequence != null)
			OnFinishedIntroSequence();
	}
	
	public void SendEventPlayerResurrectionFinished(Vector2 position)
	{
		if(OnPlayerResurrectionFinished != null)
		{
			OnPlayerResurrectionFinished(position);
		}
	}
	#endregion
}
