using System.Collections;
using FMOD.Studio;
using UnityEngine;

public class MountainCat : Animal
{
    // to remember where to reset to when the prey is spat out
    // and when the prey of the cat keeps the original parent
    private Transform m_PreysOriginalParentTransform;

    // so can kill the cat after too long
    private float m_TimeStartedPouncing;

    // when cat grabs something hangs onto it then hw want to stop hangingOnto it, we reset it's layer.
    // Currently this is only used when the cat hangs onto something - we could use this When the cat pounces
    // on something and then kills it quickly.
    private int m_CollisionOriginalLayer;

    // to avoid multiple kill warning anims starting
    private bool m_StartedKillWarningAnim;

    // the trigger collider, we want to disable it most the time to just act as a normal animal
    [SerializeField] protected Collider2D m_CatchTargetTriggerCollider;

    [SerializeField] protected GameObject m_PreyAttachPosPlayer;
    [SerializeField] protected GameObject m_PreyAttachPosNonPlayerObjects;

    public PhysicalObject m_CapturedPrey { get; protected set; }

    // stats
    [SerializeField] private float m_MaxLengthOfPounceBeforeFall = 2.0f;
    [SerializeField] private float m_TimeToDealWithCapturedPrey = 1.5f;

    [SerializeField] private float m_DelayBeforePounceStarts = 0.02f;

    // want a delay after capturing the prey before it checks it it hits ground, or it might immediately
    // kill the prey again
    [SerializeField] private float m_DelayBeforeCaughtPreyChecksGroundContact = 0.2f;

    // to let cat land and not immediately quit out of the pounce because it's still touching the ground
    [SerializeField] private float m_DelayBeforePounceChecksForHittingSurface = 0.2f;

    // delay to return to hunting after pounce fails to grab the player (the cat seemed to get
    // stuck trying to pick you up over ledges so this helps if it's stuck just repeating this
    // behaviour over and over)
    [SerializeField] private float m_DelayOnReturnToHuntingAfterLosingPrey = 2.0f;

    // delay before releasing prey after getting kicked by character
    [SerializeField] private float m_DelayOnReleasingPreyAfterReceivingImpulse = 0.6f;

    // don't want to start falling down before he's actually let go
    [SerializeField] private float m_DelayOnReleasingPreyDuringLongPounce = 0.2f;

    // want a delay after killing the prey before releasing it so that the death anim can play
    [SerializeField] private float m_DelayOnReleasingPreyAfterDying = 0.3f;

    // how long the cat will hang onto the grappling object to kill it
    [SerializeField] private float m_MaxTimeHangOntoSwingerBeforeKill = 12.0f;

    // by reducing the time on this we can start the cat biting harder in the struggling anim so
    // cat biting gets more intense near the end of struggling
    [SerializeField] private float m_MaxTimeHangOntoSwingerBeforeStartKillWarningAnim = 9.2f;

    // to try to have the cat spat the prey out so it doesn't land on top of the cat and mess up
    // the cats collider (the player can get stuck under the cat). May remove now we stop the player pressing
    // up when the cat is dealing with thing
    [SerializeField] private float m_ForceToSpitOutPreyAt = 250.0f;

    // needed to stop the transform getting all messed up
    [SerializeField] private float m_AngularVelocityForSpittingOutPrey = 300.0f;

    // the torque to apply to the catch prey object when dealing with it on release so it doesn't
    // like fall with a straight back
    [SerializeField] private float m_TorqueOnPouncing = 20.0f;

    // torque when falling off a pounce after the pounce times out (target hasn't been caught)
    [SerializeField] private float m_TorqueOnFallingFromPouncing = 100.0f;

    // to stop pouncing straight downwards, so the predicted velocity is still used to start the pounce,
    // but the cat doesn't try to pounce straight down
    [SerializeField] private float m_MinimumYVelocityCanPounceAt = 0.02f;

    // so when player is facing backwards the cat can add in the ledge speed improvement of
    // the player to get a better idea for the pounce direction, otherwise the cat will normally
    // be pouncing from behind the player (we need this predicted velocity with braid, as the distance
    // is extreme
    [SerializeField] private float m_FractionOfTargetVelocityToUseForPrediction = 0.4f;

