/*
 * Turns left-click taps that are not over UI into grapple shots each frame, gated by pause, the
 * player's behaviour state and the level's game state. A tap is projected onto the player's depth
 * plane and range-checked. It is then tested with a 2D raycast from the player and, if that finds
 * nothing grappleable, with a 3D raycast. A valid hit fires the grapple there, can bind it to a
 * DynamicObject or time a release from hard ice, and in ReadyToStart also starts the climb and
 * eases the player's z. A miss with no rope attached launches the grapple toward the tap.
 */
using UnityEngine;
using System.Collections;


[RequireComponent(typeof(GrappleScript))]
[RequireComponent(typeof (PlayerController))]
public class GrappleInputManager : MonoBehaviour {


	GrappleScript m_Grapple;
	PlayerController m_Player;
	Camera m_Camera;
	/// <summary>
	/// Recomputed on each tap and used as the ScreenToWorldPoint depth, so the tap maps onto the
	/// player's z plane.
	/// </summary>
	float m_CamDistanceFromPlayer;

	/// <summary>
	/// Length of the +z ray cast from the point where the 2D ray met an ungrappleable surface.
	/// </summary>
	[SerializeField] float z_MaxDistForZDepthRaycast = 100f;

	/// <summary>
	/// Only true is handled; false logs an error, finds no hit and falls through to the
	/// invalid-position launch.
	/// </summary>
	[SerializeField] bool m_GrappleConnectAnywhere = true;
	[SerializeField] bool m_GrappleConnectAnywhereHitsSolidObstacles = true;

	[SerializeField] bool m_AllowManualDisconnectFromRope = true;

	/// <summary>
	/// Sampled from 0 toward 1 over the transition, and its value multiplies the player's starting
	/// z; for example, a start z of 4 and a curve value of 0.5 give z 2.
	/// </summary>
	[SerializeField] AnimationCurve m_PlayerPosZTransitionOnStartingClimbing;
	[SerializeField] float m_TimeToStayOnHardSnowSurface = 0.9f;
	/// <summary>
	/// With 0 the coroutine's loop never runs, because Time.time &lt; Time.time is false.
	/// </summary>
	[SerializeField] float m_PlayerZTransitionTimeOnStartingClimbing = 1f;
	
	void Awake()
	{
		m_Grapple = GetComponent<GrappleScript> ();
		m_Player = GetComponent<PlayerController> ();
		// Cached once; ProcessGrappleInput uses its position for depth and ray origins.
		m_Camera = Camera.main;
	}

