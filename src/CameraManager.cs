/*
 * Drives the main camera as a lagging follower of a tracked point that depends on the level's game
 * state: the player plus a velocity look-ahead during play, the level end during the end sequence,
 * and the last tracked point while dying. FixedUpdate picks that point and the field of view,
 * moves a lagging position toward it at a distance-based speed, adds an orientation or
 * aspect-ratio offset, then applies shakes queued through ApplyAdditionalTranslation and
 * ApplyAdditionalRotation since the previous step. Static game events, subscribed in Start and
 * removed in OnDestroy, snap the camera after resets and resurrections and switch a desaturation
 * effect on at death and off afterwards.
 */
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityStandardAssets.ImageEffects;

public class CameraManager : MonoBehaviour
{
	/// <summary>
	/// Per-camera clone of the scene's post-processing profile, so the death desaturation edits
	/// this clone rather than the shared profile asset.
	/// </summary>
	private PostProcessingProfile m_PostProcessProfileLocalInstance;

	private PlayerController m_Player;
	public Camera m_MainCamera { get; private set; }

	[SerializeField] private Camera m_CameraUI;
	private Grayscale m_GrayScaleEffect;
	/// <summary>
	/// Sum of all positional shakes queued since the last FixedUpdate; cleared to zero once
	/// applied.
	/// </summary>
	private Vector3 m_ShakeAdjustmentPosition = new Vector3(0, 0, 0);
	/// <summary>
	/// Product of queued rotation shakes, relative to m_OriginalCameraRotation; starts as and
	/// resets to the identity quaternion.
	/// </summary>
	private Quaternion m_ShakeAdjustmentRotation = new Quaternion(0, 0, 0, 1);
	[SerializeField] private Vector3 m_OriginalCameraRotation;
	private Vector3 m_LastUsedOrientationOffset;
	/// <summary>
	/// Death-sequence look rotation without shakes, used as the slerp start each step; reset to the
	/// original rotation when the player is killed.
	/// </summary>
	private Quaternion m_BaseCameraRotationLastFrame;
	/// <summary>
	/// Smoothed point the camera follows; it chases the tracked point at a limited speed instead of
	/// jumping to it.
	/// </summary>
	private Vector3 m_LaggingBehindCamPos;
	/// <summary>
	/// Tracked point of the previous step; the death sequence keeps chasing this point instead of
	/// the moving player.
	/// </summary>
	private Vector3 m_PositionTrackedLastFrame;
	private Vector3 m_EndSequencePosition;

	[SerializeField] private bool m_LockToLandscapeForEditorTesting;
	[SerializeField] private bool m_AllowOrientationSwitching;

	/// <summary>
	/// Aspect ratios here are width over height, as computed in Awake; narrower screens get a
	/// camera further back in GetOrientationOffset.
	/// </summary>
	private float m_StandardAspectRatio = 0.5625f;
	private float m_AspectRatioIphoneX = 0.46182266f;
	public float m_DeviceAspectRatio { get; private set; }
	[SerializeField] private float m_CamZOffsetIphoneX = -46f;

	[SerializeField] private Vector3 m_OffsetFromPlayerPortrait = new Vector3(0f, 7f, -39f);
	[SerializeField] private Vector3 m_OffsetFromPlayerLandscape = new Vector3(0f, 4.6f, -24f);

	[SerializeField] private float m_MaxPlayerMovementTrackingSpeed = 60f;
	//distance at which the camera is traveling at max tracking speed if player is at max speed
	[SerializeField] private float m_DistWhereTrackingSpeedIsMax = 10f;
	/// <summary>
	/// Maps the distance to the target divided by m_DistWhereTrackingSpeedIsMax onto a factor of
	/// m_MaxPlayerMovementTrackingSpeed.
	/// </summary>
	[SerializeField] private AnimationCurve m_CamTrackSpeedToDist;
	[SerializeField] private float m_CamInterpolateTimeOnFirstGrappleMountain = 2f;
	/// <summary>
	/// Multiplies tracking speed during the window after the first grapple onto the mountain,
	/// evaluated at elapsed time over m_CamInterpolateTimeOnFirstGrappleMountain, from 0 to 1.
	/// </summary>
	[SerializeField] private AnimationCurve m_CamTrackSpeedToTimeOnStartingToClimb;

	[SerializeField] private float m_CamLookAheadFactor = 1f;

