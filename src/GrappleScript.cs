/*
 * Controls the player's grappling rope: launching the hook, attaching when it lands, wrapping the
 * rope around obstacles, and pulling the player's Rigidbody2D toward the nearest pivot on each
 * physics step. FireGrappleAtValidPosition sets the firing-out state. The GrappleHook connection
 * event then reaches AttachRopeOnHookReachingTarget, which switches to attached, and the next
 * FixedUpdate seeds m_PivotList with the anchor. FixedUpdate adds and removes rope bends by
 * raycasting, derives a desired reel-in speed from curves, boosts and ramps, and applies it as a
 * force. Update draws the LineRenderer, keeps the anchor on a moving object and drives the swing
 * sound. Static level events subscribed in Start trigger resets and end-marker pulls.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[RequireComponent(typeof(Rigidbody2D))]
public class GrappleScript : MonoBehaviour {
   /// <summary>
   /// Forces along the rope are applied only when the desired reel-in speed is above this value.
   /// </summary>
   [SerializeField]
   private float m_MinimumSpeedToApplyForcesAt;
   /// <summary>
   /// Seconds, counted in fixed steps, for which the connect boost is added after the anchor is
   /// seeded.
   /// </summary>
   [SerializeField]
   private float m_TimeToBoostFor;

   /// <summary>
   /// Cap on m_PivotList entries, anchor included; the check uses &gt;=, so a cap of 20 allows the
   /// anchor plus 19 bends.
   /// </summary>
   [SerializeField]
   private int m_MaxNumRopeBends = 20;

   [SerializeField]
   private float grapplingHookRange = 50f;
   [SerializeField]
   private bool allowRotation = true;
   [SerializeField]
   private bool ropeCollisions = true;
   [SerializeField]
   private AnimationCurve m_ReelInSpeedOverTimeForFirstConnectingToDynamic;

   [SerializeField]
   private PhysicsMode m_PhysicsMode = PhysicsMode.DeltaAddForce;
   /// <summary>
   /// A wall hit this close to the last pivot, or closer, is not turned into a new bend.
   /// </summary>
   [SerializeField]
   private float ropeBendTolerance = 0.01f; //leave at 0.01 to avoid rope trying to go through obstacles and getting confused
   [SerializeField]
   private float m_ReelInSpeedMax = 60f;
   [SerializeField]
   private float m_DesiredRopeLength = 6f;
   /// <summary>
   /// Normalises rope length for m_SpeedToRopeLength; with a desired length of 6 and this at 16, a
   /// rope of 11 evaluates the curve at 0.5.
   /// </summary>
   [SerializeField]
   private float m_RopeLengthWhereSpeedIsMax = 16f;
   /// <summary>
   /// FixedUpdate retracts the rope once the total length measured on an earlier step exceeds this.
   /// </summary>
   [SerializeField]
   private float m_RopeLengthWhereItWillBreak = 50f;
   /// <summary>
   /// Used only by DeltaAddForce: scales how much of the current speed toward the pivot is
   /// subtracted from the desired speed.
   /// </summary>
   [SerializeField]
   private float m_FractionOfPreviousSpeedToUseForDelta = 1f;
   /// <summary>
   /// Used only by DeltaAddForceWithMomentum: this fraction of the current velocity is added on top
   /// of the rope correction.
   /// </summary>
   [SerializeField]
   private float m_FractionOfCurrentVelocityToPreserve = 0.2f;
   /// <summary>
   /// Divides the velocity change into a force in both delta modes; multiplies the force in
   /// SimpleAddForce.
   /// </summary>
   [SerializeField]
   private float m_TimeToAccelerate = 1f;
   [SerializeField]
   private float m_SpeedBoostOnInitialGrappleConnect = 20f;
   [SerializeField]
   private float m_TimeToFullSpeedOnConnectingToLightObj = .7f;
   [SerializeField]
   private AnimationCurve m_SpeedToRopeLength;
   [SerializeField]
   private AnimationCurve m_SpeedToRopeLengthPullingInObjects;
   [SerializeField]
   private AnimationCurve m_SpeedBoostToRopeLength;
   [SerializeField]
   private float m_ReelInSpeedModifierForWhenCatAttached = 1.4f;
   [SerializeField]
   private GrappleHook m_GrappleHookEnd;

   [SerializeField]
   private float m_MinSpeedForSwooshSound = 15f;
   [SerializeField]
   private float m_SpeedWhereSwooshSoundAtMax = 40f;

   [SerializeField]
   private float m_ShuntImpulseMagWhenStuckOnLedgeOffGrapple = 10000f;
   [SerializeField]
   private float m_ShuntAngularVelocityToApply = 300f;

   private FMOD.Studio.EventInstance m_SoundEventSwoosh;
   private bool m_SwooshPlaying;

   private LineRenderer m_Rope;
   private Rigidbody2D m_RigidBody;
   private PlayerController m_PlayerController;
   /// <summary>
   /// One entry per bend, in step with m_PivotList offset by one: entry i is the winding side
   /// recorded when pivot i + 1 was added. Every add and remove keeps both lists in step.
   /// </summary>
   private List<bool> m_CurrentSwingDirection;
   /// <summary>
   /// Point the hook first connected at, or the latest bend added; it seeds m_PivotList on the
   /// first attached step.
   /// </summary>
   public Vector2 m_CurrentActivePivot;

   private float distanceToPivot;
   
   /// <summary>
   /// Anchor-to-player length along every bend, refreshed each attached FixedUpdate and zeroed when
   /// the rope breaks.
   /// </summary>
   private float currentTrueRopeLength;

   /// <summary>
   /// Set when the connected object has a PhysicalObject whose rigidbody is not kinematic.
   /// </summary>
   public bool m_DynamicObjAlreadyInMotion;

   private DynamicObject m_DynamicObjectConnectedTo;
   private bool m_ConnectedToDynamicObject = false;
   private bool m_DynamicObjConnectedToIsLightObj = false;

   /// <summary>
   /// Straight-line distance from the player to the end flag, refreshed on each attach outside
   /// Endless mode; very large until then.
   /// </summary>
   public float m_DistanceFromTop = 999999f;
   /// <summary>
   /// Largest straight-line distance from the climb start, sampled only at the moment each grapple
   /// attaches.
   /// </summary>
   public float m_MaxDistanceClimbedSoFar { get; private set; }
   private Vector3 m_PosStartedClimbingFrom;
   private Transform m_EndFlagTransform;

   /// <summary>
   /// Captured in world space in Awake but applied through TransformPoint, so the rope's start
   /// follows the player's rotation and scale.
   /// </summary>
   private Vector2 m_GrappleLaunchPosOffset;

   /// <summary>
   /// Anchor of the latest connection to a static surface or a collapsing panel, or the player's
   /// position when a climb starts.
   /// </summary>
   public Vector2 m_LastSafeGrapplePosition { get; private set; }

   public bool m_GrappleAttached { get; private set; }
   /// <summary>
   /// True from launch until the hook attaches or is retracted; RenderRope then draws a straight
   /// two-point line.
   /// </summary>
   private bool m_GrappleFiringOut = false;

   private float m_TimeIntoCurrentBoost = 0f;

   public float m_CurrentDesiredReelInSpeed { get; private set; }

   private float m_TimeGrappleConnected;

   public List<Vector3> m_PivotList { get; private set; }

   /// <summary>
   /// Set when the hook heads for the end marker; makes the desired rope length 0 until the next
   /// climb starts.
   /// </summary>
   private bool m_MovingAllTheWayToTarget;

   private bool m_SurfaceIsHardIce = false;

   /// <summary>
   /// Chooses how FixedUpdate turns the desired reel-in speed into motion; CalcDesiredForce applies
   /// nothing.
   /// </summary>
   private enum PhysicsMode {
      DirectlyChangeVelocity, SimpleAddForce, DeltaAddForce, DeltaAddForceWithMomentum, CalcDesiredForce
   };

   void Awake() {
      m_Rope = GetComponent<LineRenderer>();
      // Both rope points start at the player, so the line has no visible length before the first
      // launch.
      m_Rope.SetPosition(0, transform.position);
      m_Rope.SetPosition(1, transform.position);
      m_PivotList = new List<Vector3>();
      m_CurrentSwingDirection = new List<bool>();
      m_RigidBody = GetComponent<Rigidbody2D>();
      m_PlayerController = GetComponent<PlayerController>();
      Util.WarnIfObjectNull(() => m_PlayerController);
      if (m_GrappleHookEnd == null) {
         Debug.LogError("Grapple hook end has not been set, we are doomed.");
      }
      else {
         m_GrappleLaunchPosOffset = m_GrappleHookEnd.transform.position - transform.position;
      }
   }

   void Start() {
      // These handlers sit on static events, so OnDestroy must remove each one or the events keep
      // calling into a destroyed component.
      LevelManager.OnStartedClimbingMountain += HandleEventStartedClimbingMountain;
      LevelManager.OnPlayerKilled += HandleEventPlayerKilled;
      GrappleHook.OnGrappleConnectedToTarget += HandleEventGrappleConnectedToTarget;
      LevelEnd.OnConnectedToEndMarker += HandleEventConnectedToEndMarker;
      //Find end flag to see how far we are from it.  Only exists if we are not in endless mode
      if (LevelManager.instance.m_GameMode != GameMode.Endless) {
         LevelEnd levelEnd = FindObjectOfType<LevelEnd>();
         if (levelEnd != null) {
            m_EndFlagTransform = levelEnd.gameObject.transform;
         }
         else {
            Debug.LogError("Cannot find levelEnd object to get transform from");
         }
      }
   }

   void OnDestroy() {
      LevelManager.OnStartedClimbingMountain -= HandleEventStartedClimbingMountain;
      LevelManager.OnPlayerKilled -= HandleEventPlayerKilled;
      GrappleHook.OnGrappleConnectedToTarget -= HandleEventGrappleConnectedToTarget;
      LevelEnd.OnConnectedToEndMarker -= HandleEventConnectedToEndMarker;
   }

   void FixedUpdate() {
      // currentTrueRopeLength was set on an earlier step, so the break lags one step; zeroing it
      // stops the check firing again while detached.
      if (currentTrueRopeLength > m_RopeLengthWhereItWillBreak) { //we have exceeded the max length for the grapple, remove it
         Debug.Log("Rope just broke from exceeding max length of: " + m_RopeLengthWhereItWillBreak + ", retracting back to player");
         RetractGrappleLineBackToPlayer();
         currentTrueRopeLength = 0f;
      }
      else {
         if (m_GrappleAttached) {
            bool justAttached = false;

            // First attached step: the anchor becomes pivot 0, and justAttached restarts the
            // connect boost below.
            if (m_PivotList.Count == 0) {
               m_PivotList.Add(m_CurrentActivePivot);
               justAttached = true;
            }
            if (ropeCollisions) {
               RaycastHit2D hitInfo;
               // The ray runs from the player toward the last pivot, so hitInfo is the obstacle
               // nearest the player, the candidate for a new bend.
               if (LinePositionsAreObstructed(m_PivotList[m_PivotList.Count - 1], transform.position, out hitInfo)) {
                  AddRopeBendIfMeetsRequirements(hitInfo);
               }

               // Unwrap the latest bend: if its winding side now differs from the side recorded
               // when it was added, the player has swung back past it. The list count guarantees
               // at least two pivots, so isBendClockwise has a previous point.
               if (m_CurrentSwingDirection.Count > 0) {
                  //correct for problem where the end point cannot see stuff that is obstructed by stuff we have come round, but is blocked by our starting hook
                  if (m_CurrentSwingDirection[m_CurrentSwingDirection.Count - 1] != isBendClockwise(m_PivotList.Count - 1)) {
                     m_PivotList.RemoveAt(m_PivotList.Count - 1);
                     m_CurrentSwingDirection.RemoveAt(m_CurrentSwingDirection.Count - 1);
                  }
               }

               //if the current bend is clockwise, and there is another bend behind us, see if the end point can still see the other side of the bend, if so remove this one
               if (m_CurrentSwingDirection.Count > 0) {
                  // The first bend (pivot 1) is checked the same way; if its side still matches,
                  // it is removed only when the anchor has a clear line past it.
                  if (m_CurrentSwingDirection[0] != isBendClockwise(1)) {
                     //correct for problem where the swing direction has swapped and the new point is in the way of previous one
                     m_PivotList.RemoveAt(1);
                     m_CurrentSwingDirection.RemoveAt(0);
                  }
                  else {
                     if (m_PivotList.Count >= 2) {
                        bool isPreviousRopeConnectionObstructed;
                        if (m_PivotList.Count == 2) {
                           // With a single bend the line past it ends at the player; otherwise it
                           // ends at pivot 2.
                           isPreviousRopeConnectionObstructed = LinePositionsAreObstructed(m_PivotList[0], transform.position);
                        }
                        else {
                           isPreviousRopeConnectionObstructed = LinePositionsAreObstructed(m_PivotList[0], m_PivotList[2]);
                        }

                        if (!isPreviousRopeConnectionObstructed) {
                           m_PivotList.RemoveAt(1);
                           m_CurrentSwingDirection.RemoveAt(0);
                        }
                     }
                  }
               }
            }

            //then roll our available distance forward, jeesh
            Vector2 touchDirection = m_PivotList[m_PivotList.Count - 1] - transform.position;
            distanceToPivot = touchDirection.magnitude;
            Vector2 unitRopeVector = touchDirection.normalized;

            // Positive when the player already moves toward the pivot; the delta modes subtract it
            // from the desired speed.
            float actualSpeedOnLineTowardsPivot = Vector2.Dot(m_RigidBody.velocity, unitRopeVector);
   
            NeutraliseGravity(unitRopeVector);

            currentTrueRopeLength = GetTotalRopeLength();

            if (!allowRotation) {
               // With rotation disabled, the player's up axis is turned to point along the rope
               // toward the pivot.
               transform.rotation = Quaternion.FromToRotation(Vector2.up, unitRopeVector);
            }

            Vector2 appliedVelocity = new Vector2(0f, 0f);
            float defaultLengthToUse = m_DesiredRopeLength;
            if (m_MovingAllTheWayToTarget) {
               defaultLengthToUse = 0f;
            }
            // The curve input is the length beyond the desired length, scaled so 1 is the
            // full-speed length. With the defaults 6 and 16, a length of 11 gives curve(0.5) times
            // 60. When moving to the end marker the desired length is 0, so the input is length /
            // 16. Below the desired length the input is negative.
            float desiredSpeedTowardsPivot = m_SpeedToRopeLength.Evaluate((currentTrueRopeLength - defaultLengthToUse) / (m_RopeLengthWhereSpeedIsMax - defaultLengthToUse)) * m_ReelInSpeedMax;

            if (m_PlayerController.m_Behaviour == BehaviourState.CaughtByAnimalAndSwinging) {
               desiredSpeedTowardsPivot *= m_ReelInSpeedModifierForWhenCatAttached;
            }

            if (justAttached) {
               m_TimeIntoCurrentBoost = 0f;
            }

            if (m_TimeIntoCurrentBoost < m_TimeToBoostFor) {
               // The boost curve input is the rope length relative to the desired length; the
               // timer is reset only on justAttached, when the anchor is seeded.
               float toAdd = m_SpeedBoostToRopeLength.Evaluate(currentTrueRopeLength / defaultLengthToUse) * m_SpeedBoostOnInitialGrappleConnect;
               desiredSpeedTowardsPivot += toAdd;
               m_TimeIntoCurrentBoost += Time.fixedDeltaTime;
            }

            // After connecting to a light dynamic object, the speed ramps by curve over the first
            // seconds. With 0.7 seconds, at 0.35 seconds the curve is evaluated at 0.5. After that
            // no scaling is applied.
            if (m_TimeToFullSpeedOnConnectingToLightObj > 0f && m_ConnectedToDynamicObject && m_DynamicObjConnectedToIsLightObj && Time.time < (m_TimeGrappleConnected + m_TimeToFullSpeedOnConnectingToLightObj)) {
               float fraction = (Time.time - m_TimeGrappleConnected) / m_TimeToFullSpeedOnConnectingToLightObj;
               float multiplier = m_ReelInSpeedOverTimeForFirstConnectingToDynamic.Evaluate(fraction);
               desiredSpeedTowardsPivot *= multiplier;
            }

            if (DebugHud.instance.m_DebugMode == DebugMode.Grapple) {
               DebugHud.instance.AddDebugTextLineUpdate("Number of joints in the rope : " + m_PivotList.Count);
               DebugHud.instance.AddDebugTextLineUpdate(m_CurrentActivePivot + " : m_CurrentActivePivot");
               DebugHud.instance.AddDebugTextLineUpdate("True Current Rope length : " + currentTrueRopeLength);
               DebugHud.instance.AddDebugTextLineUpdate("distanceToPivot : " + distanceToPivot);
               DebugHud.instance.AddDebugTextLineUpdate("actual speedTowardsPivot : " + actualSpeedOnLineTowardsPivot);
               DebugHud.instance.AddDebugTextLineUpdate("Desired Reel in speed : " + desiredSpeedTowardsPivot);
               DebugHud.instance.AddDebugTextLineUpdate("Player velocity x : " + m_RigidBody.velocity.x.ToString("F2") + ", velocity y: " + m_RigidBody.velocity.y.ToString("F2"));
               DebugHud.instance.EndDebugTextOutputThisFrame(DebugMode.Grapple);
            }

            // Published before the threshold check, so other code sees the desired speed even on
            // steps where no force is applied.
            m_CurrentDesiredReelInSpeed = desiredSpeedTowardsPivot;

            // Gravity along the rope has already been cancelled above, even on steps where this
            // threshold skips the reel-in force.
            if (desiredSpeedTowardsPivot > m_MinimumSpeedToApplyForcesAt) {
               switch (m_PhysicsMode) {
                  case PhysicsMode.DirectlyChangeVelocity:
                     // Adds the full desired speed to the velocity on every step rather than
                     // setting it, so speed keeps building along the rope.
                     appliedVelocity = desiredSpeedTowardsPivot * unitRopeVector;
                     m_RigidBody.velocity += appliedVelocity;
                     break;

                  case PhysicsMode.SimpleAddForce:
                     appliedVelocity = desiredSpeedTowardsPivot * unitRopeVector;
                     m_RigidBody.AddForce(appliedVelocity * m_TimeToAccelerate);
                     break;

                  case PhysicsMode.DeltaAddForce:
                     // For example, with mass 1, desired 30, actual 10, fraction 1 and a time of
                     // 1, deltaSpeed is 20 and the force is 20 along the rope.
                     float deltaSpeed = desiredSpeedTowardsPivot - (actualSpeedOnLineTowardsPivot * m_FractionOfPreviousSpeedToUseForDelta);
                     Vector2 desiredVelIncrement = deltaSpeed * unitRopeVector;

                     m_RigidBody.AddForce(m_RigidBody.mass * desiredVelIncrement / m_TimeToAccelerate);
                     break;

                  case PhysicsMode.DeltaAddForceWithMomentum:
                     float deltaSpeed2 = desiredSpeedTowardsPivot - actualSpeedOnLineTowardsPivot;
                     Vector2 desiredVelIncrement2 = deltaSpeed2 * unitRopeVector;

                     // For example, with a fraction of 0.2 and a speed of 10, 2 units of the
                     // current velocity direction are added to the rope correction.
                     float magnitudeOfExistingVelocity = m_FractionOfCurrentVelocityToPreserve * m_RigidBody.velocity.magnitude;
                     Vector2 desiredVelToBeAddedToKeepMomentum = magnitudeOfExistingVelocity * m_RigidBody.velocity.normalized;

                     Vector2 desiredVelocityToBeAdded = desiredVelIncrement2 + desiredVelToBeAddedToKeepMomentum;

                     m_RigidBody.AddForce(m_RigidBody.mass * desiredVelocityToBeAdded / m_TimeToAccelerate);
                     break;
                  case PhysicsMode.CalcDesiredForce:
                     break;
               }
            }
         }
      }
   }

   void Update() {
      if (m_GrappleHookEnd == null) {
         Debug.LogError("Got to update in grapple script and hook end is null! Disconnecting from grapple for safety");
         RetractGrappleLineBackToPlayer();
      }
      RenderRope();

      //replace the pivot point with the current grapple hook end point if it is connected to a dynamic obj
      if (m_ConnectedToDynamicObject && m_GrappleAttached && m_PivotList.Count > 0) {
         // While attached to a dynamic object the anchor follows the hook as the object moves; the
         // stored z is kept.
         m_PivotList[0] = new Vector3(m_GrappleHookEnd.transform.position.x, m_GrappleHookEnd.transform.position.y, m_PivotList[0].z);

         //also use it as m_CurrentActivePivot if it is the only pivot
         if (m_PivotList.Count == 1) {
            m_CurrentActivePivot = m_PivotList[0];
         }
      }

      // Swing sound starts when attached and faster than the minimum, and stops when detached or
      // slower. At exactly the minimum speed it keeps its current state.
      if (!m_SwooshPlaying) {
         if (m_GrappleAttached) {
            if (m_RigidBody.velocity.magnitude > m_MinSpeedForSwooshSound) {
               m_SoundEventSwoosh = SoundManager.Instance.PlayEvent("event:/FX/Character/Swinging", this.transform);
               m_SwooshPlaying = true;
            }
         }
      }
      else {
         if (!m_GrappleAttached || m_RigidBody.velocity.magnitude < m_MinSpeedForSwooshSound) {
            SoundManager.Instance.StopEvent(m_SoundEventSwoosh, true);
            m_SwooshPlaying = false;
         }
         else {
            // Speed over the max-sound speed, capped at 1; for example, 20 / 40 sets the velocity
            // parameter to 0.5.
            float proceduralVariable = m_RigidBody.velocity.magnitude / m_SpeedWhereSwooshSoundAtMax;
            if (proceduralVariable > 1f) {
               proceduralVariable = 1f;
            }
            SoundManagerParameter swooshParams = new SoundManagerParameter("velocity", proceduralVariable);
            SoundManager.Instance.UpdateEventParameter(m_SoundEventSwoosh, swooshParams);
         }
      }
   }

   public float GetRopeLengthOfLastPiece() {
      // Before the anchor is seeded there is no rope segment, so the length is 0.
      if (m_PivotList.Count == 0) {
         return 0f;
      }
      return Vector2.Distance(m_PivotList[m_PivotList.Count - 1], transform.position);
   }

   //for the first element, add the distance from the direction vector, then for all other pivot points, add lengths between them...then finally add distance to player's position
   public float GetTotalRopeLength() {
      // For example, anchor (0,0), bend (3,4) and player (3,10) give 5 + 6 = 11.
      float totalRopeLength = 0f;
      if (m_PivotList.Count <= 1) {
         totalRopeLength = GetRopeLengthOfLastPiece();
      }
      else {
         for (int count = 1; count < m_PivotList.Count; count++) {
            totalRopeLength += Vector2.Distance(m_PivotList[count - 1], m_PivotList[count]);
         }
         totalRopeLength += GetRopeLengthOfLastPiece();
      }
      return totalRopeLength;
   }

   /// <summary>
   /// When attached, point 0 is the player's launch point and the last point is the hook end. Bends
   /// lie between them from newest to oldest, so pivot 0 itself is never drawn. For example, with
   /// an anchor and two bends the points are player, bend 2, bend 1, hook. When neither firing nor
   /// attached, the rope is left as ReleaseGrappleRope set it.
   /// </summary>
   private void RenderRope() {
      if (m_GrappleFiringOut) {
         m_Rope.positionCount = 2;
         m_Rope.SetPosition(0, transform.TransformPoint(m_GrappleLaunchPosOffset));
         m_Rope.SetPosition(1, m_GrappleHookEnd.transform.position);
      }
      else if (m_GrappleAttached) {
         int endOfRopePoint;
         if (m_PivotList.Count == 0) {
            m_Rope.positionCount = 2;
            endOfRopePoint = 1;
         }
         else {
            m_Rope.positionCount = m_PivotList.Count + 1;
            endOfRopePoint = m_PivotList.Count;
         }
         m_Rope.SetPosition(0, transform.TransformPoint(m_GrappleLaunchPosOffset));
         m_Rope.SetPosition(endOfRopePoint, m_GrappleHookEnd.transform.position);
         for (int i = 0; i < m_PivotList.Count - 1; i++) {
            m_Rope.SetPosition(i + 1, m_PivotList[m_PivotList.Count - 1 - i]);
         }
      }
   }

   /// <summary>
   /// Returns false without adding anything when the cap is reached, when the hit object's parent
   /// is a DynamicObject in motion, or when the hit is within tolerance of the last pivot.
   /// </summary>
   private bool AddRopeBendIfMeetsRequirements(RaycastHit2D hit) {
      if (m_PivotList.Count >= m_MaxNumRopeBends) {
         Debug.LogWarning("Number of rope bends has hit the maximum (" + m_MaxNumRopeBends + "), cannot create any more bends");
         return false;
      }

      if (hit.collider.transform.parent != null) {
         DynamicObject dynamicObject = hit.collider.transform.parent.GetComponent<DynamicObject>();
         if (dynamicObject != null) {
            if (dynamicObject.IsCurrentlyInMotion()) {
               return false;
            }
         }
      }
      if (Vector2.Distance(hit.point, m_PivotList[m_PivotList.Count - 1]) <= ropeBendTolerance) {
         return false;
      }

      Vector3 originToHitVector = (Vector3)hit.point - hit.transform.position;

      // The pivot is pushed 0.01 units further from the hit object's transform origin, along the
      // line through the hit point, so it sits just off the surface.
      m_CurrentActivePivot = hit.transform.position + originToHitVector.normalized * (originToHitVector.magnitude + 0.01f);
      m_PivotList.Add(m_CurrentActivePivot);
      m_CurrentSwingDirection.Add(isBendClockwise(m_PivotList.Count - 1));

      return true;
   }

   /// <summary>
   /// Compares the player-to-pivot segment with the pivot-to-previous segment by the sign of
   /// a.y*b.x - a.x*b.y. Needs pivotIndex &gt;= 1. For example, with the player at (0,0) and the
   /// pivot at (0,1): a previous point of (1,1) gives 1, so false, and (-1,1) gives -1, so true.
   /// </summary>
   private bool isBendClockwise(int pivotIndex) {
      Vector2 aToB = (Vector2)m_PivotList[pivotIndex] - (Vector2)transform.position;
      Vector2 bToC = m_PivotList[pivotIndex - 1] - m_PivotList[pivotIndex];
      float crossProduct = aToB.y * bToC.x - aToB.x * bToC.y;
      return crossProduct < 0;
   }

   private bool LinePositionsAreObstructed(Vector2 firstLinePosition, Vector2 secondLinePosition) {
      RaycastHit2D dummyHit;
      return LinePositionsAreObstructed(firstLinePosition, secondLinePosition, out dummyHit);
   }

   /// <summary>
   /// Casts from the second point toward the first, for their distance, against every layer except
   /// the level's ignore mask. The hit returned is the first collider met from the second point.
   /// </summary>
   private bool LinePositionsAreObstructed(Vector2 firstLinePosition, Vector2 secondLinePosition, out RaycastHit2D hit) {
      Vector2 touchDirection = firstLinePosition - secondLinePosition;
      float toTouchDistance = touchDirection.magnitude;
      Vector2 toTouchUnitVector = touchDirection.normalized;
      hit = Physics2D.Raycast(secondLinePosition, toTouchUnitVector, toTouchDistance, ~LevelManager.instance.m_LayersToIgnoreFromGrappleRaycasts);
      if (hit.collider == null) {
         return false;
      }
      else {
         //if is attached to moving dynamic object, ignore the collision, otherwise the rope may want to move
         if (hit.collider.transform.parent != null) {
            DynamicObject dynamicObject = hit.collider.transform.parent.GetComponent<DynamicObject>();
            if (dynamicObject != null) {
               if (dynamicObject.IsCurrentlyInMotion()) {
                  return false;
               }
            }
         }
         return true;
      }
   }

   public void RetractGrappleLineBackToPlayer() {
      // Does nothing unless a hook is attached or in flight; the Immediately variant below is the
      // same without the retract sound.
      if (m_GrappleAttached || m_GrappleFiringOut) {
         SoundManager.Instance.PlayOneShotSound("event:/FX/Character/RetractingGrapple", this.transform);
         ResetGrappleToPlayer();
      }
   }

   public void ResetGrappleLineBackToPlayerImmediately() {
      if (m_GrappleAttached || m_GrappleFiringOut) {
         ResetGrappleToPlayer();
      }
   }

   /// <summary>
   /// Rope state is cleared first, then the hook is re-parented off any dynamic object, and only
   /// then sent back to the player.
   /// </summary>
   private void ResetGrappleToPlayer() {
      ReleaseGrappleRope();
      DisconnectGrappleFromAttachedObject();
      m_GrappleHookEnd.ReturnGrappleEndToPlayer();
   }

   private void ReleaseGrappleRope() {
      m_SurfaceIsHardIce = false;
      m_GrappleAttached = false;
      m_GrappleFiringOut = false;
      m_PivotList.Clear();
      m_CurrentSwingDirection.Clear();
      // A single point at the player leaves no visible rope.
      m_Rope.positionCount = 1;

      m_Rope.SetPosition(0, transform.position);
      if (!allowRotation) {
         m_RigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;
         m_RigidBody.constraints = RigidbodyConstraints2D.None;
      }
   }

   private void DisconnectGrappleFromAttachedObject() {
      // Only the flag is cleared; m_DynamicObjectConnectedTo keeps its last reference until the
      // next attach.
      if (m_ConnectedToDynamicObject) {
         m_GrappleHookEnd.ResetParentToOriginal();
         m_ConnectedToDynamicObject = false;
         m_DynamicObjectConnectedTo.GrappleDisconnected();
      }
   }

   private void RecordLastSafeGrapplePosition(Vector2 lastSafePos) {
      m_LastSafeGrapplePosition = lastSafePos;
   }

   /// <summary>
   /// Runs when the hook reaches its target. On a dynamic object, a shattered panel or ice
   /// collapser cancels the hook and retracts. Otherwise a grab sound is chosen by the object's
   /// components. A safe position is recorded only for collapsing panels and static surfaces.
   /// </summary>
   public void AttachRopeOnHookReachingTarget(Vector2 grapplePoint) {
      if (m_ConnectedToDynamicObject) {
         CollapsingPanel panel = m_DynamicObjectConnectedTo.GetComponent<CollapsingPanel>();
         if (panel != null) {
            if (panel.m_Shattered) {
               Debug.Log("Not connecting to collapsing panel, already shattered: " + panel.name);
               m_GrappleHookEnd.CancelGrappleTravellingToTarget();
               RetractGrappleLineBackToPlayer();
               return;
            }
            SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/GrabSnow", this.transform);
            RecordLastSafeGrapplePosition(grapplePoint);
         }
         else {
            IceCollapser iceCollapser = m_DynamicObjectConnectedTo.GetComponent<IceCollapser>();
            if (iceCollapser != null) {
               if (iceCollapser.m_Shattered) {
                  Debug.Log("Not connecting to Ice collapser, already shattered: " + iceCollapser.name);
                  m_GrappleHookEnd.CancelGrappleTravellingToTarget();
                  RetractGrappleLineBackToPlayer();
                  return;
               }
               SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/GrabIcicle", this.transform);
            }
            else {
               Collapser collapser = m_DynamicObjectConnectedTo.GetComponent<Collapser>();
               if (collapser != null) {
                  SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/GrabLooseRock", this.transform);
               }
               else {
                  LivingThing livingThing = m_DynamicObjectConnectedTo.GetComponent<LivingThing>();
                  if (livingThing != null) {
                     SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/GrabLivingThing", this.transform);
                  }
                  else {
                     SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/GrabDynamite", this.transform);
                  }
               }
            }
         }
         m_DynamicObjectConnectedTo.GrappleConnected(this);
      }
      else {
         if (m_SurfaceIsHardIce) {
            SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/GrabHardIce", this.transform);
            m_GrappleHookEnd.ConnectToHardIce();
         }
         else {
            SoundManager.Instance.PlayOneShotSound("event:/FX/Enviro/GrabSnow", this.transform);
         }
         RecordLastSafeGrapplePosition(grapplePoint);
      }

      // The switch to attached happens only if the hook was still firing out, so a connection
      // arriving after a retract does not reattach the rope.
      if (m_GrappleFiringOut) {
         m_GrappleFiringOut = false;
         m_CurrentActivePivot = grapplePoint;
         m_GrappleAttached = true;
         m_TimeGrappleConnected = Time.time;

         // Straight-line distance, not path length, from where the current climb began.
         float distanceFromStart = (m_RigidBody.transform.position - m_PosStartedClimbingFrom).magnitude;
         if (distanceFromStart > m_MaxDistanceClimbedSoFar) {
            m_MaxDistanceClimbedSoFar = distanceFromStart;
         }

         if (LevelManager.instance.m_GameMode != GameMode.Endless) {
            m_DistanceFromTop = (m_EndFlagTransform.position - m_RigidBody.transform.position).magnitude;
         }
      }
   }

   public float GetGrapplingHookRange() {
      return grapplingHookRange;
   }

   /// <summary>
   /// Removes only gravity's component along the rope, leaving the sideways part to drive the
   /// swing. With the rope straight up, gravity (0,-9.81), gravity scale 1 and mass 2, the force is
   /// (0,19.62). A horizontal rope gets no force.
   /// </summary>
   private void NeutraliseGravity(Vector2 directionToPivot) {
      m_RigidBody.AddForce(directionToPivot * Vector2.Dot(Physics2D.gravity * m_RigidBody.gravityScale, directionToPivot) * -1 * m_RigidBody.mass);
   }

   /// <summary>
   /// An object counts as light when its mass is below the level's heavy threshold. Re-parenting
   /// the hook end makes it, and therefore pivot 0 in Update, move with the object.
   /// </summary>
   public void AttachToDynamicObject(DynamicObject target) {
      m_DynamicObjectConnectedTo = target;
      m_ConnectedToDynamicObject = true;

      m_DynamicObjConnectedToIsLightObj = false;
      PhysicalObject physObject = m_DynamicObjectConnectedTo.GetComponent<PhysicalObject>();
      if (physObject != null) {
         // These two flags change only when the object has a PhysicalObject; otherwise light stays
         // false and in-motion keeps its earlier value.
         m_DynamicObjAlreadyInMotion = false;
         if (physObject.m_RigidBody.mass < LevelManager.instance.m_MassAboveWhichObjectConsideredHeavy) {
            m_DynamicObjConnectedToIsLightObj = true;
         }
         if (!physObject.m_RigidBody.isKinematic) {
            m_DynamicObjAlreadyInMotion = true;
         }
      }

      m_GrappleHookEnd.SetNewParent(m_DynamicObjectConnectedTo.gameObject.transform);
   }

   public void AttachToHardIce() {
      // Consumed by AttachRopeOnHookReachingTarget for a static connection, and cleared by
      // ReleaseGrappleRope.
      m_SurfaceIsHardIce = true;
   }

   public void FireGrappleAtValidPosition(Vector3 target) {
      // Launches from the same player-relative point that RenderRope uses as the rope's start.
      Vector3 origin = transform.TransformPoint(m_GrappleLaunchPosOffset);
      m_GrappleHookEnd.LaunchGrapple(origin, target);
      m_GrappleFiringOut = true;
      P_GameManager.instance.m_LastPlaceConnectedGrappleTo = target;
   }

   /// <summary>
   /// Returns the velocity change that brings the connected object's speed, along the rope toward
   /// the player, up to a curve-derived target. Without bends it aims from the hook at the player;
   /// otherwise it aims at pivot 1. It uses the rope length from the last FixedUpdate; for example,
   /// a length of 8 evaluates the curve at 0.5, then scales by 60 and the object's reel factor.
   /// </summary>
   public Vector2 CalcVelocityToPullInConnectedObj(PhysicalObject connectedObj) {
      Vector2 velToApply = new Vector2(0f, 0f);
      if (!m_ConnectedToDynamicObject) {
         Debug.LogWarning("Cannot calculate velocity to pull in connected object because grapple not connected to any dynamic obj");
         return velToApply;
      }

      Vector2 towardsDynamicObjDirection;
      if (m_PivotList.Count < 2) {
         towardsDynamicObjDirection = transform.position - m_GrappleHookEnd.transform.position;
      }
      else {
         towardsDynamicObjDirection = m_PivotList[1] - m_GrappleHookEnd.transform.position;
      }
      Vector2 unitTowardsDynamicObjVector = towardsDynamicObjDirection.normalized;
      float actualSpeedOnLineTowardsDynamicObj = Vector2.Dot(connectedObj.m_RigidBody.velocity, unitTowardsDynamicObjVector);

      float desiredSpeedTowardsDynamicObj = m_SpeedToRopeLengthPullingInObjects.Evaluate(currentTrueRopeLength / m_RopeLengthWhereSpeedIsMax) * m_ReelInSpeedMax;
      desiredSpeedTowardsDynamicObj *= connectedObj.m_ReelInSpeedFactor;
      float deltaSpeed = desiredSpeedTowardsDynamicObj - actualSpeedOnLineTowardsDynamicObj;

      velToApply = deltaSpeed * unitTowardsDynamicObjVector;
      return velToApply;
   }

   public void TryingToLaunchGrappleAtInvalidPositionWhenNotSwinging(Vector2 clickedPosition) {
      // Only acts when the player is standing still on the ground: it pushes toward the clicked
      // point and spins the opposite way. A leftward push gets positive, counter-clockwise angular
      // velocity.
      if (!m_PlayerController.IsCurrentlyInMotion() && m_PlayerController.m_TouchingGround) {
         Vector2 directionToShunt = (clickedPosition - m_RigidBody.position).normalized;
         Vector2 forceToShunt = directionToShunt * m_ShuntImpulseMagWhenStuckOnLedgeOffGrapple;
         m_PlayerController.m_RigidBody.AddForce(forceToShunt);
         if (forceToShunt.x < 0) {
            m_RigidBody.angularVelocity = m_ShuntAngularVelocityToApply;
         }
         else {
            m_RigidBody.angularVelocity = -m_ShuntAngularVelocityToApply;
         }
      }
   }

   private void HandleEventStartedClimbingMountain() {
      // Resets climb tracking for a new attempt and clears the end-marker pull, so the desired
      // rope length goes back to the configured value.
      RecordLastSafeGrapplePosition(m_PlayerController.m_RigidBody.transform.position);
      m_MaxDistanceClimbedSoFar = 0;
      m_PosStartedClimbingFrom = m_RigidBody.position;
      m_MovingAllTheWayToTarget = false;
   }

   private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath) {
      // Any death except a failed challenge drops the rope at once, without the retract sound.
      if (causeOfDeath != CauseOfDeath.ChallengeFailed) {
         ResetGrappleLineBackToPlayerImmediately();
      }
   }

   private void HandleEventGrappleConnectedToTarget(Vector2 target) {
      AttachRopeOnHookReachingTarget(target);
   }

   /// <summary>
   /// Until the next attempt starts climbing the desired length is 0, so the player is pulled all
   /// the way to the end marker.
   /// </summary>
   private void HandleEventConnectedToEndMarker(Vector3 target) {
      m_MovingAllTheWayToTarget = true;
      // The old rope is dropped before the new launch, so firing starts from released state with
      // no leftover pivots.
      ResetGrappleLineBackToPlayerImmediately();
      FireGrappleAtValidPosition(target);
   }
}
