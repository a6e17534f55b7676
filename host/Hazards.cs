// Hazards and animals as a level scene holds them (issue 6): each maker builds one object the way its prefab is made
// (body, named collision children, particles, animator clips with their animation events) and sets its scene values.
// Build adds a few to some levels (TheStick, FreezingFalls, FieryCrack) so each can be tried in the host; tests use the
// makers too. Resting bodies start asleep; the animals stand on ledges of their own.
using UnityEngine;

namespace Host
{
    public static class Hazards
    {
        /// <summary>The layer kept out of grapple, cat-attack and explosion-blocking rays that the climber still touches: the
        /// level's trigger layer.</summary>
        public const int IgnoredLayer = LevelScene.TriggerLayer;
        /// <summary>The animals' own layer, which the cats' attack rays ignore.</summary>
        public const int AnimalLayer = 12;

        static ParticleSystem s_ParticlePrefab;

        /// <summary>Called by the level builder at its end: adds this level's hazards under levelRoot.</summary>
        public static void Build(string sceneName, Transform levelRoot)
        {
            switch (sceneName)
            {
                case "TheStick":
                    // A loose rock on the slab above the upper lip (hooked, it slides off onto the climber pulled in under the lip),
                    // dynamite on a shelf under the overhang whose blast sets off an avalanche, a goat on a ledge out to the left in the snow's
                    // path, two cats on ledges under the lip, and the manager that lets the nearest animals make idle sounds.
                    Collapser(levelRoot, new Vector2(-4.5f, 53.9f), true);
                    Explosive(levelRoot, new Vector2(-8.9f, 37.5f), true);
                    Box(levelRoot, "DynamiteShelf", new Vector2(-8.9f, 36.9f), new Vector2(0.6f, 0.2f), false, 0);   // a restart puts it back on it
                    Avalanche(levelRoot, new Vector2(-25f, 75f));
                    Goat(levelRoot, new Vector2(-34f, 20f), false);
                    MountainCat(levelRoot, new Vector2(-8.2f, 30.5f), false);
                    MountainCat(levelRoot, new Vector2(-14f, 27f), false).name = "MountainCat2";
                    new GameObject("AnimalManager", typeof(AnimalManager)).transform.SetParent(levelRoot, false);
                    break;
                case "FreezingFalls":
                    // An icicle under the overhang, a snow panel on the left face, and a waterfall down the left face under the lip, where a climber hanging there swings in.
                    IceCollapser(levelRoot, new Vector2(-8.4f, 36.2f));
                    CollapsingPanel(levelRoot, new Vector2(-7f, 16f));
                    Waterfall(levelRoot, new Vector2(-10f, 18f), new Vector2(4f, 36f));
                    break;
                case "FieryCrack":
                    // Lava on the floor right of the climber, a death zone in the crack of the left face, and an avalanche
                    // the level sends down every 20 to 25 seconds, with a snow flurry that its trigger stops.
                    LavaPatch(levelRoot, new Vector2(-13f, 0.25f), new Vector2(6f, 0.5f));
                    InstaDeathZone(levelRoot, new Vector2(-7.5f, 45f), new Vector2(2f, 2f));
                    TriggerSequencer(Avalanche(levelRoot, new Vector2(-25f, 75f)).gameObject, 20f, 25f);
                    TriggerSequencer(ParticleAction(levelRoot, new Vector2(0f, 30f)).gameObject, 8f, 8f);
                    LevelManager().m_LavaPatchHeatTransferRate = 600f;
                    break;
            }
        }

        // ---------------- the level's shared hazard settings ----------------

        /// <summary>The scene's LevelManager, with the hazard prefabs and the ignored layer in its ray masks.</summary>
        public static LevelManager LevelManager()
        {
            LevelManager manager = Object.FindObjectOfType<LevelManager>();
            if (manager.m_Prefab_CollapserRubbleParticles == null) manager.m_Prefab_CollapserRubbleParticles = ParticlePrefab();
            if (manager.m_Prefab_IceCollapserRubbleParticles == null) manager.m_Prefab_IceCollapserRubbleParticles = ParticlePrefab();
            if (manager.m_Prefab_CollapsingPanelRubbleParticles == null) manager.m_Prefab_CollapsingPanelRubbleParticles = ParticlePrefab();
            manager.m_LayersToIgnoreFromExplosionBlockingRaycast |= 1 << IgnoredLayer;
            manager.m_LayersToIgnoreFromCatAttackRaycast |= (1 << IgnoredLayer) | (1 << AnimalLayer);
            return manager;
        }