	[SerializeField] private float m_FOVNormal = 80;
	[SerializeField] private float m_FOVStartSequence = 80;
	[SerializeField] private float m_FOVDeathSequence = 50;
	[SerializeField] private float m_FOVEndSequence = 55;
	[SerializeField] private float m_FOVInterpolationRate = 2f;

	[SerializeField] private float m_DeathSequencePlayerRotationTrackingRate = 1.5f;
	[SerializeField] private float m_EndSequenceTrackingSpeedModifier = 0.5f;

	[SerializeField] private float m_SaturationValueOnFail = 0.45f;

	private bool m_CameraHasGrayscaleEffect;
	private bool m_CameraHasPostProcessBehaviour;

	[SerializeField] private Vector3 m_OffsetFromLevelEndPosToFocusOn = new Vector3(0f, -5f, 0f);
	[SerializeField] private Vector3 m_AudioListenerOffsetFromPlayer = new Vector3(0f, 0f, 30f);

	private int m_DebugNumPositionShakesExecuting = 0;
	private int m_DebugNumRotationShakesExecuting = 0;

	/// <summary>
	/// Set by the Apply methods and consumed by the next FixedUpdate; the previous-frame flag lets
	/// one later step restore the unshaken rotation.
	/// </summary>
	private bool m_AdjustForAdditionalTranslationThisFrame;
	private bool m_AdjustForRotationThisFrame;
	private bool m_AdjustedForRotationPreviousFrame;

	private float m_FOVCurrent;

	private float m_DefaultPostProcessSaturation;
	private bool m_DefaultPostProcessColorGradingActiveState;

	private void Awake()
	{
		Util.WarnIfObjectNull (() => m_CameraUI);

		m_DeviceAspectRatio = (float)Screen.width / (float)Screen.height;
		Debug.Log("Screen width: " + Screen.width + ", Screen height: " + Screen.height + ", screen aspect ratio is: " + m_DeviceAspectRatio);

		m_MainCamera = Camera.main;

		// The camera starts at the bare offset from the origin; the reset and resurrection
		// handlers later place it relative to a focus point.
		m_LastUsedOrientationOffset = GetOrientationOffset();
		m_MainCamera.transform.position = m_LastUsedOrientationOffset;
		m_MainCamera.transform.rotation = Quaternion.Euler(m_OriginalCameraRotation);

		m_GrayScaleEffect = GetComponent<Grayscale>();
		if (m_GrayScaleEffect != null)
		{
			m_CameraHasGrayscaleEffect = true;
		}

		m_MainCamera.fieldOfView = m_FOVNormal;

		RenderSettings renderSettings = FindObjectOfType<RenderSettings>();
		if (renderSettings != null)
		{
			// The profile goes onto the UI camera's post-processing behaviour, not the main
			// camera's.
			PostProcessingBehaviour behaviour = m_CameraUI.GetComponent<PostProcessingBehaviour>();
			if (behaviour != null)
			{
				behaviour.profile = renderSettings.m_PostProcessingProfileRef;
				// Instantiate clones the profile asset so saturation edits at death stay on this
				// instance; the default saturation and enabled state are stored for
				// TurnOffDesaturationDeathEffect to restore.
				m_PostProcessProfileLocalInstance = Instantiate(behaviour.profile);
				behaviour.profile = m_PostProcessProfileLocalInstance;

				m_CameraHasPostProcessBehaviour = true;

				ColorGradingModel.Settings settings = m_PostProcessProfileLocalInstance.colorGrading.settings;
				m_DefaultPostProcessSaturation = settings.basic.saturation;
				m_DefaultPostProcessColorGradingActiveState = m_PostProcessProfileLocalInstance.colorGrading.enabled;
			}
			else
			{
				Debug.LogWarning("UI camera has no post proces behaviour component");
			}
		}
		else
		{
			Debug.LogWarning("No rendersettings found, cannot get post processing profile to put onto ui camera");
		}

		FMODUnity.StudioListener studioListener = m_MainCamera.GetComponentInChildren<FMODUnity.StudioListener>();
		Util.WarnIfObjectNull(() => studioListener);
		studioListener.transform.position = m_AudioListenerOffsetFromPlayer;
	}

