/*
 * A boss enemy that drives around a looped route of scene transforms, flees from the player while
 * dropping mines, stops to throw vinyls at the player, and can switch between driving on the
 * ground and riding along a ceiling by raising its navmesh agent's baseOffset. Control runs
 * through one state machine: SetState performs the entry actions for a DJState, and UpdateState,
 * called from UpdateActive on each active frame, advances the current state and decides
 * transitions. Moves between ground and ceiling go through JUMPUP or JUMPDOWN, with nextState
 * holding the state to enter once the jump finishes. Route direction, movement speed and the
 * ground-or-ceiling choice are recomputed from the player's position by UpdateNodes, RubberBand
 * and AdjustRequiredMovementPosition, while HitByVinyl and OnTriggerEnter only raise flags that
 * UpdateState reads on a later update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// HP, fullHP, player, positioningInfo and tf are not declared here; they come from BasicEnemy
    /// or its bases, together with the BasicEnemyState lifecycle whose hooks are overridden below.
    /// </summary>
    public class DJBoss : BasicEnemy
    {
        // Inspector variables.
        [SerializeField] EnemyTargetabilityAiming aiming;
        /// <summary>
        /// Fires the vinyls in VINYLATTACK; its FireInterval sets the throw rhythm, and its Muzzle
        /// is also where the player bounces off on a kick impact.
        /// </summary>
        [SerializeField] EnemyFirearm vinylShooter;
        /// <summary>
        /// Drops mines during MINEATTACK; its muzzle is swapped between muzzleLeft and muzzleRight
        /// before each drop.
        /// </summary>
        [SerializeField] EnemyFirearm spiderShooter;
        /// <summary>
        /// Ground layers that the mine-drop raycast looks for.
        /// </summary>
        [SerializeField] LayerMask layerMask;
        /// <summary>
        /// Layers treated as ceiling when probing upward from the ground point for a surface to
        /// ride on.
        /// </summary>
        [SerializeField] LayerMask ceilignCheckLayerMask;
        [SerializeField] EnemyNavmeshMovement navmeshMovement;
        [SerializeField] Animator animator;
        [SerializeField] EnemyAnimations animations;
        [SerializeField] EnemyAnimationEventRelay animationEventRelay;
        /// <summary>
        /// Switched on when a vinyl attack starts and off again once the attack is a second old.
        /// </summary>
        [SerializeField] GameObject[] dustClouds;
        [SerializeField] Transform muzzleLeft;
        [SerializeField] Transform muzzleRight;
        [SerializeField] AnimationCurve jumpDownCompensationCurve;
        /// <summary>
        /// Carries the driving loop; the static helpers start it on the driving states, stop it on
        /// the others and stop it on destroy.
        /// </summary>
        [SerializeField] AudioSource moveLoopAudioSource;

        // Variables.
        private List<Transform> route = new List<Transform>();
        /// <summary>
        /// State active before the latest SetState; VINYLIMPACT checks it to skip its own animation
        /// and knockback after a drop from the ceiling.
        /// </summary>
        private DJState lastState = DJState.IDLE;
        private DJState djState = DJState.IDLE;
        /// <summary>
        /// Follow-up state for JUMPUP and JUMPDOWN to enter once the jump finishes; reset to NONE
        /// after it is used.
        /// </summary>
        private DJState nextState = DJState.IDLE;
        /// <summary>
        /// Seconds since the last SetState, advanced by Core.dt at the start of UpdateState; every
        /// timed check in the states reads it.
        /// </summary>
        private float stateTime;
        /// <summary>
        /// Where the boss is; only the JUMPUP and JUMPDOWN entries change it, so it flips at the
        /// start of a jump, before the offset has moved.
        /// </summary>
        private MovementPosition currentMovementPosition;
        /// <summary>
        /// Where the route asks the boss to be, set by the two Adjust methods; MoveAwayOnGround and
        /// MoveAwayOnCeiling compare it with currentMovementPosition.
        /// </summary>
        private MovementPosition targetMovementPosition = MovementPosition.GROUND;
        private AudioSource oneShotAudioSource;
        /// <summary>
        /// Height of the agent above the navmesh surface: 0 on the ground, targetBaseOffset on the
        /// ceiling, and in between during jumps.
        /// </summary>
        private float baseOffset;
        /// <summary>
        /// Ceiling height above the ground point found by the upward raycast, or 0 when the boss
        /// should stay on the ground.
        /// </summary>
        private float targetBaseOffset;
        /// <summary>
        /// Time.time of the last impact; MINEATTACK uses it for the 3-second getaway boost and the
        /// 5-second guard on plain hits.
        /// </summary>
        private float lastEscapeTime;
        /// <summary>
        /// baseOffset at the moment a drop starts, the start value of the JUMPDOWN interpolation.
        /// </summary>
        private float dropDownHeight;
        private bool startedAttackFromFar;
        private bool threwWithLeft;
        /// <summary>
        /// Position at the last mine drop; another mine is dropped once the boss is more than 3
        /// units from it.
        /// </summary>
        private Vector3 lastMinePosition;
        /// <summary>
        /// Speeds handed to navmeshMovement: getAwaySpeed right after an impact, the other three as
        /// rubber-band targets for the near, far and middle distance bands.
        /// </summary>
        private float getAwaySpeed = 30;
        private float tooCloseSpeed = 16f;
        private float normalSpeed = 12f;
        private float tooFarSpeed = 9f;
        private float headHeightPrev;
        /// <summary>
        /// Index into route of the node the boss is heading for; it starts at 1 because the boss is
        /// placed on node 0, so the route needs at least two nodes.
        /// </summary>
        private int nextRouteNode = 1;
        /// <summary>
        /// closestNode from the previous CalcPlayerDirection, compared with the new one to tell
        /// which way the player moves around the loop.
        /// </summary>
        private int lastClosestNode;
        private int closestNode;
        private int currentRouteNode = 0;
        /// <summary>
        /// Rubber-band timers in seconds, grown while the player stays in one distance band and
        /// drained in the others; they also serve as Lerp factors for speed.
        /// </summary>
        private float timeTooFar;
        private float timeTooNear;
        private float timeMiddle;
        private float attackTimer;
        /// <summary>
        /// Set by HitByVinyl and cleared on every state entry except DIE, so a vinyl hit only
        /// counts for the state that is active when it lands.
        /// </summary>
        private bool hitByVinyl;
        /// <summary>
        /// Set by OnTriggerEnter for a collider on layer 18.
        /// </summary>
        private bool wasHit;
        /// <summary>
        /// Player's travel direction around the loop as found by CalcPlayerDirection; true means
        /// increasing node index.
        /// </summary>
        private bool movingForward = true;
        /// <summary>
        /// Direction the boss takes along the route; GetNextNode steps +1 when true and -1 when
        /// false.
        /// </summary>
        private bool escapeDirForward = true;

        // Cached animator hash.
        int closedIdleHash = Animator.StringToHash("closedIdle");
        /// <summary>
        /// Like closedIdleHash above, each id is hashed once per instance, and PlayAnim and
        /// SetFloatParameter take the int.
        /// </summary>
        int moveHash = Animator.StringToHash("move");
        int moveUpsideDownHash = Animator.StringToHash("moveUpsideDown");
        int openIdleHash = Animator.StringToHash("openIdle");
        int openIdleUpsideDownHash = Animator.StringToHash("openIdleUpsideDown");
        int vinylImpactHash = Animator.StringToHash("vinylImpact");
        int vinylImpactDropDownHash = Animator.StringToHash("vinylImpactDropDown");
        int kickImpactHash = Animator.StringToHash("kickImpact");
        int vinylThrowAHash = Animator.StringToHash("vinylThrowA");
        int vinylThrowBHash = Animator.StringToHash("vinylThrowB");
        int vinylThrowUpsideDownAHash = Animator.StringToHash("vinylThrowUpsideDownA");
        int vinylThrowUpsideDownBHash = Animator.StringToHash("vinylThrowUpsideDownB");
        int jumpLandHash = Animator.StringToHash("jumpLand");
        int jumpHash = Animator.StringToHash("jump");
        int jumpDirectionHash = Animator.StringToHash("jumpDirection");
        int jumpToCeilingHash = Animator.StringToHash("jumpToCeiling");
        int dropToGroundHash = Animator.StringToHash("dropToGround");
        int movementSpeedHash = Animator.StringToHash("movementSpeed");
        int kickImpactDeathHash = Animator.StringToHash("kickImpactDeath");

        // States.
        public enum DJState
        {
            IDLE,
            MINEATTACK,
            VINYLATTACK,
            VINYLIMPACT,
            KICKIMPACT,
            JUMPUP,
            JUMPDOWN,
            DIE,
            /// <summary>
            /// Marks that no follow-up is pending in nextState; set once a jump has handed over.
            /// </summary>
            NONE
        }

        /// <summary>
        /// Whether the agent drives on the floor or is lifted by baseOffset to ride upside down
        /// along a ceiling.
        /// </summary>
        public enum MovementPosition
        {
            GROUND,
            CEILING
        }

        // Methods.
        protected override void Setup()
        {
            base.Setup();
            aiming.Init(this, player);
            vinylShooter.Init(this, positioningInfo);
            spiderShooter.Init(this, positioningInfo);
            navmeshMovement.Init(this, positioningInfo, player);
            animations.Init(this);
            animationEventRelay.Init();
            oneShotAudioSource = animationEventRelay.oneShotAudioSource;

            // The route is every Transform under the scene object named PathDJVehicle, which must
            // exist. The loop skips the root because GetComponentsInChildren includes the object's
            // own Transform, and the nodes keep the order that call returns them in, which the
            // rest of the class treats as the loop order.
            GameObject _routeObject = GameObject.Find("PathDJVehicle");
            Transform[] _transforms = _routeObject.GetComponentsInChildren<Transform>();
            for (int i = 0; i < _transforms.Length; i++)
            {
                if (_transforms[i] != _routeObject.transform)
                {
                    route.Add(_transforms[i]);
                }
            }
        }

        protected override void EnterSpawningState()
        {
            base.EnterSpawningState();
        }

        /// <summary>
        /// Spawning ends on the first update; no spawn sequence runs.
        /// </summary>
        protected override void UpdateSpawning()
        {
            SetBasicState(BasicEnemyState.ACTIVE);
        }

        protected override void EnteringActiveState()
        {
            base.EnteringActiveState();
            // HP and state are reset each time the boss becomes active, and it is snapped onto
            // route[0]'s position and rotation before navmesh movement is activated.
            HP = fullHP;
            SetState(DJState.IDLE);

            tf.position = route[0].position;
            tf.rotation = route[0].rotation;
            navmeshMovement.SetRotationSpeed(3f);
            navmeshMovement.Activate();
        }

        /// <summary>
        /// Starts the driving loop on the given source unless it is null or already playing, so
        /// calling it on every entry into a driving state does not restart the clip.
        /// </summary>
        internal static void PlayDrivingLoopSound(AudioSource audioSource)
        {
            if (audioSource != null && !audioSource.isPlaying)
            {
                Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.StorySfx, AudioClipID.ch1s12_DJDrivingLoop, audioSource, 0f, 0f);
            }
        }

        /// <summary>
        /// Stops the loop only when the source exists and is playing, so repeated calls from
        /// stopping states are harmless.
        /// </summary>
        internal static void StopDrivingLoopSound(AudioSource audioSource)
        {
            if (audioSource != null && audioSource.isPlaying)
            {
                Core.Instance.AudioManager.StopLoopingSfx(audioSource);
            }
        }

        /// <summary>
        /// Runs ExitState for the old state, resets stateTime, records lastState and then performs
        /// the entry actions of targetState. MoveAwayOnGround and MoveAwayOnCeiling set nextState
        /// just after calling this, so entry code still sees the older value.
        /// </summary>
        private void SetState(DJState targetState)
        {
            ExitState(djState);
            stateTime = 0f;
            lastState = djState;
            djState = targetState;
            switch (djState)
            {
                case DJState.IDLE:
                    {
                        // IDLE sets no target here; on its first update the two MoveAway calls
                        // always change state.
                        hitByVinyl = false;
                        navmeshMovement.SetMovementSpeed(normalSpeed);
                        navmeshMovement.LookAtMoveDir(false);
                        animations.PlayAnim(closedIdleHash);
                        ResetRubberBand();
                        PlayDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
                case DJState.VINYLATTACK:
                    {
                        for (int i = 0; i < dustClouds.Length; i++)
                        {
                            dustClouds[i].SetActive(true);
                        }
                        hitByVinyl = false;
                        // Recorded once at entry: with the flat distance over 40 (squared 1600),
                        // the attack later ends as soon as the player closes to within 30.
                        startedAttackFromFar = positioningInfo.SqrFlatDistToPlayer > 40 * 40;
                        navmeshMovement.DoKnockBack(tf.forward, 10f, 0, 1f, false, true);
                        navmeshMovement.LookAtCurrentDir(false);
                        // The idle pose matches the side the boss is on; the throw animations
                        // below follow the same ground-or-ceiling split.
                        if (currentMovementPosition == MovementPosition.CEILING)
                        {
                            animations.PlayAnim(openIdleUpsideDownHash);
                        }
                        else
                        {
                            animations.PlayAnim(openIdleHash);
                        }
                        ResetRubberBand();
                        StopDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
                case DJState.MINEATTACK:
                    {
                        hitByVinyl = false;
                        navmeshMovement.SetMovementSpeed(normalSpeed);
                        // Heads for the current next node; UpdateState repeats this call on each
                        // frame because nextRouteNode changes as nodes are reached or the escape
                        // direction flips.
                        navmeshMovement.MoveToStaticTarget(route[nextRouteNode].position, false);
                        navmeshMovement.LookAtMoveDir(false);
                        PlayDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
                case DJState.VINYLIMPACT:
                    {
                        // After a drop from the ceiling, the JUMPDOWN entry has already played
                        // vinylImpactDropDown, so the impact animation and the knockback away from
                        // the player are skipped.
                        if (lastState != DJState.JUMPDOWN)
                        {
                            animations.PlayAnim(vinylImpactHash);
                            navmeshMovement.LookAtCurrentDir(false);
                            navmeshMovement.DoKnockBack(-positioningInfo.FlatDirToPlayer, 4f, 0f, 1f, false, false);
                        }
                        hitByVinyl = false;
                        // Impacts always leave the boss on the ground and restart the escape
                        // clock, which gives MINEATTACK its 3-second speed boost when the boss
                        // drives off again.
                        targetBaseOffset = 0f;
                        ResetRubberBand();
                        lastEscapeTime = Time.time;
                        ResetAttackTimer();
                        StopDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
                case DJState.KICKIMPACT:
                    {
                        // Each kick costs one HP; UpdateState moves to DIE when HP reaches 0.
                        HP--;
                        hitByVinyl = false;
                        animations.PlayAnim(kickImpactHash);
                        navmeshMovement.LookAtCurrentDir(false);
                        navmeshMovement.DoKnockBack(-positioningInfo.FlatDirToPlayer, 5f, 0f, 0.5f, false, false);
                        // The player is bounced off a point half a unit above the vinyl muzzle,
                        // and the boss's hit pause outlasts the bounce's own pause by 0.1 s.
                        player.hitBounceAbility.Trigger(vinylShooter.Muzzle.position + Vector3.up * 0.5f, 0.5f, HitBounceAbility.BounceType.PLAIN_BOUNCE);
                        DoHitPause(player.hitBounceAbility.hitpauseDuration + 0.1f, true);
                        targetBaseOffset = 0f;
                        ResetRubberBand();
                        lastEscapeTime = Time.time;
                        StopDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
                case DJState.JUMPUP:
                    {
                        hitByVinyl = false;
                        navmeshMovement.StopMoving();
                        navmeshMovement.LookAtCurrentDir(false);
                        // The position flag changes at the start of the jump, while the visible
                        // rise comes from baseOffset in UpdateState.
                        currentMovementPosition = MovementPosition.CEILING;
                        animations.PlayAnim(jumpToCeilingHash, false);
                        StopDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
                case DJState.JUMPDOWN:
                    {
                        hitByVinyl = false;
                        navmeshMovement.StopMoving();
                        navmeshMovement.LookAtCurrentDir(false);
                        currentMovementPosition = MovementPosition.GROUND;
                        // The drop interpolates down from whatever offset the agent has now, so a
                        // drop that starts partway through a rise begins at the current height.
                        dropDownHeight = navmeshMovement.Agent.baseOffset;
                        baseOffset = navmeshMovement.Agent.baseOffset;
                        // nextState is read here, so the vinyl-hit paths set it to VINYLIMPACT
                        // before calling SetState.
                        if (nextState == DJState.VINYLIMPACT)
                        {
                            animations.PlayAnim(vinylImpactDropDownHash);
                        }
                        else
                        {
                            animations.PlayAnim(dropToGroundHash);
                        }
                        StopDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
                case DJState.DIE:
                    {
                        // DIE only waits in UpdateState; no movement or hit flag is handled here.
                        animations.PlayAnim(kickImpactDeathHash);
                        StopDrivingLoopSound(moveLoopAudioSource);

                        break;
                    }
            }
        }

        protected override void UpdateActive()
        {
            base.UpdateActive();
            UpdateState();
            // wasHit is cleared after the state update, so a trigger hit is seen by exactly one
            // UpdateState.
            wasHit = false;
        }

        private void UpdateState()
        {
            // The offset is applied before the state code runs, so a value the state code sets
            // this frame only reaches the agent on the next frame.
            navmeshMovement.Agent.baseOffset = baseOffset;
            stateTime += Core.dt;
            switch (djState)
            {
                case DJState.IDLE:
                    {
                        // AdjustRequiredMovementPosition sets a target, and the two MoveAway calls
                        // together cover all four ground-or-ceiling combinations, so IDLE always
                        // ends on its first update.
                        AdjustRequiredMovementPosition();
                        if (MoveAwayOnCeiling())
                        {
                            return;
                        }
                        if (MoveAwayOnGround())
                        {
                            return;
                        }

                        break;
                    }
                case DJState.VINYLATTACK:
                    {
                        // Node tracking goes on while standing, so the route direction is current
                        // when the attack ends.
                        UpdateNodes();

                        // The first second is a wind-up with dust clouds showing; throwing starts
                        // afterwards.
                        if (stateTime > 1f)
                        {
                            for (int i = 0; i < dustClouds.Length; i++)
                            {
                                dustClouds[i].SetActive(false);
                            }
                            navmeshMovement.LookAtPlayer(false, true);

                            // stateTime modulo FireInterval is the phase within the throw cycle.
                            // The throw animation is requested during the first 0.1 s of each
                            // cycle, and a shot is allowed whenever the phase is past half the
                            // interval and the shooter can shoot. With FireInterval 2, shots are
                            // allowed in stateTime 1–2, 3–4 and so on, and animations are
                            // requested in 2.0–2.1, 4.0–4.1 and so on.
                            if (stateTime % vinylShooter.FireInterval < 0.1f)
                            {
                                // threwWithLeft picks the A or B throw; it flips only after a
                                // shot, so both checks below see the same value and exactly one
                                // animation is requested.
                                if (threwWithLeft)
                                {
                                    if (currentMovementPosition == MovementPosition.CEILING)
                                    {
                                        animations.PlayAnim(vinylThrowUpsideDownAHash, false);
                                    }
                                    else
                                    {
                                        animations.PlayAnim(vinylThrowAHash, false);
                                    }
                                }
                                if (!threwWithLeft)
                                {
                                    if (currentMovementPosition == MovementPosition.CEILING)
                                    {
                                        animations.PlayAnim(vinylThrowUpsideDownBHash, false);
                                    }
                                    else
                                    {
                                        animations.PlayAnim(vinylThrowBHash, false);
                                    }
                                }
                            }
                            if (stateTime % vinylShooter.FireInterval > vinylShooter.FireInterval / 2f && vinylShooter.CanShoot)
                            {
                                // Beyond 10 units, the aim point starts 30% of the way from the
                                // boss to a point 1.5 units above the player and slides to that
                                // point over stateTime 1 to 4. At stateTime 2.5 the factor is 0.5,
                                // halfway between the two. Vector3.Lerp clamps, so from 4 s on,
                                // and always within 10 units, it aims straight at that point.
                                vinylShooter.Shoot(vinylShooter.Muzzle.position, ((positioningInfo.SqrDistToPlayer > 10f * 10f) ? Vector3.Lerp(Vector3.Lerp(tf.position, player.tf.position + 1.5f * Vector3.up, 0.3f), player.tf.position + 1.5f * Vector3.up, (stateTime - 1f) / 3f) : player.tf.position + 1.5f * Vector3.up) - vinylShooter.Muzzle.position, aiming.TargetAbility);
                                threwWithLeft = !threwWithLeft;
                            }
                        }
                        // On the ceiling, the offset tracks the ceiling height found by the upward
                        // probe on each frame; on the ground, baseOffset is left alone.
                        AdjustRequiredBaseOffset();
                        if (currentMovementPosition == MovementPosition.CEILING)
                        {
                            baseOffset = targetBaseOffset;
                        }
                        // The attack ends when the player is within 5 units after 3 s, within 8
                        // units after 20 s, or, for an attack begun from beyond 40, as soon as the
                        // flat distance drops below 30.
                        if ((positioningInfo.DistToPlayer < 5f && stateTime > 3f) || (positioningInfo.DistToPlayer < 8f && stateTime > 20f) || (startedAttackFromFar && positioningInfo.SqrFlatDistToPlayer < 30 * 30))
                        {
                            if (MoveAwayOnCeiling())
                            {
                                return;
                            }
                            if (MoveAwayOnGround())
                            {
                                return;
                            }
                        }
                        // On the ceiling, a vinyl hit first drops the boss with VINYLIMPACT queued
                        // in nextState; on the ground, it goes to VINYLIMPACT directly.
                        if (hitByVinyl)
                        {
                            if (currentMovementPosition == MovementPosition.CEILING)
                            {
                                nextState = DJState.VINYLIMPACT;
                                SetState(DJState.JUMPDOWN);
                                return;
                            }
                            SetState(DJState.VINYLIMPACT);
                        }

                        break;
                    }
                case DJState.MINEATTACK:
                    {
                        SetAnimationMovementSpeed();
                        UpdateAttackTimer();
                        UpdateNodes();
                        AdjustRequiredMovementPosition();
                        // For 3 s after an impact the boss flees at getAwaySpeed; after that,
                        // RubberBand sets the speed by distance.
                        if (Time.time - lastEscapeTime < 3f)
                        {
                            navmeshMovement.SetMovementSpeed(getAwaySpeed);
                        }
                        else
                        {
                            RubberBand();
                        }
                        if (currentMovementPosition == MovementPosition.CEILING)
                        {
                            animations.PlayAnim(moveUpsideDownHash);
                        }
                        else
                        {
                            animations.PlayAnim(moveHash);
                        }
                        if (currentMovementPosition == MovementPosition.CEILING)
                        {
                            baseOffset = targetBaseOffset;
                        }
                        navmeshMovement.MoveToStaticTarget(route[nextRouteNode].position, false);

                        // A mine is dropped about every 3 units driven.
                        if ((tf.position - lastMinePosition).sqrMagnitude > 3f * 3f)
                        {
                            // alternate x position
                            float sideOffset = Random.Range(-5, 5);
                            // Random.Range with int arguments returns -5 to 4, so 0 takes the
                            // right-hand branch. The side choice is mirrored on the ceiling, where
                            // the boss moves upside down.
                            if (sideOffset < 0)
                            {
                                if (currentMovementPosition == MovementPosition.GROUND)
                                {
                                    spiderShooter.SetMuzzle(muzzleLeft);
                                }
                                else
                                {
                                    spiderShooter.SetMuzzle(muzzleRight);
                                }
                            }
                            else
                            {
                                if (currentMovementPosition == MovementPosition.GROUND)
                                {
                                    spiderShooter.SetMuzzle(muzzleRight);
                                }
                                else
                                {
                                    spiderShooter.SetMuzzle(muzzleLeft);
                                }
                            }
                            // The ray starts 5 units along tf.back() and sideOffset units sideways from
                            // the muzzle and looks 20 units down for ground. On a miss nothing is
                            // fired and lastMinePosition stays put, so the drop is retried on the
                            // next frame.
                            if (Physics.Raycast(spiderShooter.Muzzle.position + tf.back() * 5f + tf.right * sideOffset, -Vector3.up, out RaycastHit raycastHit, 20f, layerMask, QueryTriggerInteraction.Ignore))
                            {
                                spiderShooter.Shoot(spiderShooter.Muzzle.position, (raycastHit.point - spiderShooter.Muzzle.position).normalized, 0f);
                                lastMinePosition = tf.position;
                            }
                        }

                        // Route changes between ground and ceiling take priority over the attack
                        // switch and the hit handling below.
                        if (MoveAwayOnCeiling())
                        {
                            return;
                        }
                        if (MoveAwayOnGround())
                        {
                            return;
                        }
                        // Switches to throwing once the player is beyond 40 units and the too-far
                        // timer has passed 12, or once the middle-band timer has passed 7. Only
                        // RubberBand fills these timers, so they do not grow during the getaway
                        // window.
                        if ((positioningInfo.SqrFlatDistToPlayer > 40 * 40 && timeTooFar > 12f) || timeMiddle > 7f)
                        {
                            SetState(DJState.VINYLATTACK);
                            return;
                        }
                        // A vinyl hit always interrupts; a plain trigger hit counts only when more
                        // than 5 s have passed since the last impact.
                        if (hitByVinyl || (wasHit && Time.time - lastEscapeTime > 5f))
                        {
                            if (currentMovementPosition == MovementPosition.CEILING)
                            {
                                nextState = DJState.VINYLIMPACT;
                                SetState(DJState.JUMPDOWN);
                                return;
                            }
                            SetState(DJState.VINYLIMPACT);
                        }

                        break;
                    }
                case DJState.VINYLIMPACT:
                    {
                        // Impacts hold the boss on the ground: baseOffset is forced to 0 on every
                        // frame.
                        baseOffset = 0;
                        UpdateNodes();
                        AdjustRequiredMovementPosition();
                        // After 4 s the boss turns to its next node and drives toward it, half a
                        // second before the 4.5 s check can leave the state.
                        if (stateTime > 4f)
                        {
                            navmeshMovement.LookAtPosition(route[nextRouteNode].position, false);
                            navmeshMovement.MoveToStaticTarget(route[nextRouteNode].position, false);
                        }
                        // A plain hit after the first 0.5 s becomes a kick impact. A further vinyl
                        // hit re-enters VINYLIMPACT, which restarts stateTime and the 4.5 s wait.
                        if (wasHit && stateTime > 0.5f)
                        {
                            SetState(DJState.KICKIMPACT);
                            return;
                        }
                        if (hitByVinyl)
                        {
                            SetState(DJState.VINYLIMPACT);
                            return;
                        }
                        if (stateTime > 4.5)
                        {
                            if (MoveAwayOnCeiling())
                            {
                                return;
                            }
                            if (MoveAwayOnGround())
                            {
                                return;
                            }
                        }

                        break;
                    }
                case DJState.KICKIMPACT:
                    {
                        baseOffset = 0;
                        AdjustRequiredMovementPosition();
                        UpdateNodes();
                        // KICKIMPACT is only entered from VINYLIMPACT, so the boss is on the
                        // ground here and the MoveAway calls always change state once 1.5 s have
                        // passed. Because HP drops on entry, a fatal kick reaches the HP check on
                        // the first update.
                        if (stateTime > 1.5f)
                        {
                            if (MoveAwayOnCeiling())
                            {
                                return;
                            }
                            if (MoveAwayOnGround())
                            {
                                return;
                            }
                        }
                        if (HP <= 0)
                        {
                            SetState(DJState.DIE);
                            return;
                        }

                        break;
                    }
                case DJState.JUMPUP:
                    {
                        // The rise starts 0.41 s into the jump and reaches targetBaseOffset 0.25 s
                        // later, with the factor (stateTime - 0.41) * 4 clamped by Mathf.Lerp.
                        if (stateTime > 0.41f)
                        {
                            baseOffset = Mathf.Lerp(0f, targetBaseOffset, (stateTime - 0.41f) * 4f);
                        }
                        // The queued follow-up state is entered after 1 s, once the rise has
                        // finished.
                        if (stateTime > 0.1f + 0.9f)
                        {
                            if (nextState == DJState.MINEATTACK)
                            {
                                SetState(DJState.MINEATTACK);
                                nextState = DJState.NONE;
                                return;
                            }
                            if (nextState == DJState.VINYLATTACK)
                            {
                                SetState(DJState.VINYLATTACK);
                                nextState = DJState.NONE;
                                return;
                            }
                        }

                        break;
                    }
                case DJState.JUMPDOWN:
                    {
                        // t is negative for the first 0.1 s, so the offset holds at
                        // dropDownHeight, then falls to 0 at stateTime 0.6. Mathf.Lerp clamps t,
                        // so baseOffset becomes exactly 0 and the equality test holds.
                        float t = (stateTime - 0.1f) * 2f;
                        baseOffset = Mathf.Lerp(dropDownHeight, 0, t);
                        if (baseOffset == 0f)
                        {
                            // && binds tighter than ||, so a vinyl-impact drop hands over after
                            // 0.6 s and any other drop after 1 s.
                            if (nextState == DJState.VINYLIMPACT && stateTime > .5f + 0.1f || stateTime > 1f)
                            {
                                if (nextState == DJState.MINEATTACK)
                                {
                                    SetState(DJState.MINEATTACK);
                                    nextState = DJState.NONE;
                                    return;
                                }
                                if (nextState == DJState.VINYLATTACK)
                                {
                                    SetState(DJState.VINYLATTACK);
                                    nextState = DJState.NONE;
                                    return;
                                }
                                if (nextState == DJState.VINYLIMPACT)
                                {
                                    SetState(DJState.VINYLIMPACT);
                                    nextState = DJState.NONE;
                                    return;
                                }
                            }
                        }

                        break;
                    }
                case DJState.DIE:
                    {
                        // The body stays for 10 s; IsDead already reports true from 4 s.
                        if (stateTime > 10f)
                        {
                            SetBasicState(BasicEnemyState.UNACTIVE);
                        }

                        break;
                    }
            }
        }

        private void ExitState(DJState state)
        {
            switch (state)
            {
                case DJState.IDLE:
                    {
                        break;
                    }
                case DJState.MINEATTACK:
                    {
                        break;
                    }
                case DJState.VINYLIMPACT:
                    {
                        break;
                    }
                case DJState.JUMPUP:
                    {
                        break;
                    }
                case DJState.JUMPDOWN:
                    {
                        break;
                    }
                case DJState.DIE:
                    {
                        break;
                    }
            }
        }

        protected override void EnteringUnactiveState()
        {
            base.EnteringUnactiveState();
        }

        /// <summary>
        /// Finds the route node nearest the player, where the first of equal distances wins, and
        /// compares it with the previous nearest node to set movingForward. A higher index, or a
        /// move from the last node to node 0, counts as forward. Otherwise a lower index counts as
        /// backward, and an unchanged node leaves movingForward as it was.
        /// </summary>
        private void CalcPlayerDirection()
        {
            lastClosestNode = closestNode;
            float closestDistance = float.MaxValue;
            for (int i = 0; i < route.Count; i++)
            {
                float distance = Vector3.Distance(player.tf.position, route[i].position);
                if (distance < closestDistance)
                {
                    closestNode = i;
                    closestDistance = distance;
                }
            }
            if (closestNode > lastClosestNode || (lastClosestNode == route.Count - 1 && closestNode == 0))
            {
                movingForward = true;
                return;
            }
            if (closestNode < lastClosestNode || (closestNode == route.Count - 1 && lastClosestNode == 0))
            {
                movingForward = false;
            }
        }

        /// <summary>
        /// Counts the steps around the loop from the player's nearest node to the boss's next node,
        /// first in the player's travel direction (stepsWithPlayer) and then against it (stepsAgainstPlayer). The escape
        /// direction is set to whichever way is shorter, and a tie leaves it unchanged. Both loops
        /// end because nextRouteNode is always a valid index.
        /// </summary>
        private void CalcForwardDist()
        {
            int stepsWithPlayer = 0;
            int stepsAgainstPlayer = 0;
            if (movingForward)
            {
                int stepNode = closestNode;
                while (stepNode != nextRouteNode)
                {
                    stepNode++;
                    if (stepNode == route.Count)
                    {
                        stepNode = 0;
                    }
                    stepsWithPlayer++;
                }
                stepNode = closestNode;
                while (stepNode != nextRouteNode)
                {
                    stepNode--;
                    if (stepNode == -1)
                    {
                        stepNode = route.Count - 1;
                    }
                    stepsAgainstPlayer++;
                }
                // With 10 nodes, the player moving forward, closestNode 2 and nextRouteNode 5,
                // stepsWithPlayer is 3 and stepsAgainstPlayer is 7, so a backward escape direction
                // is turned forward.
                if (stepsAgainstPlayer < stepsWithPlayer && escapeDirForward)
                {
                    escapeDirForward = false;
                    return;
                }
                if (stepsAgainstPlayer > stepsWithPlayer && !escapeDirForward)
                {
                    escapeDirForward = true;
                    return;
                }
            }
            else
            {
                int stepNode = closestNode;
                while (stepNode != nextRouteNode)
                {
                    stepNode--;
                    if (stepNode == -1)
                    {
                        stepNode = route.Count - 1;
                    }
                    stepsWithPlayer++;
                }
                stepNode = closestNode;
                while (stepNode != nextRouteNode)
                {
                    stepNode++;
                    if (stepNode == route.Count)
                    {
                        stepNode = 0;
                    }
                    stepsAgainstPlayer++;
                }
                if (stepsAgainstPlayer < stepsWithPlayer && !escapeDirForward)
                {
                    escapeDirForward = true;
                    return;
                }
                if (stepsAgainstPlayer > stepsWithPlayer && escapeDirForward)
                {
                    escapeDirForward = false;
                }
            }
        }

        /// <summary>
        /// Refreshes the player's direction and the escape direction, then advances to the
        /// following node once the boss is within 2 flat units of nextRouteNode. Because
        /// GetNextNode follows escapeDirForward, a change of direction only takes effect once the
        /// current target node is reached.
        /// </summary>
        private void UpdateNodes()
        {
            CalcPlayerDirection();
            CalcForwardDist();
            Vector3 toNextRouteNode = route[nextRouteNode].position - tf.position;
            // Height is dropped, so arrival still counts while the boss rides the ceiling with a
            // large baseOffset.
            toNextRouteNode.y = 0f;
            int nextNode = GetNextNode(nextRouteNode);
            Vector3 toFollowingNode = route[nextNode].position - tf.position;
            toFollowingNode.y = 0f;
            if (toNextRouteNode.magnitude < 2f)
            {
                currentRouteNode = nextRouteNode;
                nextRouteNode = nextNode;
            }
        }

        /// <summary>
        /// Steps one node in escapeDirForward's direction and wraps at both ends: with 10 nodes, 9
        /// goes to 0 forward and 0 goes to 9 backward.
        /// </summary>
        private int GetNextNode(int curNode)
        {
            int node = curNode;
            if (escapeDirForward)
            {
                node++;
            }
            else
            {
                node--;
            }
            if (node >= route.Count)
            {
                node = 0;
            }
            if (node < 0)
            {
                node = route.Count - 1;
            }
            return node;
        }

        /// <summary>
        /// Uses three bands of flat distance. Under 8 units, the too-near timer grows at twice real
        /// time and speed moves toward tooCloseSpeed. Beyond 30, the too-far timer grows and speed
        /// moves toward tooFarSpeed. In between, the middle timer grows and speed moves toward
        /// normalSpeed. The timer is the Lerp factor from the current speed, so after half a second
        /// too near the speed is fully tooCloseSpeed.
        /// </summary>
        private void RubberBand()
        {
            if (positioningInfo.SqrFlatDistToPlayer < 8f * 8f)
            {
                timeTooNear += Core.dt * 2f;
                if (timeTooFar > 0f)
                {
                    // Timers drain only while above zero, so the last drain step can leave one
                    // slightly below 0.
                    timeTooFar -= Core.dt * 4f;
                }
                if (timeMiddle > 0f)
                {
                    timeMiddle -= Core.dt * 4f;
                }
                navmeshMovement.SetMovementSpeed(Mathf.Lerp(navmeshMovement.MovementSpeed, tooCloseSpeed, timeTooNear));
                return;
            }
            if (positioningInfo.SqrFlatDistToPlayer > 30 * 30)
            {
                if (timeTooNear > 0f)
                {
                    timeTooNear -= Core.dt * 2f;
                }
                if (timeMiddle > 0f)
                {
                    timeMiddle -= Core.dt * 2f;
                }
                timeTooFar += Core.dt;
                navmeshMovement.SetMovementSpeed(Mathf.Lerp(navmeshMovement.MovementSpeed, tooFarSpeed, timeTooFar));
                return;
            }
            if (timeTooNear > 0f)
            {
                timeTooNear -= Core.dt * 2f;
            }
            if (timeTooFar > 0f)
            {
                timeTooFar -= Core.dt * 2f;
            }
            timeMiddle += Core.dt;
            navmeshMovement.SetMovementSpeed(Mathf.Lerp(navmeshMovement.MovementSpeed, normalSpeed, timeMiddle));
        }

        /// <summary>
        /// Called on the IDLE, VINYLATTACK and impact entries, so the bands and the VINYLATTACK
        /// switch count from zero after each of them.
        /// </summary>
        private void ResetRubberBand()
        {
            timeTooFar = 0;
            timeTooNear = 0;
            timeMiddle = 0;
        }

        private void UpdateAttackTimer()
        {
            attackTimer += Core.dt;
        }

        private void ResetAttackTimer()
        {
            attackTimer = 0f;
        }

        /// <summary>
        /// Feeds the agent's actual speed into the animator's movementSpeed parameter; only
        /// MINEATTACK calls it.
        /// </summary>
        private void SetAnimationMovementSpeed()
        {
            float magnitude = navmeshMovement.Agent.velocity.magnitude;
            animations.SetFloatParameter(movementSpeedHash, magnitude);
        }

        /// <summary>
        /// Unlike AdjustRequiredMovementPosition, this sets a ceiling target only on a hit and
        /// leaves both fields unchanged on a miss.
        /// </summary>
        private void AdjustRequiredBaseOffset()
        {
            // The probe starts at the ground point under the boss, its position minus the current
            // agent offset, and looks up to 10 units.
            if (Physics.Raycast(tf.position - navmeshMovement.Agent.baseOffset * Vector3.up, Vector3.up, out RaycastHit raycastHit, 10f, ceilignCheckLayerMask, QueryTriggerInteraction.Ignore))
            {
                targetBaseOffset = raycastHit.point.y - (tf.position.y - navmeshMovement.Agent.baseOffset);
                targetMovementPosition = MovementPosition.CEILING;
            }
        }

        /// <summary>
        /// A next node can send the boss to the ceiling only if its name contains "Up", and only
        /// when the upward probe finds a ceiling within 10 units. Example: tf.position.y 5 with
        /// baseOffset 5 puts the ground at 0, and a ceiling hit at y 6 gives targetBaseOffset 6.
        /// </summary>
        private void AdjustRequiredMovementPosition()
        {
            if ((route[nextRouteNode]).name.Contains("Up"))
            {
                if (Physics.Raycast(tf.position - navmeshMovement.Agent.baseOffset * Vector3.up, Vector3.up, out RaycastHit raycastHit, 10f, ceilignCheckLayerMask, QueryTriggerInteraction.Ignore))
                {
                    targetBaseOffset = raycastHit.point.y - (tf.position.y - navmeshMovement.Agent.baseOffset);
                    targetMovementPosition = MovementPosition.CEILING;
                    return;
                }
                targetBaseOffset = 0f;
                targetMovementPosition = MovementPosition.GROUND;
                return;
            }
            targetBaseOffset = 0f;
            targetMovementPosition = MovementPosition.GROUND;
        }

        /// <summary>
        /// Returns true when it changed state, so the caller stops handling the old state this
        /// frame. On the ground with a ground target it starts MINEATTACK unless already in it; on
        /// the ceiling with a ground target it starts a drop with MINEATTACK to follow.
        /// </summary>
        private bool MoveAwayOnGround()
        {
            bool changedState = false;
            if (currentMovementPosition == MovementPosition.GROUND && targetMovementPosition == MovementPosition.GROUND && djState != DJState.MINEATTACK)
            {
                SetState(DJState.MINEATTACK);
                changedState = true;
            }
            if (currentMovementPosition == MovementPosition.CEILING && targetMovementPosition == MovementPosition.GROUND)
            {
                SetState(DJState.JUMPDOWN);
                nextState = DJState.MINEATTACK;
                changedState = true;
            }
            return changedState;
        }

        /// <summary>
        /// Handles a ceiling target the same way MoveAwayOnGround handles a ground target: it
        /// starts MINEATTACK when already on the ceiling, or jumps up with MINEATTACK to follow.
        /// Callers try it first.
        /// </summary>
        private bool MoveAwayOnCeiling()
        {
            bool changedState = false;
            if (currentMovementPosition == MovementPosition.CEILING && targetMovementPosition == MovementPosition.CEILING && djState != DJState.MINEATTACK)
            {
                SetState(DJState.MINEATTACK);
                changedState = true;
            }
            if (currentMovementPosition == MovementPosition.GROUND && targetMovementPosition == MovementPosition.CEILING)
            {
                SetState(DJState.JUMPUP);
                nextState = DJState.MINEATTACK;
                changedState = true;
            }
            return changedState;
        }

        /// <summary>
        /// Only raises the flag; the active state reacts on its next update.
        /// </summary>
        public void HitByVinyl()
        {
            hitByVinyl = true;
        }

        /// <summary>
        /// Death is reported only after 4 s in DIE with HP at or below zero, while UpdateState
        /// keeps the boss active until 10 s.
        /// </summary>
        public override bool IsDead()
        {
            return HP <= 0 && djState == DJState.DIE && stateTime >= 4f;
        }

        public override void OnTriggerEnter(Collider other)
        {
            base.OnTriggerEnter(other);
            // Entering a collider on layer 18 sets wasHit, which MINEATTACK and VINYLIMPACT read.
            if (other.gameObject.layer == 18)
            {
                wasHit = true;
                return;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Stops the driving loop so it does not keep playing after the boss is destroyed.
            StopDrivingLoopSound(moveLoopAudioSource);
        }
    }
}