        /// <summary>A particle effect prefab (kept across scene loads, as prefabs are).</summary>
        public static ParticleSystem ParticlePrefab()
        {
            if (s_ParticlePrefab == null)
            {
                GameObject prefab = new GameObject("ParticlesPrefab", typeof(ParticleSystem));
                EngineLoop.MarkAsPrefab(prefab);
                s_ParticlePrefab = prefab.GetComponent<ParticleSystem>();
            }
            return s_ParticlePrefab;
        }

        // ---------------- physical objects ----------------

        /// <summary>A body with its "Collision_Main" box (and for destructibles a disabled "Collision_Dead" one, out of the
        /// rays) and a mesh.</summary>
        static GameObject Body(string name, Transform parent, Vector2 position, float mass, Vector2 size, bool destructible, int layer)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.AddComponent<Rigidbody2D>().mass = mass;
            Box(go.transform, "Collision_Main", Vector2.zero, size, false, layer);
            if (destructible)
                Box(go.transform, "Collision_Dead", Vector2.zero, size * 0.8f, false, IgnoredLayer).enabled = false;
            Child(go.transform, "Mesh", typeof(MeshFilter), typeof(MeshRenderer));
            return go;
        }

        static GameObject Child(Transform parent, string name, params System.Type[] components)
        {
            GameObject child = new GameObject(name, components);
            child.transform.SetParent(parent, false);
            return child;
        }

        static BoxCollider2D Box(Transform parent, string name, Vector2 offset, Vector2 size, bool trigger, int layer)
        {
            GameObject child = Child(parent, name);
            child.transform.localPosition = offset;
            child.layer = layer;
            BoxCollider2D box = child.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        static CircleCollider2D Circle(Transform parent, string name, float radius, int layer)
        {
            GameObject child = Child(parent, name);
            child.layer = layer;
            CircleCollider2D circle = child.AddComponent<CircleCollider2D>();
            circle.radius = radius;
            circle.isTrigger = true;
            return circle;
        }

        static RuntimeAnimatorController Clips(params AnimationClip[] clips)
        {
            return new RuntimeAnimatorController(clips);
        }

        static AnimationClip Clip(string name, float length, params object[] timesAndEvents)
        {
            AnimationClip clip = new AnimationClip(name, length);
            for (int i = 0; i < timesAndEvents.Length; i += 2)
                clip.AddEvent(new AnimationEvent { time = (float)timesAndEvents[i], functionName = (string)timesAndEvents[i + 1] });
            return clip;
        }

        /// <summary>A loose rock held by the face until triggered or grappled; animated, it breaks free over the clip and
        /// its animation event hands it to physics.</summary>
        public static Collapser Collapser(Transform parent, Vector2 position, bool animated)
        {
            LevelManager();
            GameObject go = Body("LooseRock", parent, position, 5f, new Vector2(1.5f, 1.5f), false, 0);
            go.GetComponent<Rigidbody2D>().isKinematic = true;
            Box(go.transform, "Collision_Trigger", Vector2.zero, new Vector2(1.8f, 1.8f), true, IgnoredLayer);
            if (animated)
                go.AddComponent<Animator>().runtimeAnimatorController =
                    Clips(Clip("Collapsing", 0.6f, 0.5f, "AnimTrig_SwitchControlToPhysics"), Clip("CollapsingLarge", 1f, 0.9f, "AnimTrig_SwitchControlToPhysics"), Clip("NoMotion", 1f));
            Collapser collapser = go.AddComponent<Collapser>();
            SceneFields.FillBlanks(collapser);
            go.AddComponent<Triggerable>();
            return collapser;
        }

        /// <summary>An icicle: a collapser whose Shatterable child breaks into fragments.</summary>
        public static IceCollapser IceCollapser(Transform parent, Vector2 position)
        {
            LevelManager();
            GameObject go = Body("Icicle", parent, position, 3f, new Vector2(0.8f, 2f), false, 0);
            go.GetComponent<Rigidbody2D>().isKinematic = true;
            Box(go.transform, "Collision_Trigger", Vector2.zero, new Vector2(1f, 2.2f), true, IgnoredLayer);
            Shatterable(go.transform, go.transform.Find("Mesh").GetComponent<Renderer>());
            IceCollapser ice = go.AddComponent<IceCollapser>();
            SceneFields.FillBlanks(ice);
            return ice;
        }

        static Shatterable Shatterable(Transform parent, Renderer intact)
        {
            GameObject go = Child(parent, "Shatterable");
            for (int i = 0; i < 3; i++)
                Child(go.transform, "Fragment" + i, typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody2D)).transform.localPosition = new Vector3(i - 1f, 0.3f * i, 0f);
            Shatterable shatterable = go.AddComponent<Shatterable>();
            SceneFields.Set(shatterable, "m_IntactRenderer", intact);
            return shatterable;
        }