	private void Start()
	{
		m_Player = FindObjectOfType<PlayerController> ();
		if (m_Player == null)
		{
			Debug.LogError ("No object of type PlayerController has been found, camera cannot follow anything");
		}

		LevelEnd levelEnd = FindObjectOfType<LevelEnd> ();
		if (levelEnd != null)
		{
			// Focus point for the end sequence, offset from the level end's auto-suck location;
			// without a LevelEnd it stays at zero.
			m_EndSequencePosition = levelEnd.m_AutoSuckLocationPos + m_OffsetFromLevelEndPosToFocusOn;
		}

		// These events are static, so they are removed again in OnDestroy to keep them from
		// calling into a destroyed camera manager.
		LevelManager.OnPlayerKilled += HandleEventPlayerKilled;
		LevelManager.OnStartSequenceFinished += HandleEventStartSequenceFinished;
		PlayerController.OnPlayerResetComplete += HandleEventPlayerResetComplete;
		IntroSequence.OnPlayerResurrectionFinished += HandleEventPlayerResurrectionFinished;
		FailMenu.OnContinueToEndOfLevelScreen += HandleEventContinueToEndOfLevelScreen;
		P_GameManager.OnAboutToReturnToMenu += HandleEventAboutToReturnToMainMenu;

		m_FOVCurrent = m_FOVStartSequence;
	}

	private void OnDestroy()
	{
		LevelManager.OnPlayerKilled -= HandleEventPlayerKilled;
		LevelManager.OnStartSequenceFinished -= HandleEventStartSequenceFinished;
		PlayerController.OnPlayerResetComplete -= HandleEventPlayerResetComplete;
		IntroSequence.OnPlayerResurrectionFinished -= HandleEventPlayerResurrectionFinished;
		FailMenu.OnContinueToEndOfLevelScreen -= HandleEventContinueToEndOfLevelScreen;
		P_GameManager.OnAboutToReturnToMenu -= HandleEventAboutToReturnToMainMenu;
	}