    // the strength to pounce with when the player isn't too close to the cat, may have to be
    // a curve if we need the strength to be different for different ranges
    [SerializeField] private float m_PounceStrengthMax = 600.0f;

    // the distance from the prey that the pounce will be at max strength
    [SerializeField] private float m_DistToTargetWherePounceStrengthIsMax = 4.0f;
    [SerializeField] private AnimationCurve m_PounceStrengthOverDistance;

    [SerializeField] private float m_SpeedLossRequiredToShakeOffCat = 13.0f;

    // mass of the cat when the grapple (monkey) is pulling it down over time, the mass of the prey
    // doesn't increaase so the combined mass of the assembly at the highest part of the animation curve would
    // obviously be higher than the current cat mass
    [SerializeField] private AnimationCurve m_MassOverTimeWhilstHangingOntoSwinger;

    protected override void Awake()
    {
        base.Awake();

        // make sure we've setup the references
        Util.WarnIfObjectNull(() => m_CatchTargetTriggerCollider);
        Util.WarnIfObjectNull(() => m_PreyAttachPosPlayer);
        Util.WarnIfObjectNull(() => m_PreyAttachPosNonPlayerObjects);

        // get any variables
        m_CollisionOriginalLayer = m_ColliderMain.gameObject.layer;

        // sounds
        m_SoundEventNameIdle = "event:/FX/Cat/Idle";
        m_SoundEventNameDazed = "event:/FX/Cat/Dazed";
        m_SoundEventNameFalling = "event:/FX/Cat/Falls";
        m_SoundEventNameDies = "event:/FX/Cat/Dies";
        m_SoundEventNameGrappled = "event:/FX/Cat/Grappled";
        m_SoundEventNameBurnt = "event:/FX/Cat/Burnt";
        m_SoundEventNameKicked = "event:/FX/Cat/Kicked";
        m_SoundEventNameGetBackUp = "event:/FX/Cat/GetBackUpright";
        m_SoundEventNameFallsOutLevel = "event:/FX/Cat/FallOutLevel";
        m_SoundNameCollisionImpactGrunt = "event:/FX/Cat/Kicked";
    }

    // Note: can still return false for trigger calls if we're not ready to hunt prey
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Set true only when a candidate was rejected for a reason that may pass on a later test;
        // a pounce that starts leaves the attack zone disabled instead.
        bool reEnableTriggerCollider = false;	// if false, the trigger collider was disabled because the thing that triggered was
        switch (m_Behaviour)                    // valid, and then we rerun the collision code.  We don't want to do this if returning
        {                                       // to hunting after trying to pounce and failing / getting a valid target to attack
            case BehaviourState.Idle :
                switch (other.name)
                {
                    case "Collision_Main":
                    case "Collision_Dead":
                        PhysicalObject testForPreyObject = GetTargetIfValid(other.transform.parent.gameObject);
                        if (testForPreyObject != null)
                        {
                            // in edge cases we sometimes target things not in a direct line because
                            // the raycast finding the targets in the trigger is from close range,
                            // to avoid never leaving the animal capture state etc we do a retroactive
                            // check to see if can hit the target for a pounce.  You may still sometimes
                            // see the cat trying to pounce on stuff but failing because of its fairly small
                            // hunting zone
                            Vector2 targetDir = testForPreyObject.m_RigidBody.position - (Vector2)m_PreyAttachPosNonPlayerObjects.transform.position;
                            float dist = Vector2.Distance(testForPreyObject.m_RigidBody.position, m_PreyAttachPosNonPlayerObjects.transform.position);
                            // The ray starts at the non-player attach point and ignores the
                            // level's cat-attack ignore layers, so only colliders on the remaining
                            // layers can block the pounce.
                            RaycastHit2D hit = Physics2D.Raycast(m_PreyAttachPosNonPlayerObjects.transform.position, targetDir, dist, ~LevelManager.instance.m_LayersToIgnoreFromCatAttackRaycast);

                            // is null when no collider is hit
                            bool doNotDoPounce = false;
                            // A hit on the triggering collider itself still counts as a clear
                            // line; any other collider hit first cancels the pounce and requests a
                            // re-test.
                            if (hit.collider != null && hit.collider.GetInstanceID() != other.GetInstanceID())
                            {
                                doNotDoPounce = true;
                                reEnableTriggerCollider = true;
                                Debug.Log("Cat " + name + " trying to pounce on object " + testForPreyObject.name + ", but raycast blocked by " + hit.collider.name + ", id: " + hit.collider.GetInstanceID() + " of object " + (hit.collider.transform.parent != null ? hit.collider.transform.parent.name : hit.collider.name));
                            }
                            if (!doNotDoPounce)
                            {
                                // Started by string name so StopCoroutine by the same name can
                                // find it; a renamed method here fails silently at runtime.
                                StartCoroutine("CR_PounceAndReturnToNormalState", testForPreyObject);
                            }
                        }
                        break;
                }
                break;
            case BehaviourState.Attacking :
                // Always true inside this case; the inner switch runs only for the main or dead
                // collision child of a valid target.
                if (m_Behaviour == BehaviourState.Attacking)
                {
                    switch (other.name)
                    {
                        case "Collision_Main":
                        case "Collision_Dead":
                            PhysicalObject testForPreyObject = GetTargetIfValid(other.transform.parent.gameObject);
                            if (testForPreyObject != null)
                            {
                                // Only a named child collider counts, and the target is its parent
                                // object, so the parent must hold the PhysicalObject.
                                StartCoroutine("CR_CapturePrey", testForPreyObject);
                            }
                            break;
                    }
                }
                break;
            default:
                // Any other state re-arms the attack zone so an object already inside is seen
                // again once the cat returns to Idle or Attacking.
                reEnableTriggerCollider = true;
                break;
        }