        /// <summary>A snow panel on the background: its "Collapsing" clip shatters it and then finishes it.</summary>
        public static CollapsingPanel CollapsingPanel(Transform parent, Vector2 position)
        {
            LevelManager();
            GameObject go = new GameObject("SnowPanel");
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3(position.x, position.y, 1f);
            GameObject background = Child(go.transform, "Collision_Background3D");
            background.AddComponent<BoxCollider>().size = new Vector3(3f, 3f, 0.5f);
            GameObject mesh = Child(go.transform, "Mesh", typeof(MeshFilter), typeof(MeshRenderer));
            Shatterable(go.transform, mesh.GetComponent<Renderer>());
            go.AddComponent<Animator>().runtimeAnimatorController =
                Clips(Clip("Collapsing", 1.2f, 0.6f, "AnimTrig_BeginShattering", 1.2f, "AnimTrig_FinishedAnimation"), Clip("NoMotion", 1f));
            CollapsingPanel panel = go.AddComponent<CollapsingPanel>();
            go.AddComponent<Triggerable>();
            return panel;
        }

        /// <summary>Dynamite resting on the ground (asleep); its blast trigger is off until it explodes.</summary>
        public static Explosive Explosive(Transform parent, Vector2 position, bool causesAvalanche)
        {
            LevelManager();
            GameObject go = Body("Dynamite", parent, position, 1f, new Vector2(0.4f, 1f), true, 0);
            go.GetComponent<Rigidbody2D>().sleepMode = RigidbodySleepMode2D.StartAsleep;
            CircleCollider2D blast = Circle(go.transform, "BlastRadius", 8f, IgnoredLayer);
            blast.enabled = false;
            Explosive explosive = go.AddComponent<Explosive>();
            SceneFields.Set(explosive, "m_BlastProximityCollider", blast);
            SceneFields.Set(explosive, "m_MeshNormal", go.transform.Find("Mesh").gameObject);
            GameObject exploded = Child(go.transform, "MeshExploded", typeof(MeshFilter), typeof(MeshRenderer));
            exploded.GetComponent<MeshRenderer>().enabled = false;
            SceneFields.Set(explosive, "m_MeshExploded", exploded);
            SceneFields.Set(explosive, "m_ExplosionCentrePointMarker", Child(go.transform, "ExplosionCentre"));
            SceneFields.Set(explosive, "m_ExplosionForceOverDist", AnimationCurve.Linear(0f, 1f, 1f, 0.2f));
            SceneFields.Set(explosive, "m_ExplosionCausesAvalanche", causesAvalanche);
            SceneFields.FillBlanks(explosive);
            return explosive;
        }

        // ---------------- animals ----------------

        static GameObject AnimalBody(string name, Transform parent, Vector2 position, float mass, bool kinematic, out Collider2D attackZone)
        {
            GameObject go = Body(name, parent, position, mass, new Vector2(1.2f, 1f), true, AnimalLayer);
            go.GetComponent<Rigidbody2D>().isKinematic = kinematic;
            // The rock ledge it stands on, wide enough for its hops.
            Box(parent, name + "Ledge", position + new Vector2(0f, -0.75f), new Vector2(8f, 0.5f), false, 0);
            attackZone = Circle(go.transform, "AttackZone", 2f, IgnoredLayer);
            return go;
        }

        static void AnimalFields(Animal animal, Collider2D attackZone, string hopClip)
        {
            Animator animator = animal.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = Clips(new AnimationClip(hopClip, 1.2f));
            SceneFields.Set(animal, "m_Animator", animator);
            SceneFields.Set(animal, "m_AttackZoneTriggerCollider", attackZone);
            SceneFields.Set(animal, "m_ParticlePrefabDazed", ParticlePrefab());
            SceneFields.FillBlanks(animal);
        }

        /// <summary>A goat standing on a ledge; it kicks what comes into its attack zone.</summary>
        public static Goat Goat(Transform parent, Vector2 position, bool kinematic)
        {
            Collider2D attackZone;
            GameObject go = AnimalBody("Goat", parent, position, 30f, kinematic, out attackZone);
            Goat goat = go.AddComponent<Goat>();
            SceneFields.Set(goat, "m_Prefab_ParticleSystemKickImpact", ParticlePrefab());
            AnimalFields(goat, attackZone, "GoatAmature|Hop");
            return goat;
        }