	private void FixedUpdate()
	{
		// No tracking happens while the main camera is disabled; HandleEventStartSequenceFinished
		// enables it.
		if (!m_MainCamera.enabled)
			return;

		Vector3 newOrientationOffset = GetOrientationOffset();

		Vector3 newPosition;
		Vector3 playerPositionRelativeToCam = new Vector3 (0f, 0f, 0f);
		float currentTrackingSpeed = 0f;

		if (DebugHud.instance.m_DebugMode == DebugMode.Camera)
		{
			DebugHud.instance.AddDebugTextLineUpdate("Positional shakes this frame: " + m_DebugNumPositionShakesExecuting);
			DebugHud.instance.AddDebugTextLineUpdate("Rotational shakes: " + m_DebugNumRotationShakesExecuting);
		}

		// First pass chooses the tracked point and the field of view for the current state.
		switch (LevelManager.instance.m_GameState)
		{
			case GameState.DeathSequence:

				Vector3 newDirection = m_Player.m_RigidBody.transform.position - m_MainCamera.transform.position;
				Quaternion targetDirectionRotation = Quaternion.LookRotation(newDirection);

				// The slerp starts from the stored base rotation, because the transform's rotation
				// also includes the shakes and is rebuilt every frame.
				Quaternion newRotation = Quaternion.Slerp(m_BaseCameraRotationLastFrame, targetDirectionRotation, Time.deltaTime * m_DeathSequencePlayerRotationTrackingRate);

				// The death look rotation goes through the shake accumulator, and ProcessCameraRotation
				// applies it on top of the original rotation, so it is passed relative to that rotation.
				ApplyAdditionalRotation(Quaternion.Inverse(Quaternion.Euler(m_OriginalCameraRotation)) * newRotation);

				m_BaseCameraRotationLastFrame = newRotation;
				newPosition = m_PositionTrackedLastFrame;

				// Inside FixedUpdate Time.deltaTime returns the fixed step, so the FOV closes a
				// fixed fraction of the remaining gap each step; with rate 2 and a 0.02 s step, 4
				// percent.
				m_FOVCurrent = Mathf.Lerp(m_FOVCurrent, m_FOVDeathSequence, Time.deltaTime * m_FOVInterpolationRate);
			break;

			case GameState.LevelEndSequence:
				m_FOVCurrent = Mathf.Lerp(m_FOVCurrent, m_FOVEndSequence, Time.deltaTime * m_FOVInterpolationRate);
				newPosition = m_EndSequencePosition;
			break;

			default:
				// Other states snap straight to the normal FOV and track ahead of the player by
				// its velocity times m_CamLookAheadFactor; at factor 1 and velocity (10, 0) the
				// target is 10 units ahead in x.
				m_FOVCurrent = m_FOVNormal;
				newPosition = (Vector3)(m_Player.m_RigidBody.velocity * m_CamLookAheadFactor) + m_Player.m_RigidBody.transform.position;
			break;
		}

		m_MainCamera.fieldOfView = m_FOVCurrent;
		m_PositionTrackedLastFrame = newPosition;

		// Second pass moves m_LaggingBehindCamPos; states not listed leave it where it is.
		switch (LevelManager.instance.m_GameState)
		{
			case GameState.ReadyToStart:
				// Before the start, the lagging point is pinned each step to the level's initial
				// focus point with z dropped.
				m_LaggingBehindCamPos = new Vector3 (LevelManager.instance.m_CameraInitialPlayerFocusPos.position.x, LevelManager.instance.m_CameraInitialPlayerFocusPos.position.y, 0f);
			break;
			case GameState.Normal:
			case GameState.DeathSequence:
			case GameState.SuckToEndMarkerSequence:
			case GameState.LevelEndSequence:
				// Distance is measured in the x-y plane only.
				Vector3 newDistFromTrackedObj = new Vector3 (newPosition.x - m_LaggingBehindCamPos.x, newPosition.y - m_LaggingBehindCamPos.y, 0f);
				// Example: 5 units away with m_DistWhereTrackingSpeedIsMax 10 evaluates the curve
				// at 0.5; if it returns 0.5, speed is 0.5 * 60 = 30 units per second.
				currentTrackingSpeed = m_CamTrackSpeedToDist.Evaluate (newDistFromTrackedObj.magnitude / m_DistWhereTrackingSpeedIsMax) * m_MaxPlayerMovementTrackingSpeed;
				if (Time.time < LevelManager.instance.m_TimeFirstFiredGrappleOntoMountain + m_CamInterpolateTimeOnFirstGrappleMountain)
				{
					// Runs from 0 at the first grapple to 1 when the window ends; with the 2 s
					// default, 1 s after the grapple evaluates the curve at 0.5.
					float interpolateProportion = (Time.time - LevelManager.instance.m_TimeFirstFiredGrappleOntoMountain) / m_CamInterpolateTimeOnFirstGrappleMountain;
					currentTrackingSpeed *= m_CamTrackSpeedToTimeOnStartingToClimb.Evaluate(interpolateProportion);
				}
				if (LevelManager.instance.m_GameState == GameState.LevelEndSequence)
				{
					currentTrackingSpeed *= m_EndSequenceTrackingSpeedModifier;
				}

				// The lagging point moves along the direction to the target by speed times step;
				// at 30 units per second and a 0.02 s step that is 0.6 units.
				Vector3 directionFromCamToLagCamPos = newDistFromTrackedObj.normalized * Time.deltaTime * currentTrackingSpeed;
				m_LaggingBehindCamPos += directionFromCamToLagCamPos;
			break;
		}

		// Debug option that skips the lag and puts the camera at the player's current position
		// plus the offset.
		if (DebugHud.instance.m_ForceCameraToFollowExactly)
		{
			playerPositionRelativeToCam = m_Player.m_RigidBody.transform.position + newOrientationOffset;
		}
		else
		{
			playerPositionRelativeToCam = m_LaggingBehindCamPos + newOrientationOffset;
		}

		if (DebugHud.instance.m_DebugMode == DebugMode.Camera)
		{
			DebugHud.instance.AddDebugTextLineUpdate(m_Player.m_RigidBody.transform.position + " : Player pos");
			DebugHud.instance.AddDebugTextLineUpdate(playerPositionRelativeToCam + " : Cam pos new"); 
			DebugHud.instance.AddDebugTextLineUpdate(m_LaggingBehindCamPos + " : Lagging behind cam pos");
			DebugHud.instance.AddDebugTextLineUpdate("CurrentTrackingSpeed: " + currentTrackingSpeed);
		}
			
		// Shakes are applied after tracking so this step's queued offsets land on the new base
		// position.
		ProcessCameraTranslation (playerPositionRelativeToCam);
		ProcessCameraRotation ();

		// Stored so the reset and resurrection handlers place the camera with the offset last in
		// use.
		m_LastUsedOrientationOffset = newOrientationOffset;
	}

