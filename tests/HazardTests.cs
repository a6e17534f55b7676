using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 6: hazards and animals acting on the climber in the host's level scene (host/LevelScene.cs with host/Hazards.cs).
public class HazardTests
{
    /// <summary>Boots, loads the level (with extra objects added to its scene if given) and waits for ReadyToStart.</summary>
    static PlayerController Level(string level, Action extra = null)
    {
        TestGame.Boot();
        if (extra != null)
            EngineLoop.RegisterSceneBuilder(level, () => { Host.LevelScene.Build(level); extra(); });
        P_GameManager.instance.LoadNormalGameLevel(level, false);
        EngineLoop.Advance(8f);
        Assert.Equal(GameState.ReadyToStart, LevelManager.instance.m_GameState);
        return UnityEngine.Object.FindObjectOfType<PlayerController>();
    }

    static void Tap(Vector3 world)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        Host.Program.Run("tap " + screen.x + " " + screen.y);
    }

    /// <summary>Starts the climb with a hook onto the left face, then holds the climber still at a point.</summary>
    static void ClimbThenHold(PlayerController player, Vector2 at)
    {
        Tap(new Vector3(-6.5f, 12f, 0f));
        Assert.Equal(GameState.Normal, LevelManager.instance.m_GameState);
        Assert.True(Until(() => player.m_Grapple.m_GrappleAttached, 2f));
        player.DisconnectFromGrapple();
        Hold(player, at);
    }

    static void Hold(PhysicalObject thing, Vector2 at)
    {
        thing.m_RigidBody.isKinematic = true;
        thing.m_RigidBody.velocity = Vector2.zero;
        thing.m_RigidBody.position = at;
    }

    /// <summary>Drops the thing onto the floor below it at about the given speed; the physics reports the impact.</summary>
    static void Hit(PhysicalObject thing, float speed)
    {
        thing.m_RigidBody.isKinematic = false;
        thing.m_RigidBody.position = new Vector2(thing.m_RigidBody.position.x, 1.4f);
        thing.m_RigidBody.velocity = new Vector2(0f, -speed);
        EngineLoop.Advance(0.3f);
    }

    static bool Killed(string cause)
    {
        return Debug.History.Any(l => l.Contains("Player killed, cause of death: " + cause))
            && UnityEngine.Object.FindObjectOfType<FailMenu>().m_GroupActive;
    }

    /// <summary>Runs frames until the condition holds (at most the given seconds); false if it never did.</summary>
    static bool Until(Func<bool> condition, float seconds)
    {
        for (float t = 0f; t < seconds; t += EngineLoop.FrameDeltaTime)
        {
            if (condition())
                return true;
            EngineLoop.Step();
        }
        return condition();
    }

    /// <summary>Runs frames until the next one holds a physics step, so what is set next is seen by that step.</summary>
    static void BeforePhysicsStep()
    {
        while (Time.fixedTime + Time.fixedDeltaTime > Time.time + EngineLoop.FrameDeltaTime + 1e-6f)
            EngineLoop.Step();
    }

    /// <summary>A few frames, so at least one physics step runs.</summary>
    static void Physics() { EngineLoop.Advance(0.04f); }

    static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    [Fact]
    public void Collapser_GrappledBreaksFreeFallsAndIsBackOnRestart()
    {
        Level("TheStick");
        Collapser rock = Find<Collapser>();
        Vector3 start = rock.transform.position;
        Tap(start);
        // The hook reaches it: it plays its break-free clip, still held by the face.
        Assert.True(Until(() => rock.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Collapsing"), 1f));
        Assert.True(rock.m_RigidBody.isKinematic);
        Transform hook = Find<GrappleHook>().transform;
        Assert.Equal(1f, Quaternion.Dot(hook.rotation, hook.rotation), 3);   // the hook on the rock keeps a rotation
        EngineLoop.Advance(1f);   // the clip's event hands it to physics, and the rope pulls it off the face
        Assert.False(rock.m_RigidBody.isKinematic);
        Assert.True(rock.IsCurrentlyInMotion());
        Assert.True(Vector3.Distance(rock.transform.position, start) > 1f);

        Host.Program.Run("key R");
        Assert.Equal(start, rock.transform.position);
        Assert.True(rock.m_RigidBody.isKinematic);
        Assert.False(rock.IsCurrentlyInMotion());
        Assert.True(rock.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("NoMotion"));
        Assert.Equal(1f, Quaternion.Dot(hook.rotation, hook.rotation), 3);   // and back on the climber
    }

    [Fact]
    public void FallingRock_LandsWithItsImpactCrushesWhatIsPinnedAndKillsWhatItHitsHard()
    {
        PlayerController player = Level("TheStick");
        Collapser rock = Find<Collapser>();
        rock.PerformTriggeredAction();
        Assert.True(Until(() => rock.transform.position.y < 35f && rock.m_RigidBody.velocity.y > -1f, 8f));   // slid off the slabs and landed below
        Assert.Contains(FMOD.Studio.EventInstance.Created, e => e.path == "event:/FX/Enviro/RockHitsGround");
        var shakes = (CameraShaker.CamShakeConfig[])typeof(CameraShaker).GetField("m_CamShakes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(CameraShaker.instance);
        Assert.True(shakes.Single(c => c.m_ShakeType == ShakeType.LargeObjectHitGround).m_IsShakeRunning);

        // Crushed: hooked from the start, the rock slides off the upper lip onto the climber the rope pulls in under it.
        Host.Program.Run("key R");
        Tap(rock.transform.position);
        Assert.True(Until(() => !player.m_Alive, 4f));
        Assert.True(Killed("Crushed"));

        // Hit hard: after a restart, a fast rock reaches the climber held in mid-air; the speed it gives it within three
        // steps kills it.
        Host.Program.Run("key R");
        ClimbThenHold(player, new Vector2(-20f, 10f));
        player.m_RigidBody.isKinematic = false;
        rock.PerformTriggeredAction();
        EngineLoop.Advance(0.6f);
        rock.m_RigidBody.position = new Vector2(-20f, 14.6f);
        rock.m_RigidBody.velocity = new Vector2(0f, -30f);
        Assert.True(Until(() => !player.m_Alive, 1f));
        Assert.True(Killed("HitHardByObject"));
    }

    [Fact]
    public void GiantBoulder_SettledDoesNotKillTheClimberWalkingIntoIt()
    {
        Collapser boulder = null;
        PlayerController player = Level("TheStick", () =>
        {
            boulder = Host.Hazards.Collapser(null, new Vector2(-20f, 0.75f), false);
            SceneFields.Set(boulder, "m_IsGiantScaryBoulderOfDeath", true);
        });
        boulder.PerformTriggeredAction();
        Assert.True(Until(() => !boulder.IsCurrentlyInMotion(), 3f));   // on the floor, still
        ClimbThenHold(player, new Vector2(-21.5f, 0.6f));
        player.m_RigidBody.isKinematic = false;
        player.m_RigidBody.velocity = new Vector2(2f, 0f);   // on the floor, against the boulder: touching two objects
        EngineLoop.Advance(1f);
        Assert.True(player.m_Alive);
    }

    [Fact]
    public void IceAndSnowPanel_ShatterAndAreWholeAgainOnRestart()
    {
        Level("FreezingFalls");
        CollapsingPanel panel = Find<CollapsingPanel>();
        IceCollapser ice = Find<IceCollapser>();
        panel.GetComponent<Triggerable>().AttemptToTrigger();
        ice.PerformTriggeredAction();
        EngineLoop.Advance(1.3f);   // the panel's clip: shatter at 0.6 s, finished at 1.2 s
        Assert.True(Until(() => ice.m_Shattered, 2f));   // the icicle fell onto the slope below, faster than 8.5

        Assert.True(panel.m_Shattered);
        Assert.False(panel.transform.Find("Collision_Background3D").GetComponent<Collider>().enabled);
        Assert.True(ice.m_Shattered);
        Assert.False(ice.transform.Find("Collision_Main").GetComponent<Collider2D>().enabled);
        Shatterable[] pieces = UnityEngine.Object.FindObjectsOfType<Shatterable>();
        Assert.All(pieces, s => Assert.True(s.m_Shattered));

        Host.Program.Run("key R");
        Assert.False(panel.m_Shattered);
        Assert.True(panel.transform.Find("Collision_Background3D").GetComponent<Collider>().enabled);
        Assert.False(ice.m_Shattered);
        Assert.True(ice.transform.Find("Collision_Main").GetComponent<Collider2D>().enabled);
        Assert.All(pieces, s => Assert.False(s.m_Shattered));
    }

    [Fact]
    public void Explosive_FuseThenBlastKillsPushesChainsShattersAndStartsTheAvalanche()
    {
        Explosive dynamite = null, second = null;
        IceCollapser ice = null;
        Collapser rock = null;
        Goat near = null, shielded = null;
        Level("TheStick", () =>
        {
            dynamite = Host.Hazards.Explosive(null, new Vector2(-14f, 0.5f), true);
            ObjectShaker fuseShake = dynamite.transform.Find("Mesh").gameObject.AddComponent<ObjectShaker>();
            SceneFields.Set(fuseShake, "m_ShakePosition", true);
            SceneFields.Set(fuseShake, "m_UseOnlyPositiveValuesForPosition", true);
            SceneFields.Set(fuseShake, "m_NormalisedIntensityOverTime", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            second = Host.Hazards.Explosive(null, new Vector2(-16f, 0.5f), false);
            ice = Host.Hazards.IceCollapser(null, new Vector2(-19.5f, 1f));
            rock = Host.Hazards.Collapser(null, new Vector2(-9.5f, 1.5f), false);
            near = Host.Hazards.Goat(null, new Vector2(-11f, 0.6f), true);
            shielded = Host.Hazards.Goat(null, new Vector2(-13f, -2f), true);   // inside the floor: solid ground between
        });
        Assert.Equal(BehaviourState.Idle, near.m_Behaviour);
        Avalanche avalanche = Find<Avalanche>();

        dynamite.PerformTriggeredAction();
        EngineLoop.Advance(1.9f);
        Assert.True(dynamite.m_Alive);   // the fuse burns for 2 s
        EngineLoop.Advance(0.6f);
        Assert.False(dynamite.m_Alive);
        Assert.Equal(Vector3.zero, dynamite.transform.Find("Mesh").localPosition);   // the fuse's shake ended where it began
        Assert.False(second.m_Alive);    // inside 4 units: killed, so it explodes too
        Assert.False(near.m_Alive);
        Assert.True(shielded.m_Alive);
        Assert.False(rock.m_RigidBody.isKinematic);   // set loose,
        Assert.True(rock.transform.position.x > -9.45f);   // and pushed away from the blast
        Assert.True(ice.m_Shattered);
        Assert.True(avalanche.m_AvalancheActive);
        Assert.True(avalanche.GetComponent<CameraFollower>().m_Following);

        Host.Program.Run("key R");
        Assert.True(dynamite.m_Alive && second.m_Alive && near.m_Alive && !ice.m_Shattered && rock.m_RigidBody.isKinematic);
        Assert.False(avalanche.m_AvalancheActive);
        Assert.False(avalanche.GetComponent<CameraFollower>().m_Following);
    }

    [Fact]
    public void Avalanche_SnowKnocksTheHangingClimberOffTheRopeAndKillsAnAnimalInItsWay()
    {
        PlayerController player = Level("TheStick");
        Goat goat = Find<Goat>();   // the level's goat, out to the left in the snow's path
        Avalanche avalanche = Find<Avalanche>();
        Vector3 start = avalanche.transform.position;
        Tap(new Vector3(-9f, 40.5f, 0f));   // hangs under the lip
        EngineLoop.Advance(3f);
        Assert.True(player.m_Grapple.m_GrappleAttached);
        int impacts = LevelManager.instance.m_PlayerNumCollisionImpacts;
        avalanche.GetComponent<Triggerable>().AttemptToTrigger();
        Assert.True(Until(() => !player.m_Grapple.m_GrappleAttached, 6f));
        Assert.True(LevelManager.instance.m_PlayerNumCollisionImpacts > impacts);
        Assert.True(Until(() => goat.m_Behaviour == BehaviourState.Dead, 6f));
        Assert.NotEqual(start, avalanche.transform.position);   // keeps its place in view as the camera follows the climber

        EngineLoop.Advance(4f);
        Assert.False(avalanche.m_AvalancheActive);
        Assert.False(avalanche.GetComponent<CameraFollower>().m_Following);
    }

    [Fact]
    public void InjuryChallenge_FailsOnceTheSnowHitsPassItsLimit()
    {
        TestGame.Boot();
        EngineLoop.Advance(4f);
        Host.Program.Run("press DebugMenu UnlockAllLevels");
        Host.Program.Run("press UILevelLauncher LoadLevel FieryCrack");
        EngineLoop.Advance(9f);
        Assert.Equal(ChallengeType.Injury, ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType);
        Tap(new Vector3(-9f, 40.5f, 0f));
        Assert.True(Until(() => ChallengeManager.instance.m_FailedChallenge, 30f));   // the timed avalanche hits the hanging climber
        Assert.True(LevelManager.instance.m_PlayerNumCollisionImpacts >= ChallengeManager.instance.m_CurrentChallenge.m_MaxInjuries);
        Assert.True(Killed("ChallengeFailed"));
        Assert.Equal("Too many injuries", GameObject.Find("FailMenu/m_TextChallengeFailReason").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void Challenge_ALevelMissingFromTheDataHasNoneAndCollisionsGoOn()
    {
        Level("TheStick", () => P_GameManager.instance.m_GameData.m_LevelDataDict.Remove("TheStick"));
        Assert.Equal(ChallengeType.None, ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType);
        Tap(new Vector3(-9f, 40.5f, 0f));   // hangs under the lip, where the snow hits it
        EngineLoop.Advance(3f);
        Find<Avalanche>().GetComponent<Triggerable>().AttemptToTrigger();
        Assert.True(Until(() => LevelManager.instance.m_PlayerNumCollisionImpacts > 0, 6f));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void Lava_HeatsUpWhileInsideCoolsDownAfterLeavingAndKillsAtTheLimit()
    {
        PlayerController player = Level("FieryCrack");
        ClimbThenHold(player, new Vector2(-13f, 0.5f));
        EngineLoop.Advance(0.2f);
        float hot = player.m_Temperature;
        Assert.True(hot > 100f && hot < 500f);   // 600 a second, added each frame as that times the fixed step
        ParticleSystem sizzle = player.transform.Find("m_ParticlePrefabSizzling(Clone)").GetComponent<ParticleSystem>();
        Assert.Equal(10f * (hot / 500f * 0.7f + 0.3f), sizzle.emission.rateOverTime.constant, 0.5f);   // its emission follows the heat
        Hold(player, new Vector2(-13f, 6f));
        EngineLoop.Advance(0.4f);
        Assert.True(player.m_Temperature >= hot);   // no cooling for 0.5 s after the last heat
        EngineLoop.Advance(0.5f);
        Assert.True(player.m_Temperature < hot - 50f);   // then 200 degrees a second
        Assert.True(player.m_Alive);

        Hold(player, new Vector2(-13f, 0.5f));
        EngineLoop.Advance(1f);
        Assert.True(Killed("ExceededMaxTemperature"));
        Host.Program.Run("key R");
        Assert.Equal(0f, player.m_Temperature);
    }

    [Fact]
    public void SurfaceImpacts_InjureThenDazeThenKillWhenDazedOrOutrightWhenHardEnough()
    {
        Level("TheStick");
        Goat goat = Find<Goat>();
        Assert.True(Until(() => goat.m_Behaviour == BehaviourState.Idle, 3f));
        float ground = goat.transform.position.y;
        Assert.True(Until(() => goat.transform.position.y > ground + 2f, 8f));   // its hop lifts it off its ledge
        Assert.True(Until(() => goat.m_Behaviour == BehaviourState.Idle, 3f));   // and it lands on it again
        int landings = FMOD.Studio.EventInstance.Created.Count(e => e.path == "event:/FX/Goat/Kicked");
        Func<int> grunts = () => FMOD.Studio.EventInstance.Created.Count(e => e.path == "event:/FX/Goat/Kicked") - landings;
        Hit(goat, 5f);
        Assert.Equal(0, grunts());
        Hit(goat, 12f);   // above 10: an injury
        Assert.Equal(1, grunts());
        Assert.Equal(BehaviourState.Idle, goat.m_Behaviour);
        Hit(goat, 30f);   // above 27: dazed (and injured)
        Assert.Equal(BehaviourState.Dazed, goat.m_Behaviour);
        Hit(goat, 30f);   // hard again while dazed
        Assert.False(goat.m_Alive);
        Assert.Equal(BehaviourState.Dead, goat.m_Behaviour);

        // After a restart, above 50 kills outright what stands on the ground.
        Host.Program.Run("key R");
        Assert.Equal(BehaviourState.Idle, goat.m_Behaviour);
        Hit(goat, 55f);
        Assert.False(goat.m_Alive);
    }

    [Fact]
    public void DeathZoneWaterfallAndBounds_KillOrPushAsTheirCodeSays()
    {
        PlayerController player = Level("FieryCrack");
        ClimbThenHold(player, new Vector2(-7.5f, 45f));
        Physics();
        Assert.True(Killed("DeathZone"));

        Host.Program.Run("key R");
        Debug.History.Clear();
        ClimbThenHold(player, new Vector2(-20f, 20f));
        Hold(player, new Vector2(-20f, -40f));   // below the level's bounds
        Physics();
        Assert.True(Killed("OutOfLevelBounds"));

        // A hook under the lip swings the climber into the level's waterfall: no rope inside the water, pulled down.
        player = Level("FreezingFalls");
        Tap(new Vector3(-9f, 40.5f, 0f));
        Assert.True(Until(() => player.m_Grapple.m_GrappleAttached, 0.5f));
        Assert.True(Until(() => !player.m_Grapple.m_GrappleAttached, 2f));
        EngineLoop.Advance(0.3f);
        Assert.True(player.m_RigidBody.velocity.y < -10f);   // toward 20 a second, more than a fall gets to here
    }

    [Fact]
    public void Goat_KicksTheClimberAwayThenGoesBackToIdle()
    {
        PlayerController player = Level("TheStick");
        Goat goat = Find<Goat>();
        Assert.True(Until(() => goat.m_Behaviour == BehaviourState.Idle, 3f));
        ClimbThenHold(player, goat.m_RigidBody.position + new Vector2(-1.5f, 0f));
        player.m_RigidBody.isKinematic = false;
        int impacts = LevelManager.instance.m_PlayerNumCollisionImpacts;
        Physics();
        Assert.Equal(BehaviourState.Attacking, goat.m_Behaviour);
        EngineLoop.Advance(0.1f);
        Assert.True(player.m_RigidBody.velocity.x < -5f);   // kicked away from the goat
        Assert.Equal(BehaviourState.FlyingFromImpact, player.m_Behaviour);
        Assert.Equal(impacts + 1, LevelManager.instance.m_PlayerNumCollisionImpacts);

        // Kicked into the face: dazed, then a second hard hit while dazed kills.
        Hit(player, 30f);
        Assert.Equal(BehaviourState.Dazed, player.m_Behaviour);
        Hit(player, 30f);
        Assert.True(Killed("HitSurfaceHardWhenDazed"));
        EngineLoop.Advance(1.5f);
        Assert.Equal(BehaviourState.Idle, goat.m_Behaviour);
    }

    [Fact]
    public void MountainCat_CatchesIsRobbedByAnotherAndIsEscapedWithTheGrapple()
    {
        PlayerController player = Level("TheStick");
        MountainCat first = GameObject.Find("MountainCat").GetComponent<MountainCat>(), second = GameObject.Find("MountainCat2").GetComponent<MountainCat>();
        Tap(new Vector3(-9f, 40.5f, 0f));   // hangs under the lip, out of the cats' reach
        EngineLoop.Advance(5f);
        Assert.Equal(BehaviourState.Idle, first.m_Behaviour);

        // Let go: the first cat pounces on the climber falling past its ledge and carries it off.
        Host.Program.Run("key Q");
        Assert.True(Until(() => player.m_AnimalThatHasCaughtMe == first, 2f));
        Assert.Equal(BehaviourState.CapturingPrey, first.m_Behaviour);
        Assert.Equal(BehaviourState.CaughtByAnimal, player.m_Behaviour);

        // It flies with its prey into the second one's reach, which steals it.
        Assert.True(Until(() => player.m_AnimalThatHasCaughtMe == second, 2f));
        Assert.Equal(BehaviourState.CapturingPrey, second.m_Behaviour);
        Assert.NotEqual(BehaviourState.CapturingPrey, first.m_Behaviour);

        // Hooking the mountain while caught: the cat lets go of its prey and hangs on to the swinging climber.
        Tap(new Vector3(-3f, 24f, 0f));
        EngineLoop.Advance(0.5f);
        Assert.Equal(BehaviourState.HangingOntoSwinger, second.m_Behaviour);
        Assert.Equal(BehaviourState.CaughtByAnimalAndSwinging, player.m_Behaviour);
        Assert.Null(second.m_CapturedPrey);
        Assert.False(player.m_CaughtByAnimal);
    }

    [Fact]
    public void MountainCat_KillsTheCaughtClimberLeftAloneOnceItStopsOnTheGround()
    {
        Level("TheStick");
        Tap(new Vector3(-9f, 40.5f, 0f));
        EngineLoop.Advance(5f);
        // Let go and left alone: the cat holding the climber lands with it, stops and kills it.
        Host.Program.Run("key Q");
        Assert.True(Until(() => Killed("PouncedOnByCat"), 6f));
        PlayerController player = Find<PlayerController>();
        Assert.Equal("Collision_Main", player.m_ActiveCollider.name);   // it keeps the main collider, still on
        Assert.True(player.m_ActiveCollider.enabled);
    }

    [Fact]
    public void MountainCat_BlockedByRootGeometryPouncesOnceTheWayIsClear()
    {
        GameObject wall = null;
        PlayerController player = Level("TheStick", () =>
        {
            wall = new GameObject("Wall");   // plain level geometry, a root object
            wall.transform.position = new Vector3(-8.85f, 31.5f, 0f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
        });
        MountainCat cat = GameObject.Find("MountainCat").GetComponent<MountainCat>();
        Assert.True(Until(() => cat.m_Behaviour == BehaviourState.Idle, 3f));
        ClimbThenHold(player, new Vector2(-9.5f, 32.5f));   // in the cat's reach, the wall in the line between them
        Physics();
        Assert.True(TestGame.Logged("but raycast blocked by Wall"));
        Assert.Equal(BehaviourState.Idle, cat.m_Behaviour);
        wall.SetActive(false);
        Assert.True(Until(() => cat.m_Behaviour != BehaviourState.Idle, 1f));   // re-tested, it pounces
    }

    [Fact]
    public void TimedTriggers_ReachTheirTargets()
    {
        Level("FieryCrack");
        ParticleSystem flurry = Find<ParticleAction>().GetComponent<ParticleSystem>();
        Avalanche avalanche = Find<Avalanche>();
        Assert.True(flurry.isPlaying);   // from the end of the start sequence
        EngineLoop.Advance(8f);   // its sequencer triggers it 8 s after the start
        Assert.False(flurry.isPlaying);
        Assert.False(avalanche.m_AvalancheActive);
        Assert.True(Until(() => avalanche.m_AvalancheActive, 20f));   // the avalanche's 20 to 25 s after the start
        Assert.InRange(Time.time, 20f, 26.5f);
    }
}