        if (reEnableTriggerCollider)
        {
            // Disabling then re-enabling the trigger makes Unity raise OnTriggerEnter2D again for
            // colliders still inside it, so a blocked or ignored target gets re-tested later
            // instead of never again.
            m_AttackZoneTriggerCollider.enabled = false;
            m_AttackZoneTriggerCollider.enabled = true;
        }
    }

    // handles cat specific stuff when we change state
    protected override bool ChangeBehaviourState (BehaviourState newState)
    {
        // The idle voice is swapped only when the base class accepted the change, so a repeated or
        // refused Idle does not restart the sound.
        bool didChangeState = base.ChangeBehaviourState(newState);

        if (didChangeState)
        {
            switch (newState)
            {
                case BehaviourState.Idle :
                    SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
                    m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent(m_SoundEventNameIdle, transform);
                    break;
            }

            return true;
        }
        return false;
    }

    // here for debugging but also so the cats don't fight each other
    private PhysicalObject GetTargetIfValid(GameObject attackTarget)
    {
        // can't target the collapser as it's not a physics type object and throws up errors
        Collapser collapser = attackTarget.GetComponent<Collapser>();
        // Order of checks: excluded types return null before the general PhysicalObject lookup, so
        // a collapser or another cat is never a target even if it has a PhysicalObject.
        if (collapser != null)
        {
            return null;
        }

        // can't attack mountain cats as it causes weird bugs
        MountainCat mountainCat = attackTarget.GetComponent<MountainCat>();
        if (mountainCat != null)
        {
            return null;
        }

        PhysicalObject physObj = attackTarget.GetComponent<PhysicalObject>();
        if (physObj != null)
        {
            return physObj;
        }
        return null;
    }

    // the cat can be shaken off the target by moving off the platform they jump onto for example
    protected override void InjuryFromImpact(float collisionEnergy)
    {
        base.InjuryFromImpact(collisionEnergy);

        // Any impact above this energy drops the prey, including impacts while carrying it to the
        // kill.
        if (collisionEnergy > m_CollisionEnergyThatCausesCatToDrop)
        {
            LetGoOfPrey();
        }
    }

    /// <summary>
    /// Prey is released before the base daze handling runs, so dazing never starts while something
    /// is still parented to the cat.
    /// </summary>
    protected override void ImpactWithSurfaceHardEnoughToDaze()
    {
        // the cat can too easily end up sticking onto an NPC and trying to kill them - the hitting of the surface
        // is so hard with braid because the fall distance is higher than the average animals it then let's go, otherwise
        // there's an issue in braid when you clone yourself when the cat is holding onto you then the clone touches the
        // floor - the whole game might hang?!
        LetGoOfPrey();
        base.ImpactWithSurfaceHardEnoughToDaze();
    }

    // we use corountines here scattered around to time stuff like the windup etc
    private IEnumerator CR_PounceAndReturnToNormalState(PhysicalObject target)
    {
        ChangeBehaviourState(BehaviourState.Attacking);
        // Also the time base for the ground-contact delay in CR_CapturePrey, so a capture shortly
        // after the pounce starts waits until this time plus that delay.
        m_TimeStartedPouncing = Time.time;

        // needed to disable it to stop spamming out anims updates and soudn stuff from the trigger but this also shuts off the
        // checking whether we've stopped colliding with the trigger - that's why it's turned off here
        m_AttackZoneTriggerCollider.enabled = false;    // when we come back to hunting it's automatically renabled
        m_CatchTargetTriggerCollider.enabled = true;

        yield return new WaitForSeconds(m_DelayBeforePounceStarts);

        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
        m_SoundEventAnimalVoice = SoundManager.Instance.PlayEvent("event:/FX/Cat/Jumps", transform);

        // the pounce direction is the vector to the predicted position of the target
        // based on it's position and the velocity we think contact will be made with,
        // we take into account it's velocity when working out how far to pounce and the direction to pounce
        
        // THIS ASSUMES THE SIZE IS 1x1
        // This assumption can be used for the animal pouncing code because you calculate the contact point using a raycast from the
        // target's velocity before the pounce commences - the cat will make contact at this point rather than with a surface.
        Vector2 predictedTargetPos = (target.m_RigidBody.velocity * m_FractionOfTargetVelocityToUseForPrediction) + target.m_RigidBody.position;
        // Example: target at (4,0) moving at (5,0) with fraction 0.4 gives predicted (6,0); from a
        // cat at (0,0) the direction is (1,0).
        Vector2 pounceDirection = (predictedTargetPos - m_RigidBody.position).normalized;

        // stops the cat pouncing immediately straight downwards - we still want to base the pounce on the predicted position
        // because it's easier to time your jump with that and still most dont work if you can foresee the cat pouncing
        // and hence jump off straight after it.
        if (pounceDirection.y < m_MinimumYVelocityCanPounceAt)
        {
            pounceDirection.y = m_MinimumYVelocityCanPounceAt;
        }

        // a big jump from far away looks better and avoids the player being able to rock climb and move away from the cat ever, and
        // it doesn't look stupid jumping that far because you'll be high up anyway
        float distFromPlayer = Vector3.Distance(target.transform.position, transform.position);

        // scale back the pounce for nearby jumps
        float pounceStrengh = m_PounceStrengthOverDistance.Evaluate(distFromPlayer / m_DistToTargetWherePounceStrengthIsMax) * m_PounceStrengthMax;

        // do the actual pounce
        m_RigidBody.AddForce(pounceDirection * pounceStrengh, ForceMode2D.Impulse);

        // make him look vaguely like a cat
        m_RigidBody.AddTorque(m_TorqueOnPouncing, ForceMode2D.Impulse);

        bool pouncedForTooLong = false;

        // wait for the cat to at least leave the ground
        yield return new WaitForSeconds(m_DelayBeforePounceChecksForHittingSurface);

        // check for hitting ground whilst still pouncing
        while (true)
        {
            // Dead skips the timeout path, so a dead cat's prey is handled only by the release in
            // Kill.
            if (m_Behaviour == BehaviourState.Dead)
                break;

            // also stop falling once we've landed - we were wating for end of frame before,
            // I think this way is better though as it's more responsive
            if (m_TouchingGround || !IsCurrentlyInMotion())
            {
                if (m_ShowDebugInfoForThisAnimal)
                {
                    DebugHud.instance.AddDebugTextLineLasting("Pouncing: quitting out of pounce as landed");
                }

                break;
            }
            else if (Time.time > m_TimeStartedPouncing + m_MaxLengthOfPounceBeforeFall)
            {
                if (m_ShowDebugInfoForThisAnimal)
                {
                    DebugHud.instance.AddDebugTextLineLasting("Pouncing: quitting out of pounce as been in air too long");
                }

                pouncedForTooLong = true;
                break;
            }

            yield return new WaitForEndOfFrame();
        }
        
        // if the cat has still nocked onto the player in mid air after the timer is up,
        // drop back down and let go
        if (pouncedForTooLong && m_CapturedPrey != null)
        {
            StartCoroutine("CR_ReleasePreyAfterDelay", m_DelayOnReleasingPreyDuringLongPounce);
            m_RigidBody.AddTorque(m_TorqueOnFallingFromPouncing, ForceMode2D.Impulse);

            ReturnToNormalBehaviour();
        }

        // turn this off now we've finished the pounce, if we don't turn it off, it will cause the mountain cat to show every character as
        // a potential target (the trigger code is nearly all copied from the attack collider trigger)
        m_CatchTargetTriggerCollider.enabled = false;

        // misfires here, if we captured the target we'll have dealt with it by now
        if (m_Behaviour == BehaviourState.Attacking)
        {
            ReturnToNormalBehaviour();
        }

        // the cat will sometimes go back to normal state and collide with the target trigger again even whilst it's
        // dealing with prey - stop the cat reverting to normal state if it's currently capturing the prey - if it got back to normal state
        // then it could re-engage the target again mid way through the capture
        if (m_Behaviour != BehaviourState.CapturingPrey && m_Behaviour != BehaviourState.DealingWithCapturedPrey)
        {
            StartCoroutine("CR_ReturnToHuntingAfterDelay");
        }
    }

    private IEnumerator CR_CapturePrey(PhysicalObject prey)
    {
        ChangeBehaviourState(BehaviourState.CapturingPrey);

        // stop the prey colliding with the cat - let's us sit on top of the player's head etc - it also helps with the killing code because
        // the cat can't apply a one-hit kill from being jumped on top of since it won't be colliding at all - the player will just stand on
        // top of it
        m_ColliderMain.gameObject.layer = LevelManager.instance.m_LayerIgnoredFromGrappleRaycasts;

        m_CatchTargetTriggerCollider.enabled = false;

        // steal the prey off a swinger (npc that's hanging off a monkey)
        if (prey.m_CaughtByAnimal)
        {
            prey.m_AnimalThatHasCaughtMe.OnPreyBeingStolenByOtherAnimal(this);
        }
        else
        {
            // could be stealing a swinger
            LivingThing preyLivingThing = prey.GetComponent<LivingThing>();
            if (preyLivingThing != null && preyLivingThing.m_Behaviour == BehaviourState.CaughtByAnimalAndSwinging)
            {
                preyLivingThing.m_AnimalThatHasCaughtMe.OnSwingerBeingStolenByOtherAnimal(this);
            }
        }
        

        // not an issue with the attack if we're picking it up - can leave this code straight
        // to where we actually put it in the mouth, doesn't work with a 1 frame pos transition
        prey.m_RigidBody.isKinematic = true;

        // remember where to reset to when the prey is spat out
        m_PreysOriginalParentTransform = prey.transform.parent;

        if (m_ShowDebugInfoForThisAnimal)
        {
            DebugHud.instance.AddDebugTextLineLasting("Capturing prey object: " + prey.name);
            if (prey.transform.parent != null)
                DebugHud.instance.AddDebugTextLineLasting("Prey original parent: " + prey.transform.parent.name);
        }

        // having a fixed position makes it look more dynamic, probably a good idea to have this offset specifiable in the prefab if we
        // want to use this prafab for other big cat enemies
        // Player moves between positions over a few frames to simulate changing absorbing material when he's grabbed by the cat)
        if (prey.tag == "Player")
        {
            prey.transform.SetParent(m_PreyAttachPosPlayer.transform);
            Debug.Log("Captured prey is the player, using different offset");
        }
        else
        {
            prey.transform.SetParent(m_PreyAttachPosNonPlayerObjects.transform);
        }

        // set this if we want him to exactly match the rotation of the parent - may move what the offsets are set from
        prey.transform.localRotation = Quaternion.identity;

        // needed so doesn't look offset from the attachment back point
        prey.transform.localPosition = Vector3.zero;

        // record here in case we destroy the object
        m_CapturedPrey = prey;

        // do this last else the prey cache may just recognise it as part of it's prey list (if that feature is ever implemented) and do instakills if it's the player without this feature (the cat shouldn't
        // recognise any other living thing as prey if it's got one already
        prey.CaughtByAnimal(this);

        while (m_Behaviour == BehaviourState.CapturingPrey)
        {
            // Killing needs the delay since pounce start to pass, the cat grounded and no longer
            // moving; until then the loop waits each frame.
            if (Time.time > m_TimeStartedPouncing + m_DelayBeforeCaughtPreyChecksGroundContact && m_TouchingGround && !IsCurrentlyInMotion())
            {
                // add a small delay before instakilling the prey, it's cheesey but needed for when the player
                // has caused an earthquake to start because it means the cat will jump off and go for the next
                // player.
                yield return new WaitForEndOfFrame();

                // think prey can end up being set to null even if not by us destroying it, on
                // updated beta there's some constraints set up and there's nasty crashes when
                // the player destroys their actual animal with ctrl + z
                // - Also, not that prey checks if it's null before running the opreation, but there
                //   isn't actually an operation to perform here...
                if (m_CapturedPrey != null)
                {
                    // will need to make this delay longer if we do this as the cat can sometimes
                    // sit there for a second with the prey and then stomp on its head.  Hopefully
                    // we don't need to ever increase this beyond 0.1 - 0.2secs
                    LivingThing capturedPreyAsLivingThing = m_CapturedPrey.GetComponent<LivingThing>();
                    if (capturedPreyAsLivingThing != null)
                    {
                        capturedPreyAsLivingThing.Kill(CauseOfDeath.PouncedOnByCat);
                    }
                }

                // Passed the argument, not the field, so dealing still runs on the original prey
                // even if the field was cleared.
                StartCoroutine("CR_DealWithCapturedPrey", prey);
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        // considered putting these two behaviours in the normal co-routine spot rather than only doing the else condition which replicates it
        // but I think doing it this way lets us change another co-routine to the state Hanging onto a swinger without it getting messed up
        // we might want items to still hang on to the swinger even when he's stopped pouncing though, then the animal will probably die
        // at the end of the hanging on routine
        if (m_Behaviour != BehaviourState.HangingOntoSwinger)
        {
            m_ColliderMain.gameObject.layer = m_CollisionOriginalLayer;
        }

        if (m_Behaviour != BehaviourState.DealingWithCapturedPrey && m_Behaviour != BehaviourState.HangingOntoSwinger)
        {
            StartCoroutine("CR_ReturnToHuntingAfterDelay");
        }
    }

    // doesn't last very long as the prey is commonly attacking the cat - the player can also handle this much better with heavy materials etc - the cat will give up and
    // go back to something that can be killed more easily
    private IEnumerator CR_HangOntoSwinger(PhysicalObject swingingObject)
    {
        ChangeBehaviourState(BehaviourState.HangingOntoSwinger);

        // Struggling sound
        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, false);
        EventInstance soundEventCatVoiceStruggle = SoundManager.Instance.PlayEvent("event:/FX/Cat/Struggling", transform);

        // so we don't bounce off the what is holding on to
        m_ColliderMain.gameObject.layer = LevelManager.instance.m_LayerIgnoredFromGrappleRaycasts;

        float timeStartedHangingOntoSwinger = Time.time;

        // store
        float originalMass = m_RigidBody.mass;

        float speedLastFrame = m_RigidBody.velocity.magnitude;

        while (m_Behaviour == BehaviourState.HangingOntoSwinger)
        {
            // shake him off if there was a large speed increase (actually, a different colour / white texture is applied to the cat over the grappling animation because
            // it looks odd when spinning as it sits on top of the cat

            // changed this to loss of speed rather than overall velocity - allows less mass to cause shake off under real physics rules
            if (Mathf.Abs(speedLastFrame - m_RigidBody.velocity.magnitude) > m_SpeedLossRequiredToShakeOffCat)
            {
                LetGoOfSwinger();
            }
            else
            {
                speedLastFrame = m_RigidBody.velocity.magnitude;

                // pull him down over time
                m_RigidBody.mass = originalMass * m_MassOverTimeWhilstHangingOntoSwinger.Evaluate((Time.time - timeStartedHangingOntoSwinger) / m_MaxTimeHangOntoSwingerBeforeKill);

                // bite anim gets more pronounced as the cat kills
                if (Time.time > timeStartedHangingOntoSwinger + m_MaxTimeHangOntoSwingerBeforeStartKillWarningAnim && !m_StartedKillWarningAnim)
                {
                    m_StartedKillWarningAnim = true;
                    m_Animator.CrossFade("KillingGrabbedSwinger", 0.1f);
                }

                // With the defaults the warning anim starts at 9.2 s and the kill at 12 s.
                if (Time.time > timeStartedHangingOntoSwinger + m_MaxTimeHangOntoSwingerBeforeKill)
                {
                    // we don't use LetGoOfPrey here because we want to instakill them before releasing them
                    LivingThing capturedPreyAsLivingThing = swingingObject.GetComponent<LivingThing>();
                    if (capturedPreyAsLivingThing != null)
                    {
                        capturedPreyAsLivingThing.Kill(CauseOfDeath.KilledByCatHangingOn);
                    }

                    StartCoroutine("CR_DealWithCapturedPrey", swingingObject);
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        m_StartedKillWarningAnim = false;

        SoundManager.Instance.StopEvent(soundEventCatVoiceStruggle, false);
        // Both the struggle sound and the shared voice are stopped, since the voice may have been
        // replaced during the hang.
        SoundManager.Instance.StopEvent(m_SoundEventAnimalVoice, true);

        m_ColliderMain.gameObject.layer = m_CollisionOriginalLayer;

        m_RigidBody.mass = originalMass;

        // Dealing state restarts hunting itself when it finishes.
        if (m_Behaviour != BehaviourState.DealingWithCapturedPrey)
        {
            StartCoroutine("CR_ReturnToHuntingAfterDelay");
        }
    }

    private IEnumerator CR_DealWithCapturedPrey(PhysicalObject prey)
    {
        ChangeBehaviourState(BehaviourState.DealingWithCapturedPrey);

        yield return new WaitForSeconds(m_TimeToDealWithCapturedPrey);

        // Hooked, robbed or killed during the wait, the prey is no longer the cat's to deal with; a
        // hang restarts hunting itself when it ends.
        if (m_Behaviour != BehaviourState.DealingWithCapturedPrey)
        {
            if (m_Behaviour != BehaviourState.HangingOntoSwinger)
            {
                StartCoroutine("CR_ReturnToHuntingAfterDelay");
            }

            yield break;
        }

        // we could mess around with the cats anim between "eating items" versus "carrying items such as swingers, we will see as we test this more
        LivingThing livingThing = prey.GetComponent<LivingThing>();
        if (livingThing == null)
        {
            // Non-living prey is released first so the impulse hits a free, non-kinematic body.
            LetGoOfPrey();

            prey.ApplyImpulseForce(transform.position, m_ForceToSpitOutPreyAt, m_AngularVelocityForSpittingOutPrey);
        }
        else
        {
            // Living prey is expected to be dead already; the loop waits until something else
            // changes the state, and exits early if the prey is alive.
            while (m_Behaviour == BehaviourState.DealingWithCapturedPrey)
            {
                yield return new WaitForEndOfFrame();

                // let things run out - if eating the grapple etc it will let go eventually anyway

                if (m_ShowDebugInfoForThisAnimal)
                {
                    DebugHud.instance.AddDebugTextLineLasting("CR_DealWithCapturedPrey: eating captured prey");
                }

                if (livingThing.m_Behaviour != BehaviourState.Dead)
                {
                    Debug.Log("Cat is trying to eat something that is not dead - this should never be the case, " + livingThing.name + " should already be dead if in cats mouth. Exiting DealWithCatpuredPrey state");
                    break;
                }
            }
        }

        ReturnToNormalBehaviour();
        StartCoroutine("CR_ReturnToHuntingAfterDelay");
    }

    private void LetGoOfPrey()
    {
        // Safe to call repeatedly: it returns early once the field is null.
        if (m_CapturedPrey != null)
        {
            // Physics and parent are restored only if the prey still counts as caught; otherwise
            // only the reference is cleared.
            if (m_CapturedPrey.m_CaughtByAnimal)
            {
                m_CapturedPrey.ReleasedByAnimal();

                // reinstate physics after dealing with him
                m_CapturedPrey.m_RigidBody.isKinematic = false;

                // release and start messing with velocities
                m_CapturedPrey.transform.SetParent(m_PreysOriginalParentTransform);

                // want him to look like we've spat him out realistically with a bit of velocity
                m_CapturedPrey.m_RigidBody.velocity = m_RigidBody.velocity;

                m_CapturedPrey.m_RigidBody.angularVelocity = m_RigidBody.angularVelocity;
            }

            // to avoid issues with dealing with the target after it's let go (i.e. ApplyForce is clearly causing it to jump up
            // and get let go and then we deal with the released target on the floor)
            m_CapturedPrey = null;
        }
    }

    private void LetGoOfSwinger()
    {
        // Only acts while hanging; other states are left alone.
        if (m_Behaviour == BehaviourState.HangingOntoSwinger)
        {
            ReturnToNormalBehaviour();
        }
    }

    private IEnumerator CR_ReturnToHuntingAfterDelay()
    {
        yield return new WaitForSeconds(m_DelayOnReturnToHuntingAfterLosingPrey);

        // attack zone is disabled in the awake - if we're dead were done but the delay with the
        // other behaviours is making it not enable when it should ever.
        if (m_Behaviour != BehaviourState.Dead)
        {
            m_AttackZoneTriggerCollider.enabled = true;
        }
    }

    // could handle differently by adding a method to the swinger - at the moment the swinger handles how it handles a grapple connect
    // eg throwing it to the target, handling that we've got the player stuck and the monkey must throw us to get us out in this case.  It's a bit
    // hacky doing it this way although it hasn't blown up yet = )
    public override void OnPreyConnectingGrappleWhilstCaptured()
    {
        // Read before LetGoOfPrey, which clears the field.
        PhysicalObject swingingObject = m_CapturedPrey;
        LetGoOfPrey();

        StartCoroutine("CR_HangOntoSwinger", swingingObject);
    }

    // this is bad as an NPC can quickly just use the cat to get rid of another NPC - we need to avoid that, priority on the player maybe being stolen only?
    public override void OnPreyBeingStolenByOtherAnimal(Animal stealer)
    {
        base.OnPreyBeingStolenByOtherAnimal(stealer);

        // Prey is released before the state reset so it is not still parented when the cat returns
        // to normal.
        LetGoOfPrey();

        ReturnToNormalBehaviour();

        // quick test, is he dying now?
        Debug.Log("Prey was stolen from animal " + name + " by animal " + stealer.name + ". " + name + "'s state is " + m_Behaviour);
    }

    public override void OnSwingerBeingStolenByOtherAnimal (Animal stealer)
    {
        base.OnSwingerBeingStolenByOtherAnimal(stealer);

        LetGoOfSwinger();

        Debug.Log("Swinger was stolen from animal " + name + " by animal " + stealer.name + ". " + name + "'s state is " + m_Behaviour);
    }

    public override void OnSwingerHittingSurfaceHard()
    {
        LetGoOfSwinger();
    }

    public override void WaterfallEntered(Waterfall waterfall)
    {
        base.WaterfallEntered(waterfall);

        LetGoOfPrey();

        ReturnToNormalBehaviour();
    }

    public override void ApplyImpulseForce(Vector2 sourcePosition, float impulseForce, float angularVelocityToApply)
    {
        base.ApplyImpulseForce(sourcePosition, impulseForce, angularVelocityToApply);

        // let the cat pounce to start the impulse force on the prey
        StartCoroutine("CR_ReleasePreyAfterDelay", m_DelayOnReleasingPreyAfterReceivingImpulse);
    }

    // need slight delay so, say, the player has a chance to slide off the mouth if attacked with the lifting ground section of braid
    private IEnumerator CR_ReleasePreyAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        LetGoOfPrey();
    }

    public override void Kill(CauseOfDeath causeOfDeath)
    {
        base.Kill(causeOfDeath);

        // give a delay so the animator can play out and detach the object that killed before letting go of the prey
        StartCoroutine("CR_ReleasePreyAfterDelay", m_DelayOnReleasingPreyAfterDying);

        // make sure we can't start capturing objects when he's dead - state machine disables the attack zone
        m_CatchTargetTriggerCollider.enabled = false;
    }

    protected override void Reset()
    {
        base.Reset();

        // Clears any held prey so a reset cat starts empty, with the catch trigger off as after
        // Awake.
        LetGoOfPrey();

        m_CatchTargetTriggerCollider.enabled = false;
    }
}