	private Vector3 GetOrientationOffset()
	{
		// With switching on, the offset follows device orientation; face-up, face-down or unknown
		// orientations keep the last used offset.
		if (m_AllowOrientationSwitching)
		{
			Vector3 newOrientationOffset = m_LastUsedOrientationOffset;

			if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight || m_LockToLandscapeForEditorTesting)
			{
				newOrientationOffset = m_OffsetFromPlayerLandscape;

				if (DebugHud.instance.m_DebugMode == DebugMode.Camera)
				{
					DebugHud.instance.AddDebugTextLineUpdate("Device in landscape mode, offset " + m_OffsetFromPlayerLandscape);
				}
			}

			// Portrait overrides landscape unless the editor landscape lock is on.
			if (Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
			{
				if (!m_LockToLandscapeForEditorTesting)
				{
					newOrientationOffset = m_OffsetFromPlayerPortrait;

					if (DebugHud.instance.m_DebugMode == DebugMode.Camera)
					{
						DebugHud.instance.AddDebugTextLineUpdate("Device in portrait mode, offset " + m_OffsetFromPlayerPortrait);
					}
				}
			}

			return newOrientationOffset;
		}
		else
		{
			// Without switching, only the portrait offset is used, moved along z on screens
			// narrower than m_StandardAspectRatio.
			Vector3 outputOffset = m_OffsetFromPlayerPortrait;
			float outputZ = outputOffset.z;
			if (m_DeviceAspectRatio < m_StandardAspectRatio)
			{
				// Screens narrower than m_AspectRatioIphoneX use m_CamZOffsetIphoneX unchanged.
				if (m_DeviceAspectRatio < m_AspectRatioIphoneX)
				{
					outputZ = m_CamZOffsetIphoneX;
				}
				else
				{
					// Linear blend between the two z offsets: with the default values, an aspect
					// ratio halfway between the two limits gives ratio 0.5, adjustment 0.5 * (-46
					// minus -39) = -3.5, and z = -42.5.
					float aspectRatioTotalDist = m_StandardAspectRatio - m_AspectRatioIphoneX;
					float offsetTotalDist = m_CamZOffsetIphoneX - outputOffset.z;

					float distAbovelimit = m_DeviceAspectRatio - m_AspectRatioIphoneX;
					float ratio = distAbovelimit / aspectRatioTotalDist;

					float invertedRatio = 1 - ratio;
					float offsetAdjustment = invertedRatio * offsetTotalDist;

					outputZ = outputOffset.z + offsetAdjustment;
				}
				outputOffset = new Vector3 (outputOffset.x, outputOffset.y, outputZ);
			}
			return outputOffset;
		}
	}

	/// <summary>
	/// Shakes add to the computed position for one step only; the sum and count are cleared so the
	/// next step uses the plain tracked position unless new shakes arrive.
	/// </summary>
	private void ProcessCameraTranslation(Vector3 newPosition)
	{
		if (m_AdjustForAdditionalTranslationThisFrame)
		{
			m_MainCamera.transform.position = new Vector3(newPosition.x + m_ShakeAdjustmentPosition.x, newPosition.y + m_ShakeAdjustmentPosition.y, newPosition.z + m_ShakeAdjustmentPosition.z);

			m_AdjustForAdditionalTranslationThisFrame = false;
			m_DebugNumPositionShakesExecuting = 0;

			m_ShakeAdjustmentPosition.x = 0;
			m_ShakeAdjustmentPosition.y = 0;
			m_ShakeAdjustmentPosition.z = 0;
		}
		else
		{
			m_MainCamera.transform.position = newPosition;
		}
	}

	/// <summary>
	/// Rotation is rebuilt from m_OriginalCameraRotation each time, so shakes do not build up
	/// across steps; with none queued, the transform is left alone except for one step that
	/// restores the original rotation.
	/// </summary>
	private void ProcessCameraRotation()
	{
		if (m_AdjustForRotationThisFrame)
		{
			m_MainCamera.transform.rotation = Quaternion.Euler (m_OriginalCameraRotation) * m_ShakeAdjustmentRotation;

			m_AdjustForRotationThisFrame = false;
			m_AdjustedForRotationPreviousFrame = true;
			m_DebugNumRotationShakesExecuting = 0;

			m_ShakeAdjustmentRotation.x = 0;
			m_ShakeAdjustmentRotation.y = 0;
			m_ShakeAdjustmentRotation.z = 0;
			m_ShakeAdjustmentRotation.w = 1;
		}
		else if (m_AdjustedForRotationPreviousFrame)
		{
			m_MainCamera.transform.rotation = Quaternion.Euler(m_OriginalCameraRotation);
			m_AdjustedForRotationPreviousFrame = false;
		}
	}

