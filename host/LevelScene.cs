// Builder of the generic mountain level used for every normal level, as its scene holds it: the LevelManager with
// its scene values and layers, the climber (PlayerController, GrappleScript, GrappleHook, GrappleInputManager, the
// GrappleFollower of its swinging character, Rigidbody2D, LineRenderer, colliders), the main camera (CameraManager,
// CameraShaker, StudioListener), the IntroSequence's helicopter rig with the spawn point and camera focus on it,
// the mountain (host/Mountain.cs), an ungrappleable ledge, the flag (LevelEnd with its Triggerable), pickups with
// the PickupManager, OutOfBoundsCheck, ChallengeManager, the UI (Hud, LevelObjective, PauseMenu, FailMenu,
// EndLevelScreen, DebugHud), the event system, then the level's hazards (host/Hazards.cs).
// The endless base scene reuses BuildGameplay (everything but the mountain, flag and pickups).
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Every member is static: the builders hang new objects under the level root, and the UI
    /// prefab caches further down live in static fields, so they carry over from one Build call to
    /// the next.
    /// </summary>
    public static class LevelScene
    {
        // Layers: the climber and the flag are left out of the grapple rays; triggers sit on a layer of their own (13), also
        // out of them. Ignore Raycast (2), where the game moves an animal's collider to let its prey through, and the
        // climber's layer don't collide (Scenes.Start).
        public const int IgnoreRaycastLayer = 2, UngrappleableLayer = 8, HardIceLayer = 9, PlayerLayer = 10, FlagLayer = 11, TriggerLayer = 13;
        /// <summary>
        /// As a mask this is 4 + 1024 + 2048 + 8192 = 11268. The ungrappleable layer (8) and the
        /// hard-ice layer (9) are not in it, so grapple rays still reach the ledge and hard ice.
        /// The LevelManager names those layers separately below.
        /// </summary>
        public const int GrappleIgnoreMask = (1 << IgnoreRaycastLayer) | (1 << PlayerLayer) | (1 << FlagLayer) | (1 << TriggerLayer);

        /// <summary>
        /// Root of the helicopter rig, relative to the level root. Because the spawn point hangs 2
        /// below the helicopter, the climber starts at (-18, 38, 0) when the root is at the origin.
        /// </summary>
        public static readonly Vector3 HelicopterPosition = new Vector3(-18f, 40f, 0f);
        /// <summary>
        /// Three to the left of and two above the mountain's peak at (0, 60). The flag's 3 by 4
        /// trigger spans x -4.5 to -1.5 and y 60 to 64, so its lower edge touches the peak height.
        /// </summary>
        public static readonly Vector3 FlagPosition = new Vector3(-3f, 62f, 0f);
        /// <summary>
        /// Three points rising from the helicopter towards the flag. The array's length sets how
        /// many pickups Build makes and their names, Pickup1 to Pickup3.
        /// </summary>
        public static readonly Vector3[] PickupPositions = { new Vector3(-15f, 40.5f, 0f), new Vector3(-10f, 46.5f, 0f), new Vector3(-5f, 53.5f, 0f) };
        /// <summary>An ungrappleable ledge below left of the helicopter (layer 8).</summary>
        public static readonly Vector3 LedgePosition = new Vector3(-26f, 30f, 0f);

        /// <summary>
        /// The order of steps matters. BuildGameplay must run before the pickups are handed over,
        /// because it makes the PickupManager they are given to. The flag and pickups come after
        /// BuildGameplay's own FillAll, so they need a second pass.
        /// </summary>
        public static void Build(string sceneName)
        {
            // Hands MouseHit to EngineLoop as its mouse hit test. BuildGameplay on its own, as the
            // endless base scene uses it, does not set this.
            EngineLoop.MouseHitTest = MouseHit;
            GameObject level = new GameObject("Level");
            // The mountain goes under the same root, so BuildGameplay's FillAll pass also covers
            // the mountain's scripts.
            Mountain.Build(level.transform);
            // The ledge's 8 by 1 box is centred here, so it spans x -30 to -22 and y 29.5 to 30.5.
            GameObject ledge = Child(level.transform, "UngrappleableLedge", LedgePosition);
            ledge.layer = UngrappleableLayer;
            ledge.AddComponent<BoxCollider2D>().size = new Vector2(8f, 1f);

            // The existing root is passed in, so no second "Level" object is made.
            BuildGameplay(sceneName, level);

            GameObject flag = Child(level.transform, "LevelEnd", FlagPosition);
            flag.layer = FlagLayer;
            BoxCollider2D flagCollider = flag.AddComponent<BoxCollider2D>();
            flagCollider.size = new Vector2(3f, 4f);
            flagCollider.isTrigger = true;
            // LevelEnd and the Triggerable sit on the same object as the trigger collider on the
            // flag layer. That layer keeps the flag out of grapple rays.
            LevelEnd levelEnd = flag.AddComponent<LevelEnd>();
            flag.AddComponent<Triggerable>();
            // The suck-to point is a child at the flag's own origin, so in world space it is (-3,
            // 62, 0).
            SceneFields.Set(levelEnd, "m_AutoSuckToLocation", Child(flag.transform, "AutoSuckToLocation", Vector3.zero));

            Pickup[] pickups = new Pickup[PickupPositions.Length];
            for (int i = 0; i < pickups.Length; i++)
            {
                GameObject pickup = Child(level.transform, "Pickup" + (i + 1), PickupPositions[i]);
                // The trigger layer keeps pickups out of both the grapple rays and MouseHit, so a
                // tap over a pickup reaches whatever lies behind it.
                pickup.layer = TriggerLayer;
                pickup.AddComponent<MeshRenderer>();
                CircleCollider2D trigger = pickup.AddComponent<CircleCollider2D>();
                // A radius of 2 around each point; for the first pickup that covers x -17 to -13
                // and y 38.5 to 42.5.
                trigger.radius = 2f;
                trigger.isTrigger = true;
                pickups[i] = pickup.AddComponent<Pickup>();
            }
            // FindObjectOfType returns the PickupManager that BuildGameplay just made, and the
            // pickups are handed to it in array order.
            SceneFields.Set(Object.FindObjectOfType<PickupManager>(), "m_Pickups", pickups);

            // A second pass over the whole root reaches the flag's and the pickups' scripts, which
            // did not exist during BuildGameplay's pass.
            FillAll(level);
            // Hazards are built after the fill, so this FillAll pass does not reach any script
            // Hazards.Build adds.
            Hazards.Build(sceneName, level.transform);
        }

        /// <summary>Everything of a level scene but the mountain, the flag and the pickups, under root (made if null).</summary>
        public static GameObject BuildGameplay(string sceneName, GameObject root = null)
        {
            // A new root sits at the world origin, so every local position below is also a world
            // position.
            if (root == null)
                root = new GameObject("Level");
            Transform level = root.transform;

            // The helicopter rig: the spawn point and the camera's first focus ride on it.
            GameObject rig = Child(level, "HelicopterRig", HelicopterPosition);
            GameObject helicopter = Child(rig.transform, "Helicopter", Vector3.zero);
            helicopter.AddComponent<MeshRenderer>();
            Rigidbody heliBody = helicopter.AddComponent<Rigidbody>();
            // Kinematic and without gravity, the helicopter's body is not moved by the physics
            // step.
            heliBody.isKinematic = true;
            heliBody.useGravity = false;
            Animator heliAnimator = helicopter.AddComponent<Animator>();
            // Three clips of 3, 2 and 4 seconds, 9 seconds in all, built in code so that
            // IntroSequence has an Animator to drive.
            heliAnimator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Helicopter_FlyToReadyPosition", 3f),
                new AnimationClip("Helicopter_HoverAtReadyPosition", 2f), new AnimationClip("Helicopter_FlyAwayAfterIntro", 4f));
            // As a child of the helicopter, the spawn point is at (-18, 38, 0) in world space when
            // the root is at the origin.
            GameObject spawn = Child(helicopter.transform, "PlayerSpawnPosition", new Vector3(0f, -2f, 0f));
            // Hung on the rig rather than on the helicopter; with the rig at (-18, 40) the focus
            // is at (-14, 42, 0).
            GameObject focus = Child(rig.transform, "CameraInitialPlayerFocusPos", new Vector3(4f, 2f, 0f));
            // Sixty units back from the gameplay plane, at world (-38, 50, -60), with a 60° field
            // of view against the main camera's 80°.
            GameObject introCamera = Child(rig.transform, "IntroCamera", new Vector3(-20f, 10f, -60f));
            introCamera.AddComponent<Camera>().fieldOfView = 60f;
            IntroSequence intro = Child(rig.transform, "IntroSequence", Vector3.zero).AddComponent<IntroSequence>();
            SceneFields.Set(intro, "m_HeliFlyToReadPosAnim", heliAnimator);
            SceneFields.Set(intro, "m_HeliRigidBody", heliBody);
            SceneFields.Set(intro, "m_IntroCamera", introCamera.GetComponent<Camera>());
            // An identity curve: the camera's progress equals the fraction of time gone, so
            // halfway through it is halfway along.
            SceneFields.Set(intro, "m_CameraPosOverTime", AnimationCurve.Linear(0f, 0f, 1f, 1f));

            LevelManager levelManager = Child(level, "LevelManager", Vector3.zero).AddComponent<LevelManager>();
            levelManager.m_PlayerSpawnPosition = spawn.transform;
            levelManager.m_CameraInitialPlayerFocusPos = focus.transform;
            levelManager.m_LayersToIgnoreFromGrappleRaycasts = GrappleIgnoreMask;
            // The cat-attack and explosion-blocking rays skip the same layers as the grapple rays.
            levelManager.m_LayersToIgnoreFromCatAttackRaycast = GrappleIgnoreMask;
            levelManager.m_LayersToIgnoreFromExplosionBlockingRaycast = GrappleIgnoreMask;
            // This field and the two after it take layer indices (2, 8, 9), not masks.
            levelManager.m_LayerIgnoredFromGrappleRaycasts = IgnoreRaycastLayer;
            levelManager.m_LayerUngrappleableSurface = UngrappleableLayer;
            levelManager.m_LayerSurfaceHardIce = HardIceLayer;

            // The spawn position is read now, as a world position, so the climber starts where the
            // spawn point is at build time, not where the helicopter later moves it.
            BuildClimber(level, spawn.transform.position);
            BuildCamera(level);

            // A 120 by 120 trigger centred at (0, 40) spans x -60 to 60 and y -20 to 100. That
            // holds the mountain's floor (-40 to 40) and its peak at 60.
            GameObject bounds = Child(level, "OutOfBoundsCheck", new Vector3(0f, 40f, 0f));
            bounds.layer = TriggerLayer;
            BoxCollider2D boundsBox = bounds.AddComponent<BoxCollider2D>();
            boundsBox.size = new Vector2(120f, 120f);
            boundsBox.isTrigger = true;
            bounds.AddComponent<OutOfBoundsCheck>();

            Child(level, "ChallengeManager", Vector3.zero).AddComponent<ChallengeManager>();
            Child(level, "PickupManager", Vector3.zero).AddComponent<PickupManager>();
            // Each build gets a fresh post-processing profile object.
            Child(level, "RenderSettings", Vector3.zero).AddComponent<RenderSettings>().m_PostProcessingProfileRef = ScriptableObject.CreateInstance<PostProcessingProfile>();
            // This is the EventSystem whose current instance a pointer click event is built with.
            Child(level, "EventSystem", Vector3.zero).AddComponent<EventSystem>();

            BuildUI(level);
            // Runs after the UI, so the UI panels' scripts are filled in the same pass.
            FillAll(root);
            return root;
        }

        static void BuildClimber(Transform level, Vector3 position)
        {
            GameObject characters = Child(level, "Characters", Vector3.zero);
            GameObject player = Child(characters.transform, "Player", position);
            // The player is tagged and layered so that grapple rays (layer 10 is in the mask) skip
            // the climber's own colliders.
            player.tag = "Player";
            player.layer = PlayerLayer;
            Rigidbody2D body = player.AddComponent<Rigidbody2D>();
            body.isKinematic = true;
            // The body starts kinematic, so this drag of 1 only acts once the body is switched to
            // dynamic.
            body.drag = 1f;
            GrappleScript grapple = player.AddComponent<GrappleScript>();
            // A tap on nothing while standing still shunts the climber with this force for one step: 250 on the 1 kg climber
            // is a 5 m/s hop off a ledge (the script's default, 10000, would throw it at 200 m/s).
            SceneFields.Set(grapple, "m_ShuntImpulseMagWhenStuckOnLedgeOffGrapple", 250f);
            PlayerController controller = player.AddComponent<PlayerController>();
            GrappleInputManager input = player.AddComponent<GrappleInputManager>();
            // Added but disabled, so the climber is not jointed to anything at start.
            player.AddComponent<FixedJoint2D>().enabled = false;
            // Two circles of radius 0.6 on the player layer, named by MechanicsController's
            // constants so the game can find them by name.
            foreach (string colliderName in new[] { MechanicsController.PhysicalObjectPrimaryColliderName, MechanicsController.PhysicalObjectDeadColliderName })
            {
                GameObject colliderObject = Child(player.transform, colliderName, Vector3.zero);
                colliderObject.layer = PlayerLayer;
                colliderObject.AddComponent<CircleCollider2D>().radius = 0.6f;
            }
            // Only the primary collider is enabled at start. Find looks up the direct child by the
            // name the loop just gave it.
            player.transform.Find(MechanicsController.PhysicalObjectDeadColliderName).GetComponent<Collider2D>().enabled = false;

            // Unlike the UI prefabs, this one is not cached: each BuildClimber call makes a new
            // swinging character.
            SceneFields.Set(controller, "m_SwingableCharacter", SwingableCharacterPrefab());
            SceneFields.Set(controller, "m_AttachJointCharacter", Child(player.transform, "AttachJointCharacter", Vector3.zero));
            // The grapple attach point is at (0.3, 0.5) from the climber, the same offset the hook
            // starts at below.
            SceneFields.Set(controller, "m_AttachJointGrapple", Child(player.transform, "AttachJointGrapple", new Vector3(0.3f, 0.5f, 0f)));

            // The hook sits in a holder whose parent is where the holder goes back to after a dynamic object let go.
            GameObject hookRoot = Child(level, "GrappleHookRoot", Vector3.zero);
            GameObject holder = Child(hookRoot.transform, "GrappleHookHolder", Vector3.zero);
            // The hook starts at the attach point in world space: with the spawn at (-18, 38),
            // that is (-17.7, 38.5, 0).
            GameObject hookObject = Child(holder.transform, "GrappleHook", position + new Vector3(0.3f, 0.5f, 0f));
            GameObject travelling = Child(hookObject.transform, "HookTravelling", Vector3.zero);
            // Two visual children, one for a hook in flight and one for a hook that has caught,
            // handed to GrappleHook below.
            travelling.AddComponent<MeshRenderer>();
            GameObject connected = Child(hookObject.transform, "HookConnected", Vector3.zero);
            connected.AddComponent<MeshRenderer>();
            Child(hookObject.transform, "HookAnimator", Vector3.zero).AddComponent<Animator>();
            GrappleHook hook = hookObject.AddComponent<GrappleHook>();
            SceneFields.Set(hook, "m_GrappleHookTravellingObj", travelling);
            SceneFields.Set(hook, "m_GrappleHookConnectedObj", connected);
            // The dummy end target sits under the hook root, outside the holder, so moving the
            // holder does not carry it along.
            SceneFields.Set(hook, "m_DummyEndTarget", Child(hookRoot.transform, "GrappleDummyEndTarget", Vector3.zero).transform);
            // A flat curve at 1: the hook's speed is not scaled at any distance.
            SceneFields.Set(hook, "m_GrappleSpeedModifierOverDist", AnimationCurve.Linear(0f, 1f, 1f, 1f));

            // The hook is linked to the GrappleScript here; the GrappleScript itself was added
            // before the PlayerController.
            SceneFields.Set(grapple, "m_GrappleHookEnd", hook);
            SceneFields.Set(grapple, "m_MinimumSpeedToApplyForcesAt", 0.5f);
            SceneFields.Set(grapple, "m_TimeToBoostFor", 0.3f);
            SceneFields.Set(grapple, "m_TimeToAccelerate", 0.1f);
            SceneFields.Set(grapple, "m_ReelInSpeedMax", 30f);
            SceneFields.Set(grapple, "m_SpeedToRopeLength", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            SceneFields.Set(grapple, "m_SpeedToRopeLengthPullingInObjects", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // Zero at 1 and one at 3, so an input of 2 gives 0.5.
            SceneFields.Set(grapple, "m_SpeedBoostToRopeLength", AnimationCurve.Linear(1f, 0f, 3f, 1f));
            // Rises from 0.2 to 1, so halfway through (0.5) it gives 0.6.
            SceneFields.Set(grapple, "m_ReelInSpeedOverTimeForFirstConnectingToDynamic", AnimationCurve.Linear(0f, 0.2f, 1f, 1f));
            // A flat curve at 1 throughout.
            SceneFields.Set(input, "m_PlayerPosZTransitionOnStartingClimbing", AnimationCurve.Linear(0f, 1f, 1f, 1f));
        }

        static GameObject SwingableCharacterPrefab()
        {
            GameObject character = new GameObject("BaseCharacterRagdoll");
            character.AddComponent<MeshRenderer>();
            GrappleFollower follower = character.AddComponent<GrappleFollower>();
            // No Rigidbody is added here by name; the one read here is the one on the object after
            // GrappleFollower is added.
            character.GetComponent<Rigidbody>().useGravity = false;
            GameObject arm = Child(character.transform, "GrappleArm", Vector3.zero);
            Rigidbody armBody = arm.AddComponent<Rigidbody>();
            // Gravity is turned off on both the character's body and the arm's body.
            armBody.useGravity = false;
            SceneFields.Set(follower, "m_3DRigidBodyGrappleArm", armBody);
            SceneFields.Set(follower, "m_UseMoveToPositionDirectly", true);
            SceneFields.Set(follower, "m_GrappleHookMesh", Child(arm.transform, "GrappleHookMesh", Vector3.zero).AddComponent<MeshRenderer>());
            // The character is returned marked as a prefab, not placed in the level, so the
            // controller works from it as its template.
            return EngineLoop.MarkAsPrefab(character);
        }

        static void BuildCamera(Transform level)
        {
            GameObject cameraObject = Child(level, "MainCamera", Vector3.zero);
            // The MainCamera tag is what lets Camera.main, which MouseHit uses, find this camera.
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>().fieldOfView = 80f;
            // The FMOD listener is a child of the camera, so sounds are heard from the camera's
            // position.
            Child(cameraObject.transform, "StudioListener", Vector3.zero).AddComponent<FMODUnity.StudioListener>();
            GameObject uiCamera = Child(cameraObject.transform, "UICamera", Vector3.zero);
            // The UI camera is a child of the main camera, tagged separately, and post-processing
            // is put on it rather than on the main camera.
            uiCamera.tag = "UICamera";
            uiCamera.AddComponent<Camera>();
            uiCamera.AddComponent<PostProcessingBehaviour>();
            CameraManager cameraManager = cameraObject.AddComponent<CameraManager>();
            SceneFields.Set(cameraManager, "m_CameraUI", uiCamera.GetComponent<Camera>());
            SceneFields.Set(cameraManager, "m_CamTrackSpeedToDist", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            SceneFields.Set(cameraManager, "m_CamTrackSpeedToTimeOnStartingToClimb", AnimationCurve.Linear(0f, 0.1f, 1f, 1f));

            // One shake config a shake type: position and rotation noise fading out over its duration.
            List<CameraShaker.CamShakeConfig> shakes = new List<CameraShaker.CamShakeConfig>();
            // One config is made for each ShakeType value, so a new enum value gets a 0.4 s shake
            // without any change here.
            foreach (ShakeType type in System.Enum.GetValues(typeof(ShakeType)))
            {
                CameraShaker.CamShakeConfig shake = new CameraShaker.CamShakeConfig();
                shake.m_ShakeType = type;
                shake.m_ShakePosition = true;
                // The avalanche stops its own shake after about 6.2 s (warning 2, particles 3, fade 1.2).
                shake.m_Duration = type == ShakeType.Avalanche ? 8f : type == ShakeType.GiantBoulderRolling ? 3f : 0.4f;
                // Intensity falls linearly to zero over the shake and with distance: 0.2 s into a
                // 0.4 s shake it is 0.5.
                shake.m_NormalisedIntensityOverTime = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                shake.m_NormalisedIntensityOverDistance = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                shakes.Add(shake);
            }
            // The configs are stored in enum order.
            SceneFields.Set(cameraObject.AddComponent<CameraShaker>(), "m_CamShakes", shakes.ToArray());
        }

        static void BuildUI(Transform level)
        {
            GameObject ui = Child(level, "UI", Vector3.zero);
            // A single Canvas holds every panel; the panels are its children or grandchildren.
            ui.AddComponent<Canvas>();
            Transform canvas = ui.transform;

            // The pause button is the only panel built active on startup; every other panel starts
            // hidden.
            UIGroup pauseButton = Group<UIGroup>(canvas, "PauseButton", true);

            Hud hud = Group<Hud>(canvas, "Hud", false);
            // Each field gets a child panel named after it with "m_" removed, so "m_UIGroupTimer"
            // becomes "UIGroupTimer".
            SetGroups(hud, "m_UIGroupTimer", "m_UIGroupFinalWarningTimer", "m_UIGroupStarPickupDisplays", "m_UIGroupEndlessModeStarCount",
                "m_UIGroupFinalInjuryWarning", "m_UIGroup_Injuries", "m_UIGroup_HiddenPauseButton", "m_UIGroupEndlessModeNewStageReached",
                "m_UIGroupEndlessModeBeatBestHeight");
            SceneFields.Set(hud, "m_LevelStarRating", StarRating(hud.transform, "LevelStarRating"));
            SceneFields.Set(hud, "m_Prefab_StarIcon", StarIconPrefab());
            GameObject stageReached = Child(hud.transform, "EndlessModeNewStageReached", Vector3.zero);
            stageReached.AddComponent<Text>();
            // The Text, the Localize with its term, and the params manager share one object, so
            // the stage number fills the localized line.
            stageReached.AddComponent<Localize>().mTerm = "EndlessMode_StageReached";
            SceneFields.Set(hud, "m_ParamEndlessModeNewStageReached", stageReached.AddComponent<LocalizationParamsManager>());
            SceneFields.Set(hud, "m_ColorWarningText", Color.red);

            LevelObjective objective = Group<LevelObjective>(canvas, "LevelObjective", false);
            GameObject objectiveText = Child(objective.transform, "Objective", Vector3.zero);
            // The objective's Text, Localize and params manager share one object, as on the HUD.
            SceneFields.Set(objective, "m_TextObjective", objectiveText.AddComponent<Text>());
            SceneFields.Set(objective, "m_LocalizedObjective", objectiveText.AddComponent<Localize>());
            SceneFields.Set(objective, "m_ParamsManager", objectiveText.AddComponent<LocalizationParamsManager>());

            PauseMenu pause = Group<PauseMenu>(canvas, "PauseMenu", false);
            GameObject levelName = Child(pause.transform, "LevelName", Vector3.zero);
            SceneFields.Set(pause, "m_Text_LevelName", levelName.AddComponent<Text>());
            SceneFields.Set(pause, "m_LocalizeLevelName", levelName.AddComponent<Localize>());
            // The credits display prefab is cached, so the pause menu and both end-screen fields
            // get the same object.
            SceneFields.Set(pause, "m_Prefab_CreditsDisplay", CreditsDisplayPrefab());
            SceneFields.Set(pause, "m_LevelStarRating", StarRating(pause.transform, "LevelStarRating"));
            SetGroups(pause, "m_UIGroupDebugPauseMenu");
            // The listeners the scene gives the HUD's pause button and the pause menu's buttons (restart also closes it).
            pauseButton.gameObject.AddComponent<Button>().onClick.AddListener(() => pause.SetActiveState(true));
            Child(pause.transform, "ButtonResume", Vector3.zero).AddComponent<Button>().onClick.AddListener(() => pause.SetActiveState(false));
            Button restart = Child(pause.transform, "ButtonRestart", Vector3.zero).AddComponent<Button>();
            // Listeners run in the order added, so the level restarts before the menu closes.
            restart.onClick.AddListener(pause.RestartLevel);
            restart.onClick.AddListener(() => pause.SetActiveState(false));
            Child(pause.transform, "ButtonReturnToMenu", Vector3.zero).AddComponent<Button>().onClick.AddListener(pause.ReturnToMenu);

            FailMenu fail = Group<FailMenu>(canvas, "FailMenu", false);
            // The children are named after these fields with "m_" removed, such as
            // "UIGroup_Resurrect"; the reparenting below finds them by those names.
            SetGroups(fail, "m_UIGroup_Resurrect", "m_UIGroupRecoveryCountdown", "m_UIGroupRecoveryButton", "m_UIGroup_EndlessOnly",
                "m_UIGroup_ChallengeOnly", "m_UIGroup_NormalModeOnly");
            // The recovery countdown and button are inside the resurrect group, which FailMenu hides when no recovery is offered.
            foreach (string group in new[] { "UIGroupRecoveryCountdown", "UIGroupRecoveryButton" })
                fail.transform.Find(group).SetParent(fail.transform.Find("UIGroup_Resurrect"), false);

            EndLevelScreen end = Group<EndLevelScreen>(canvas, "EndLevelScreen", false);
            SceneFields.Set(end, "m_Prefab_LevelBonusLine", LevelBonusLinePrefab());
            SceneFields.Set(end, "m_Prefab_AdButtonEarnExtraCoins", AdButtonPrefab());
            SceneFields.Set(end, "m_Prefab_CreditsDisplayTotal", CreditsDisplayPrefab());
            SceneFields.Set(end, "m_Prefab_CreditsDisplayThisLevel", CreditsDisplayPrefab());
            // The end screen gets the same pause-button panel the HUD's pause listener sits on.
            SceneFields.Set(end, "m_PauseButtonGroup", pauseButton);
            SceneFields.Set(end, "m_LevelStarRating", StarRating(end.transform, "LevelStarRating"));
            SceneFields.Set(end, "m_ShowLevelCompleteTime", true);
            // A negative step, so each bonus line is placed 40 units below the one before it.
            SceneFields.Set(end, "m_DistBetweenLevelBonusLines", -40f);
            SetGroups(end, "m_EndScreenButtons", "m_UIGroupCreditsTillNextZoneUnlockMain", "m_UIGroupCreditsTillNextZoneUnlockHowMuch",
                "m_UIGroupCreditsTillNextZoneUnlockCanAffordAlready", "m_UIGroupHeightCimbed", "m_UIGroupRestartButton");

            Group<DebugHud>(canvas, "DebugHud", false);
        }

        // ---------------- prefabs (made once, kept across loads as prefab assets are) ----------------

        static StarIcon s_StarIcon;
        /// <summary>
        /// These caches are null until first use. Unity's null check also treats a destroyed object
        /// as null, so a destroyed prefab is rebuilt on the next call.
        /// </summary>
        static CreditsDisplay s_CreditsDisplay;
        static LevelBonusLine s_LevelBonusLine;
        static AdButton s_AdButton;

        static StarIcon StarIconPrefab()
        {
            // The star icon is shared by the HUD and by all three star ratings (HUD, pause menu,
            // end screen).
            if (s_StarIcon != null)
                return s_StarIcon;
            GameObject star = new GameObject("StarIcon", typeof(RectTransform));
            s_StarIcon = star.AddComponent<StarIcon>();
            SetGroups(s_StarIcon, "m_UIGroupStarEarned", "m_UIGroupStarGreyedOut");
            // Blanks are filled before the object is marked as a prefab, so every copy made from
            // it starts filled.
            FillAll(star);
            EngineLoop.MarkAsPrefab(star);
            return s_StarIcon;
        }

        static CreditsDisplay CreditsDisplayPrefab()
        {
            if (s_CreditsDisplay == null)
                s_CreditsDisplay = PrefabGroup<CreditsDisplay>("CreditsDisplay");
            return s_CreditsDisplay;
        }

        static LevelBonusLine LevelBonusLinePrefab()
        {
            if (s_LevelBonusLine == null)
                s_LevelBonusLine = PrefabGroup<LevelBonusLine>("LevelBonusLine");
            return s_LevelBonusLine;
        }

        static AdButton AdButtonPrefab()
        {
            if (s_AdButton == null)
                s_AdButton = PrefabGroup<AdButton>("AdButton", "m_UIGroupMultiplierOnCoins", "m_UIGroupAdditionalCoins");
            return s_AdButton;
        }

        static T PrefabGroup<T>(string name, params string[] groupFields) where T : UIGroup
        {
            // A null parent leaves the panel at the scene root, outside any canvas.
            T group = Group<T>(null, name, false);
            SetGroups(group, groupFields);
            FillAll(group.gameObject);
            EngineLoop.MarkAsPrefab(group.gameObject);
            return group;
        }

        // ---------------- helpers ----------------

        static GameObject Child(Transform parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            // With false, the parent's transform is not applied to the child's world position; the
            // local position is then set against the parent. For example, (0, -2) under the
            // helicopter at (-18, 40) gives (-18, 38).
            child.transform.SetParent(parent, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>A UI panel of type T on its own object (a RectTransform with a CanvasGroup), with the pop-in curve.</summary>
        static T Group<T>(Transform parent, string name, bool activeOnStartup) where T : UIGroup
        {
            GameObject panel = new GameObject(name, typeof(RectTransform));
            panel.transform.SetParent(parent, false);
            // The panel component is added before its fields are set, so the values below land on
            // the new component.
            T group = panel.AddComponent<T>();
            SceneFields.Set(group, "m_ActiveOnStartup", activeOnStartup);
            // The curve climbs past full to 1.15 at 0.7 of the way through, then settles at 1,
            // giving the pop-in overshoot.
            SceneFields.Set(group, "m_TransitionAnim", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1.15f), new Keyframe(1f, 1f)));
            return group;
        }

        /// <summary>Gives each named UIGroup field of the component a child panel of its own.</summary>
        static void SetGroups(Component owner, params string[] fields)
        {
            // Replace removes every "m_" in the name, not only the leading one; none of the field
            // names here contain a second one.
            foreach (string field in fields)
                SceneFields.Set(owner, field, Group<UIGroup>(owner.transform, field.Replace("m_", ""), false));
        }

        static LevelStarRating StarRating(Transform parent, string name)
        {
            LevelStarRating rating = Group<LevelStarRating>(parent, name, false);
            // Three anchors, one for each star, named StarAnchor1 to StarAnchor3.
            Transform[] anchors = new Transform[3];
            for (int i = 0; i < anchors.Length; i++)
                anchors[i] = Child(rating.transform, "StarAnchor" + (i + 1), Vector3.zero).transform;
            SceneFields.Set(rating, "m_StarPositionAnchors", anchors);
            SceneFields.Set(rating, "m_Prefab_StarIcon", StarIconPrefab());
            return rating;
        }

        /// <summary>The blanks a scene has for every engine-typed reference still unset, on every script under root.</summary>
        static void FillAll(GameObject root)
        {
            // Passing true includes inactive objects, and the search includes the root's own
            // scripts; this matters because most UI panels start inactive.
            foreach (MonoBehaviour script in root.GetComponentsInChildren<MonoBehaviour>(true))
                SceneFields.FillBlanks(script);
        }

        /// <summary>What OnMouseDown would be sent to: the 2D collider under the screen point on the z = 0 plane, seen
        /// through the main camera (Ignore Raycast objects excluded, as in Unity, and the triggers).</summary>
        public static GameObject MouseHit(Vector3 screenPoint)
        {
            Camera camera = Camera.main;
            if (camera == null)
                return null;
            // The depth is the camera's distance to the z = 0 plane, so a camera at z = -10 is
            // given a depth of 10 and the point lands on the plane.
            Vector3 world = camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, -camera.transform.position.z));
            // Only Ignore Raycast and trigger-layer colliders are removed, so unlike the grapple
            // rays this test can still hit the climber (10) and the flag (11).
            Collider2D hit = Physics2D.OverlapPoint(world, Physics2D.DefaultRaycastLayers & ~(1 << IgnoreRaycastLayer) & ~(1 << TriggerLayer));
            // Null when no collider covers the point, or when there is no main camera.
            return hit == null ? null : hit.gameObject;
        }
    }
}