        /// <summary>A mountain cat on a ledge: its attack zone (3 m) starts a pounce, its catch trigger (1 m, on during the
        /// pounce) captures the prey, held at one of its two attach points.</summary>
        public static MountainCat MountainCat(Transform parent, Vector2 position, bool kinematic)
        {
            LevelManager();
            Collider2D attackZone;
            GameObject go = AnimalBody("MountainCat", parent, position, 60f, kinematic, out attackZone);
            ((CircleCollider2D)attackZone).radius = 3f;
            CircleCollider2D catchZone = Circle(go.transform, "CatchZone", 1f, IgnoredLayer);
            catchZone.enabled = false;
            MountainCat cat = go.AddComponent<MountainCat>();
            SceneFields.Set(cat, "m_CatchTargetTriggerCollider", catchZone);
            SceneFields.Set(cat, "m_PreyAttachPosPlayer", Child(go.transform, "PreyAttachPosPlayer"));
            SceneFields.Set(cat, "m_PreyAttachPosNonPlayerObjects", Child(go.transform, "PreyAttachPosObjects"));
            SceneFields.Set(cat, "m_PounceStrengthOverDistance", AnimationCurve.Linear(0f, 0.3f, 1f, 1f));
            SceneFields.Set(cat, "m_MassOverTimeWhilstHangingOntoSwinger", AnimationCurve.Linear(0f, 1f, 1f, 3f));
            AnimalFields(cat, attackZone, "CatAmature|Hop");
            return cat;
        }

        // ---------------- areas and triggered effects ----------------

        static GameObject Area(string name, Transform parent, Vector2 position, Vector2 size)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.layer = IgnoredLayer;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = true;
            return go;
        }

        public static LavaPatch LavaPatch(Transform parent, Vector2 position, Vector2 size)
        {
            return Area("LavaPatch", parent, position, size).AddComponent<LavaPatch>();
        }

        public static InstaDeathZone InstaDeathZone(Transform parent, Vector2 position, Vector2 size)
        {
            GameObject go = Area("InstaDeathZone", parent, position, size);
            go.AddComponent<MeshRenderer>();
            return go.AddComponent<InstaDeathZone>();
        }

        public static Waterfall Waterfall(Transform parent, Vector2 position, Vector2 size)
        {
            Waterfall waterfall = Area("Waterfall", parent, position, size).AddComponent<Waterfall>();
            SceneFields.FillBlanks(waterfall);
            return waterfall;
        }

        /// <summary>A background avalanche that follows the camera while it runs, triggered by its Triggerable and, when
        /// the level has explosives that cause avalanches, by the DisasterManager beside it.</summary>
        public static Avalanche Avalanche(Transform parent, Vector2 position)
        {
            GameObject go = new GameObject("Avalanche");
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            go.AddComponent<CameraFollower>();
            Avalanche avalanche = go.AddComponent<Avalanche>();
            // The snow pours down from it and pushes what it hits.
            GameObject snow = Child(go.transform, "AvalancheMainParticles", typeof(ParticleSystem));
            snow.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            ParticleSystem particles = snow.GetComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.startSpeed = 20f;
            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 100f;
            ParticleSystem.CollisionModule collision = particles.collision;
            collision.enabled = true;
            collision.colliderForce = 1000f;
            SceneFields.Set(avalanche, "m_AvalancheMainParticles", particles);
            SceneFields.FillBlanks(avalanche);
            go.AddComponent<Triggerable>();
            DisasterManager disaster = go.AddComponent<DisasterManager>();
            // One explosion is disruption enough on these levels.
            SceneFields.Set(disaster, "m_DisruptionValueExplosion", 120f);
            return avalanche;
        }

        /// <summary>Snow blowing from the start of the climb until its trigger stops it.</summary>
        public static ParticleAction ParticleAction(Transform parent, Vector2 position)
        {
            GameObject go = new GameObject("SnowFlurry", typeof(ParticleSystem));
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            ParticleAction action = go.AddComponent<ParticleAction>();
            go.AddComponent<Triggerable>();
            return action;
        }

        /// <summary>Triggers the object's Triggerable every minDelay to maxDelay seconds from the start.</summary>
        public static TriggerSequencer TriggerSequencer(GameObject go, float minDelay, float maxDelay)
        {
            TriggerSequencer sequencer = go.AddComponent<TriggerSequencer>();
            SceneFields.Set(sequencer, "m_DelayBetweenTriggersMin", minDelay);
            SceneFields.Set(sequencer, "m_DelayBetweenTriggersMax", maxDelay);
            return sequencer;
        }
    }
}