	void Update()
	{
		// Input is ignored while paused, while Dazed, or while CaughtByAnimal if
		// m_DebugPreventEscapeFromCats is set.
		if (!LevelManager.instance.IsGamePaused ()
		    && (m_Player.m_Behaviour != BehaviourState.Dazed) 
		    && (!LevelManager.instance.m_DebugPreventEscapeFromCats || (m_Player.m_Behaviour != BehaviourState.CaughtByAnimal))) {
						
			switch(LevelManager.instance.m_GameState)
			{
			case GameState.Normal:
			case GameState.ReadyToStart:
				ProcessGrappleInput ();
				break;

			case GameState.DeathSequence:
				//process no grapple input
				break;


			case GameState.LevelWaitBeforeStartSequence: 
				// A tap here only skips the wait; no grapple is fired.
				if (IsValidTap()) {
					LevelManager.instance.SkipWaitBeforeStartSequence ();
				}
				break;

			case GameState.LevelStartSequence: 
				//process no grapple input
				break;

			case GameState.SuckToEndMarkerSequence: 
				//process no grapple input
				break;

			case GameState.LevelEndSequence: 
				//process no grapple input
				break;
			
			}

		}
		
		// Runs outside the gating above, so Space can still unpause a paused game.
		if (!P_GameManager.instance.IsFullReleaseBuild()) {

			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.Space)) {
				LevelManager.instance.TogglePauseState ();
			}
			
			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.R)) {
				LevelManager.instance.ReStartLevel();
			}
			
			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.D)) {
				DebugHud.instance.ToggleActiveState ();
			}

			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.Q)) {
				m_Grapple.RetractGrappleLineBackToPlayer();
			}

			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.Alpha1)) {
				DebugHud.instance.ChangeDebugMode(DebugMode.Grapple);
			}
			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.Alpha2)) {
				DebugHud.instance.ChangeDebugMode(DebugMode.Player);
			}
			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.Alpha3)) {
				DebugHud.instance.ChangeDebugMode(DebugMode.Camera);
			}
			if (LevelManager.instance.m_DebugKeyCommandsAllowed && Input.GetKeyDown (KeyCode.Alpha4)) {
				DebugHud.instance.ChangeDebugMode(DebugMode.Animals);
			}


		}
	}
		

	bool IsValidTap()
	{
		// Only the frame the left button goes down counts, and presses over a UI element are left
		// to the UI.
		if (Input.GetMouseButtonDown (0) && !IsPointerOverUIObject()) {
			return true;
		}
		else
			return false;
	}

	bool IsPointerOverUIObject()
	{
		return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
	}

	void ProcessGrappleInput()
	{
		
		if (IsValidTap ()) {
			
			// Example: player z 0 and camera z -10 give a depth of 10, which places the world
			// point in the player's plane.
			m_CamDistanceFromPlayer = transform.position.z - m_Camera.transform.position.z;
			Vector3 pos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, m_CamDistanceFromPlayer) ;
			Vector3 worldPos = m_Camera.ScreenToWorldPoint (pos);

			Vector3 originalWorldPos = worldPos;

			bool HitUngrappleableObject = false;

			bool HitAValidObject = false;
			bool HitAnotherGrappler = false;
			bool HitGrapplerIceSurface = false;


			DynamicObject hitDynamicObject = null;
			Vector3 newGrappleHookPos = new Vector3(0,0,0);
			
			float maxGrappleHookRange = m_Grapple.GetGrapplingHookRange ();

			if (m_GrappleConnectAnywhere) {
				//there is no list of grapplable positions so just make sure its within range and there isn't something in the way
				float grappleHookDistance = Vector2.Distance (worldPos, transform.position);


				if (grappleHookDistance > maxGrappleHookRange) {
					Debug.Log ("Trying to connect the grapple to the touched position but the distance is greater than " + maxGrappleHookRange);
				} else {

					if (m_GrappleConnectAnywhereHitsSolidObstacles) {
						//see if we hit a solid surface first between the grapple and the touched position

						Vector2 grappleHookDir = (Vector2)worldPos - (Vector2)transform.position;

						// The inverted mask tests every layer except the ignored ones, and the ray
						// stops at the tapped point.
						RaycastHit2D hit2D = Physics2D.Raycast (transform.position, grappleHookDir, grappleHookDistance, ~LevelManager.instance.m_LayersToIgnoreFromGrappleRaycasts);

						if (hit2D.collider != null) {

							if (hit2D.collider.gameObject.layer != LevelManager.instance.m_LayerUngrappleableSurface) {
								HitAValidObject = true;
								newGrappleHookPos = hit2D.point;

								DynamicObject dynamicObj = hit2D.transform.GetComponent<DynamicObject>();
								if (dynamicObj != null) {
									HitAnotherGrappler = true;
									hitDynamicObject = dynamicObj;
								}
							}
							else
							{
								// Keeps the ungrappleable hit point so the 3D ray can probe
								// straight into depth from there, past that surface.
								originalWorldPos = hit2D.point;
								HitUngrappleableObject = true;
							}
						}
					}

					if (HitAValidObject == false) {

						//see if we are hitting a collider
						//it doesn't matter if we hit an ungrappleable collider or not, we are still going to hit anything if we raycast at it here anyway.

						Vector3 origin;
						Vector3 direction;
						float rayDist;

						// From an ungrappleable 2D hit, probe along +z; otherwise cast from the
						// camera through the tapped point, 60 units long.
						if(HitUngrappleableObject) {
							origin = originalWorldPos;
							direction = new Vector3(0,0,1f);
							rayDist = z_MaxDistForZDepthRaycast;
						} else {
							origin = m_Camera.transform.position;
							direction = worldPos-m_Camera.transform.position;
							rayDist = 60f;
						}

						RaycastHit hitTest;

						bool hitSomething = Physics.Raycast (origin, direction, out hitTest, rayDist, ~LevelManager.instance.m_LayersToIgnoreFromGrappleRaycasts);

						
						if (hitSomething && hitTest.collider.gameObject.layer != LevelManager.instance.m_LayerUngrappleableSurface) {
							//see if it is a dynamic object (e.g. a thin boss a grapple can connect to for swinging)
							DynamicObject dynamicObj = null;

							// The parent's DynamicObject wins over one on the hit object itself.
							if(hitTest.transform.parent != null) {
								dynamicObj = hitTest.transform.parent.GetComponent<DynamicObject>();
							}

							if(dynamicObj == null) {
								dynamicObj = hitTest.transform.GetComponent<DynamicObject>();
							}
						
							if (dynamicObj != null) {
								HitAnotherGrappler = true;
								hitDynamicObject = dynamicObj;
							}

							HitAValidObject = true;
							newGrappleHookPos = hitTest.point;

							// Keeps the hook from sitting further along +z than the hit object's
							// pivot.
							if(newGrappleHookPos.z > hitTest.transform.position.z) {
								newGrappleHookPos.z = hitTest.transform.position.z;
							}




							if(hitTest.collider.gameObject.layer == LevelManager.instance.m_LayerSurfaceHardIce) {
								HitGrapplerIceSurface = true;
							}

						}
					}
				}

			} else {
				Debug.LogError ("Unsupported code for grapple");
			}

			
			if (HitAValidObject) {
				

				// Only the first valid shot before climbing begins enables the player and starts
				// the level.
				if(LevelManager.instance.m_GameState == GameState.ReadyToStart) {
					m_Player.EnableForGameplay();

					// Stopping by name first keeps a single z transition running.
					StopCoroutine("CR_MovePlayerSmoothlyToCorrectZ");
					StartCoroutine("CR_MovePlayerSmoothlyToCorrectZ");

					LevelManager.instance.StartedClimbingMountain();
				}

				// The line is reset before firing so the new shot starts from the player.
				m_Grapple.ResetGrappleLineBackToPlayerImmediately();

				// Cancels any pending ice release from an earlier shot so its timer cannot retract
				// this new line; it is restarted only if this hit is hard ice.
				StopCoroutine("CR_DisconnectGrappleFromHardSurface");

				if(HitGrapplerIceSurface) {
					StartCoroutine("CR_DisconnectGrappleFromHardSurface");
					m_Grapple.AttachToHardIce();
				}


				m_Grapple.FireGrappleAtValidPosition(newGrappleHookPos);

				if(HitAnotherGrappler) {
					m_Grapple.AttachToDynamicObject(hitDynamicObject);
				}
			} else {
				//launch grapple at max dist
				if(!m_Grapple.m_GrappleAttached) {
					m_Grapple.TryingToLaunchGrappleAtInvalidPositionWhenNotSwinging(worldPos);
				}
			}



		} else if (m_AllowManualDisconnectFromRope && Input.GetMouseButtonUp(1)) {
			//right mouse button
			m_Grapple.RetractGrappleLineBackToPlayer();
		}
	}


	IEnumerator CR_MovePlayerSmoothlyToCorrectZ()
	{
		float initialZ = m_Player.transform.position.z;
		float newZ = initialZ;
		float fractionOfTime = 0;
		
		float timeStarted = Time.time;
		float desiredEndTime = Time.time + m_PlayerZTransitionTimeOnStartingClimbing;
		while (Time.time < desiredEndTime) {
			// Example: a 1 s duration, 0.25 s in, gives 0.25. The loop ends before reaching 1, so
			// the last z set is just short of the curve's end value.
			fractionOfTime = (Time.time - timeStarted) / m_PlayerZTransitionTimeOnStartingClimbing;
			
			
			newZ = m_PlayerPosZTransitionOnStartingClimbing.Evaluate(fractionOfTime) * initialZ;
			
			m_Player.transform.position = new Vector3(m_Player.transform.position.x,m_Player.transform.position.y,newZ);
			
			yield return new WaitForEndOfFrame ();
		}
	}
	
	IEnumerator CR_DisconnectGrappleFromHardSurface()
	{
		// After the wait the line is retracted, unless ProcessGrappleInput stopped this coroutine
		// by name first.
		yield return new WaitForSeconds (m_TimeToStayOnHardSnowSurface);

		m_Grapple.RetractGrappleLineBackToPlayer ();
	}
}