	/// <summary>
	/// Can be called any number of times per step; offsets add up until the next FixedUpdate
	/// applies them.
	/// </summary>
	public void ApplyAdditionalTranslation(Vector3 shakePos)
	{
		m_AdjustForAdditionalTranslationThisFrame = true;
		m_ShakeAdjustmentPosition.x += shakePos.x;
		m_ShakeAdjustmentPosition.y += shakePos.y;
		m_ShakeAdjustmentPosition.z += shakePos.z;
		m_DebugNumPositionShakesExecuting++;
	}

	/// <summary>
	/// Rotations compose by quaternion multiplication in call order, and the product is applied
	/// relative to m_OriginalCameraRotation.
	/// </summary>
	public void ApplyAdditionalRotation(Quaternion shakeRot)
	{
		m_AdjustForRotationThisFrame = true;
		m_ShakeAdjustmentRotation = m_ShakeAdjustmentRotation * shakeRot;
		m_DebugNumRotationShakesExecuting++;
	}

	/// <summary>
	/// Resets rotation first so the death slerp in FixedUpdate starts from the original rotation;
	/// desaturation prefers the post-processing profile and falls back to the Grayscale component
	/// only when there is none.
	/// </summary>
	private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath)
	{
		m_MainCamera.transform.rotation = Quaternion.Euler(m_OriginalCameraRotation);
		m_BaseCameraRotationLastFrame = Quaternion.Euler(m_OriginalCameraRotation);

		if (m_CameraHasPostProcessBehaviour)
		{
			ColorGradingModel.Settings settings = m_PostProcessProfileLocalInstance.colorGrading.settings;
			// Settings are read, changed and assigned back as a whole so the profile picks up the
			// new saturation.
			settings.basic.saturation = m_SaturationValueOnFail;
			m_PostProcessProfileLocalInstance.colorGrading.settings = settings;

			if (!m_PostProcessProfileLocalInstance.colorGrading.enabled)
			{
				// Colour grading is forced on so the lowered saturation is visible; its former
				// state was saved in Awake.
				m_PostProcessProfileLocalInstance.colorGrading.enabled = true;
			}
		}
		else if (m_CameraHasGrayscaleEffect)
		{
			m_GrayScaleEffect.enabled = true;
		}
	}

	/// <summary>
	/// Snaps camera and lagging point to the level's initial focus point, so no tracking motion
	/// plays after a reset.
	/// </summary>
	private void HandleEventPlayerResetComplete()
	{
		m_MainCamera.transform.position = LevelManager.instance.m_CameraInitialPlayerFocusPos.position + m_LastUsedOrientationOffset;
		m_LaggingBehindCamPos = LevelManager.instance.m_CameraInitialPlayerFocusPos.position;

		TurnOffDesaturationDeathEffect ();
	}

	/// <summary>
	/// Restores the saturation and colour-grading state saved in Awake, or switches the grayscale
	/// fallback off.
	/// </summary>
	private void TurnOffDesaturationDeathEffect()
	{
		if (m_CameraHasPostProcessBehaviour)
		{
			ColorGradingModel.Settings settings = m_PostProcessProfileLocalInstance.colorGrading.settings;
			settings.basic.saturation = m_DefaultPostProcessSaturation;
			m_PostProcessProfileLocalInstance.colorGrading.enabled = m_DefaultPostProcessColorGradingActiveState;
			m_PostProcessProfileLocalInstance.colorGrading.settings = settings;
		}
		else if (m_CameraHasGrayscaleEffect)
		{
			m_GrayScaleEffect.enabled = false;
		}
	}

	private void HandleEventContinueToEndOfLevelScreen()
	{
		TurnOffDesaturationDeathEffect();
	}

	private void HandleEventAboutToReturnToMainMenu()
	{
		TurnOffDesaturationDeathEffect();
	}

	/// <summary>
	/// Snaps both camera and lagging point to the resurrection spot; the Vector2 converts with z
	/// set to 0.
	/// </summary>
	private void HandleEventPlayerResurrectionFinished(Vector2 position)
	{
		m_MainCamera.transform.position = (Vector3)position + m_LastUsedOrientationOffset;
		m_LaggingBehindCamPos = position;
	}

	private void HandleEventStartSequenceFinished()
	{
		m_MainCamera.enabled = true;
	}
}
