/*
 * Drives a police sniper enemy through its own state machine, layered on BasicEnemy's spawning,
 * active and unactive lifecycle. Setup wires the helper components once, and EnteringActiveState
 * resets health, flags and the gun, then starts in IDLE. On each active frame UpdateState advances
 * stateTime and checks transitions; in most states the hit check runs first, followed by backing
 * off or defending, attacking, and finally approaching. SetState always runs ExitState for the old
 * state before applying the new state's entry actions, so cleanup such as hiding the laser also
 * happens on interrupts. At zero HP the cop either lies down for good or runs to the nearest
 * reachable police tube and leaves through it.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Reptile
{
    public class SniperCop : BasicEnemy
    {
        /// <summary>
        /// States of the cop's own AI, advanced only while the BasicEnemy state is ACTIVE; RUNAWAY
        /// and RETURN form the escape path through a police tube after defeat.
        /// </summary>
        public enum SniperCopState
        {
            IDLE,
            MOVECLOSER,
            BACKOFF,
            AIMING,
            ATTACK,
            RELOAD,
            HITRESPONSE,
            DIE,
            RUNAWAY,
            RETURN
        }

        [SerializeField] EnemyNavmeshMovement navmeshMovement;
        [SerializeField] EnemyAnimations animations;
        [SerializeField] EnemyHitResponse hitBoxResponse;
        [SerializeField] EnemyLockOnAiming aiming;
        [SerializeField] EnemyFirearm firearm;
        [SerializeField] EnemyTargets targets;
        [SerializeField] EnemyVoices enemyVoices;
        [SerializeField] Transform aimReferenceTransform;
        [SerializeField] LineRenderer line;
        [SerializeField] Transform laserPointerStart;
        [SerializeField] private LayerMask targetVisualLayerMask;
        [SerializeField] Renderer sprayedVisual;
        [SerializeField] EnemyGraffitiSpotDamager graffitiSpotDamager;
        [SerializeField] UpdateGraffitiOnOtherJuggledEnemies graffitiUpdater;

        /// <summary>
        /// Animator state and parameter names are hashed once per instance, so PlayAnim and
        /// SetFloatParameter avoid string lookups every frame.
        /// </summary>
        int idleAgroHash = Animator.StringToHash("idleAgro");
        int idleRunAwayHash = Animator.StringToHash("idleRunAway");
        int moveShuffleHash = Animator.StringToHash("moveShuffle");
        int moveRunHash = Animator.StringToHash("moveRun");
        int runAwayHash = Animator.StringToHash("runAway");
        int runAwayBHash = Animator.StringToHash("runAwayB");
        int gunLoweredHash = Animator.StringToHash("gunLowered");
        int gunAimHash = Animator.StringToHash("gunAim");
        int gunShootHash = Animator.StringToHash("gunShoot");
        int gunReloadHash = Animator.StringToHash("gunReload");
        int lieDownHash = Animator.StringToHash("lieDown");
        int vaultFenceHash = Animator.StringToHash("vaultFence");
        int jumpDownHash = Animator.StringToHash("jumpDown");
        int jumpDownLandHash = Animator.StringToHash("jumpDownLand");
        int moveDirectionXHash = Animator.StringToHash("moveDirectionX");
        int moveDirectionYHash = Animator.StringToHash("moveDirectionY");
        int aimAngleHash = Animator.StringToHash("aimAngle");

        /// <summary>
        /// Gates the engage voice line. It is cleared after the line plays, re-armed with about a
        /// 20% chance on each later entry into AIMING, and reset on every activation.
        /// </summary>
        private bool canPlayEngageVO = true;

        private GameObject lineObject;
        SniperCopState sniperCopState;
        SniperCopState lastState;
        /// <summary>
        /// Seconds since the last SetState. AIMING also jumps it to 3.5 on lock-on, and RUNAWAY
        /// holds it at 0 while the cop is on screen.
        /// </summary>
        float stateTime;
        /// <summary>
        /// These record which target-marker clip was last played during AIMING, so each clip is
        /// triggered only on a change; ExitState clears both.
        /// </summary>
        bool lockedOn;
        bool aboutToFire;
        /// <summary>
        /// One-shot flags for the death hit pause and the death scream, cleared on each activation.
        /// </summary>
        bool didDeathPause;
        bool didDeathScream;

        /// <summary>
        /// Captured in Setup so every respawn can put the sprayed overlay back to its unsprayed
        /// material.
        /// </summary>
        Material normalGraffitiMaterial;
        /// <summary>
        /// Picked on each activation: runAway roughly 60% of the time, otherwise runAwayB.
        /// </summary>
        private int selectedRunAwayHash;

        /// <summary>
        /// After defeat, this holds the chosen tube and the return point it handed out when
        /// claimed. Both drive RUNAWAY and RETURN, and the claim is released when the cop becomes
        /// unactive.
        /// </summary>
        private Vector3 returnPos;
        private PoliceTubeSpawner targetPoliceTube;

        /// <summary>
        /// Non-null means the gun has already been dropped in this life, so at most one loose copy
        /// is spawned.
        /// </summary>
        private GameObject looseWeapon;
        /// <summary>
        /// Phase accumulator for the blinking laser while locked on; SetLine wraps it into [0, 1).
        /// </summary>
        float targetColorTimer;

        #region state oriented stuff

        /// <summary>
        /// Runs once to connect the helper components to this enemy and to each other. lineObject
        /// has to be cached here before SetLine is called, because SetLine toggles it.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();

            animations.Init(this);
            hitBoxResponse.Init(this, player, positioningInfo, navmeshMovement, animations);
            navmeshMovement.Init(this, positioningInfo, player);
            firearm.Init(this, positioningInfo);
            aiming.Init(this, player, positioningInfo, firearm);
            targets.Init();
            lineObject = line.gameObject;
            enemyVoices.Init();

            SetLine(false);
            targets.SetOffTargetVisuals();

            graffitiSpotDamager.Init(this);
            normalGraffitiMaterial = sprayedVisual.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            graffitiUpdater.Init(this);
        }

        /// <summary>
        /// Makes the cop inert and clean while it spawns: navigation and hit detection are off, the
        /// gun layer is off, spray marks are hidden and restored to the original material, and
        /// graffiti spots are reset and disabled.
        /// </summary>
        protected override void EnterSpawningState()
        {
            base.EnterSpawningState();

            navmeshMovement.Deactivate();
            hitBoxResponse.Deactivate();
            LowerGun();
            sprayedVisual.enabled = false;
            sprayedVisual.GetComponent<SkinnedMeshRenderer>().sharedMaterial = normalGraffitiMaterial;
            graffitiSpotDamager.ResetGraffitiSpots();
            graffitiSpotDamager.SetGraffitiSpotsActive(false);
        }

        protected override void UpdateSpawning()
        {
            base.UpdateSpawning();

            // Switches to ACTIVE as soon as basicStateTime becomes positive.
            if (basicStateTime > 0)
            {
                SetBasicState(BasicEnemyState.ACTIVE);
            }
        }

        protected override void EnteringActiveState()
        {
            base.EnteringActiveState();

            navmeshMovement.Activate();
            hitBoxResponse.Activate();
            // Health is refilled on each activation, since HP reaching zero is what drives the
            // defeat path.
            HP = fullHP;

            selectedRunAwayHash = Random.value < 0.6f ? runAwayHash : runAwayBHash;

            // Clearing these lets a reused instance drop its gun again and search for a fresh
            // tube.
            looseWeapon = null;
            targetPoliceTube = null;

            // Re-equips the firearm, which a previous defeat may have unequipped when the gun was
            // dropped.
            firearm.Equip(true);
            SetLine(false);
            targets.SetOffTargetVisuals();
            SetState(SniperCopState.IDLE);
            didDeathPause = false;
            didDeathScream = false;
            canPlayEngageVO = true;
        }

        /// <summary>
        /// Records the old state, runs its exit cleanup, resets stateTime, then applies the new
        /// state's entry actions. Calling it with the current state runs both exit and entry again.
        /// </summary>
        void SetState(SniperCopState targetState)
        {
            lastState = sniperCopState;
            ExitState(sniperCopState);
            sniperCopState = targetState;
            stateTime = 0;

            switch (sniperCopState)
            {
                case SniperCopState.IDLE:
                {
                    ReadyGun();
                    targets.SetOffTargetVisuals();
                    break;
                }
                case SniperCopState.MOVECLOSER:
                {
                    navmeshMovement.MoveToPlayer(5.0f);
                    navmeshMovement.LookAtPlayer();
                    navmeshMovement.SetMovementSpeed(5f);
                    ReadyGun();
                    targets.SetOffTargetVisuals();
                    break;
                }
                case SniperCopState.BACKOFF:
                {
                    navmeshMovement.LookAtPlayer();
                    navmeshMovement.SetMovementSpeed(3f);
                    ReadyGun();
                    targets.SetOffTargetVisuals();
                    break;
                }
                case SniperCopState.AIMING:
                {
                    animations.PlayAnim(idleAgroHash);
                    // Targeting its own position keeps the agent standing still while it aims.
                    navmeshMovement.MoveToStaticTarget(tf.position);
                    aiming.ResetAiming();
                    AimGun();
                    targets.SetOnTargetVisuals();

                    if (canPlayEngageVO)
                    {
                        enemyVoices.PlayEngage();
                        canPlayEngageVO = false;
                    }
                    else
                    {
                        if (Random.value > 0.8f) //chance to play the engage audio again
                        {
                            canPlayEngageVO = true;
                        }
                    }

                    break;
                }
                case SniperCopState.ATTACK:
                {
                    animations.PlayAnim(idleAgroHash);
                    ShootGun();
                    navmeshMovement.MoveToStaticTarget(tf.position);
                    // The single shot fires on entry, from the muzzle toward the aiming target
                    // plus CalculateAimOffset.
                    firearm.Shoot(firearm.Muzzle.position, ((aiming.GetTargetPos() + CalculateAimOffset()) - firearm.Muzzle.position).normalized);
                    targets.SetOffTargetVisuals();
                    break;
                }
                case SniperCopState.RELOAD:
                {
                    animations.PlayAnim(idleAgroHash);
                    ReloadGun();
                    navmeshMovement.BackOffIfPossible(20f, 5f);
                    targets.SetOffTargetVisuals();
                    break;
                }
                case SniperCopState.HITRESPONSE:
                {
                    // The death scream plays only on the first hit that leaves HP at or below
                    // zero; later hits and all non-lethal hits play the hurt line.
                    if (HP <= 0 && !didDeathScream)
                    {
                        enemyVoices.PlayDeath();
                        didDeathScream = true;
                    }
                    else
                    {
                        enemyVoices.PlayHurt();
                    }

                    LowerGun();
                    targets.SetOffTargetVisuals();
                    // Spray hits reveal the sprayed overlay, which stays visible until the next
                    // spawn hides it.
                    if (hitBoxResponse.IncomingHitType == EnemyHitResponse.HitType.SPRAY) sprayedVisual.enabled = true;
                    break;
                }
                case SniperCopState.DIE:
                {
                    // Reached after defeat when no tube was found. The cop stays down, stops
                    // navigating, reports the crime and unsubscribes from combat arbitration.
                    hitBoxResponse.SetStayDownOnDeathThisTime(true);
                    navmeshMovement.StopObstacleAvoidance();
                    navmeshMovement.StopMoving();
                    ReportCrime();
                    worldHandlerInstance.UnsubscribeToCombatArbiter(this);
                    break;
                }
                case SniperCopState.RUNAWAY:
                {
                    // The cop runs for the claimed return point at a slightly randomised speed,
                    // facing the direction it travels.
                    navmeshMovement.MoveToStaticTarget(returnPos, true);
                    navmeshMovement.LookAtMoveDir();
                    navmeshMovement.SetMovementSpeed(Random.Range(6.0f, 6.5f));
                    break;
                }
                case SniperCopState.RETURN:
                {
                    navmeshMovement.MoveToStaticTarget(targetPoliceTube.GetSpawnTransform().position);
                    // Parenting to the tube's spawn transform makes the cop follow that transform
                    // as it moves.
                    tf.parent = targetPoliceTube.GetSpawnTransform();
                    break;
                }
            }
        }

        protected override void UpdateActive()
        {
            base.UpdateActive();

            UpdateState();
        }

        void UpdateState()
        {
            // Advanced before any state logic, so every threshold below compares the seconds spent
            // in the current state.
            stateTime += Core.dt;

            switch (sniperCopState)
            {
                case SniperCopState.IDLE:
                {
                    MovementAnimation();

                    // The gun is lowered while the agent crosses a navmesh link, such as a vault,
                    // a drop or an escalator, and readied elsewhere.
                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        LowerGun();
                    }
                    else
                    {
                        ReadyGun();
                    }

                    // Each helper switches state itself and returns true, so break skips the
                    // remaining checks this frame; IDLE falls through to MOVECLOSER when nothing
                    // else applies.
                    if (DoKnockBackIfHit()) break;
                    if (BackOfOrDefendIfNecessary()) break;
                    if (AttackIfInRangeAndAble()) break;
                    SetState(SniperCopState.MOVECLOSER);
                    break;
                }
                case SniperCopState.MOVECLOSER:
                {
                    MovementAnimation();

                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        LowerGun();
                    }
                    else
                    {
                        ReadyGun();
                    }

                    if (DoKnockBackIfHit()) break;
                    if (AttackIfInRangeAndAble()) break;
                    // Approaching gives up after 3 seconds and returns to IDLE so the choices are
                    // checked again.
                    if (stateTime > 3f) SetState(SniperCopState.IDLE);
                    break;
                }
                case SniperCopState.BACKOFF:
                {
                    MovementAnimation();

                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        LowerGun();
                    }
                    else
                    {
                        ReadyGun();
                    }

                    // Within 5 units (25 squared), the cop retreats at speed 6 facing where it
                    // goes. Farther out, it backs off at speed 3 while still facing the player.
                    if (positioningInfo.SqrDistToPlayer <= 25f)
                    {
                        navmeshMovement.SetMovementSpeed(6f);
                        navmeshMovement.LookAtMoveDir();
                    }
                    else
                    {
                        navmeshMovement.SetMovementSpeed(3f);
                        navmeshMovement.LookAtPlayer();
                    }

                    if (DoKnockBackIfHit()) break;
                    // Backing off is reconsidered only after the current retreat move has
                    // finished.
                    if(navmeshMovement.CurrentMovementState == EnemyNavmeshMovement.MovementState.IDLE)
                    {
                        if (BackOfOrDefendIfNecessary()) break;
                    }

                    // While closer than 10 units, the cop keeps retreating instead of attacking or
                    // going idle.
                    if (positioningInfo.DistToPlayer < 10f) break;
                    if (AttackIfInRangeAndAble()) break;
                    SetState(SniperCopState.IDLE);
                    break;
                }
                case SniperCopState.AIMING:
                {
                    aiming.AimingUpdate();
                    navmeshMovement.LookAtPosition(aiming.GetTargetPos(), true);
                    Vector3 targetPos = aiming.GetTargetPos();
                    RaycastHit hit;
                    // The target marker is placed at the first surface hit along the
                    // muzzle-to-target ray, up to 200 units on targetVisualLayerMask. The marker
                    // is hidden when nothing is hit.
                    if (Physics.Raycast(firearm.Muzzle.position, (targetPos - firearm.Muzzle.position).normalized, out hit, 200f, targetVisualLayerMask))
                    {
                        targets.SetOnTargetVisuals();
                        targets.targetVisualTf.position = hit.point;
                        // Zeroing y turns the marker only around the vertical axis, so it faces
                        // the cop horizontally.
                        Vector3 flatAngle = transform.position - hit.point;
                        flatAngle.y = 0;
                        targets.targetVisualTf.rotation = Quaternion.LookRotation(flatAngle);
                    }
                    else
                    {
                        targets.SetOffTargetVisuals();
                    }
                    SetLine(true);
                    SetAimAngle();

                    // Aiming runs in two phases. Before 3.5 s, the marker opens or closes as
                    // lock-on changes, and gaining lock jumps stateTime to 3.5 so the warning
                    // phase starts at once. After that, the about-to-fire clips play, repeated
                    // only when the lock state flips.
                    if (stateTime < 3.5f)
                    {
                        if (aiming.LockOn)
                        {
                            if (!lockedOn)
                            {
                                stateTime = 3.5f;
                                targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualClose");
                                lockedOn = true;
                            }
                        }
                        else
                        {
                            if (lockedOn)
                            {
                                targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualOpen");
                            }
                            lockedOn = false;
                        }
                    }
                    else
                    {
                        if (!aboutToFire || aiming.LockOn != lockedOn)
                        {
                            if (aiming.LockOn)
                            {
                                targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualAboutToFire");
                                lockedOn = true;
                            }
                            else
                            {
                                targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualAboutToFireOpen");
                                lockedOn = false;
                            }
                            aboutToFire = true;
                        }
                    }

                    if (DoKnockBackIfHit()) break;
                    // Fires after 5 s of aiming, or after 2 s when the player is under direct
                    // threat. A lock gained under threat fires in that same frame, since stateTime
                    // becomes 3.5. Without threat, a lock at 1.2 s fires once stateTime passes 5,
                    // about 1.5 s later.
                    if (stateTime > 5 || (stateTime > 2 && UnderDirectThreat()))
                    {
                        SetState(SniperCopState.ATTACK);
                    }

                    break;
                }
                case SniperCopState.ATTACK:
                {
                    if (DoKnockBackIfHit()) break;
                    // Waits 0.5 s after the shot, then chooses between reloading, attacking again
                    // and IDLE.
                    if (stateTime > 0.5f)
                    {
                        if (ReloadIfNecessary()) break;
                        if (AttackIfInRangeAndAble()) break;
                        SetState(SniperCopState.IDLE);
                    }

                    break;
                }
                case SniperCopState.RELOAD:
                {
                    if (!firearm.Reloading) animations.PlayAnim(idleAgroHash);
                    
                    MovementAnimation();
                    navmeshMovement.SetMovementSpeed(3f);
                    navmeshMovement.LookAtPlayer();

                    if (DoKnockBackIfHit()) break;
                    // The cop stays in RELOAD while the firearm reports reloading, then
                    // re-evaluates much like IDLE.
                    if (!firearm.Reloading)
                    {
                        if (BackOfOrDefendIfNecessary()) break;
                        if (AttackIfInRangeAndAble()) break;
                        SetState(SniperCopState.IDLE);
                    }
                    
                    break;
                }
                case SniperCopState.HITRESPONSE:
                {
                    // Graffiti spots are exposed only while the cop is knocked down, the player is
                    // airborne within 4 units, and DiffToPlayer.y is below 2.
                    if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKDOWN
                        && positioningInfo.DistToPlayer < 4f && positioningInfo.DiffToPlayer.y < 2f
                        && !player.IsGrounded())
                    {
                        graffitiSpotDamager.SetGraffitiSpotsActive(true);
                    }
                    else
                    {
                        graffitiSpotDamager.SetGraffitiSpotsActive(false);
                    }

                    // A killing blow, except boost, special-air and explosion hits, bounces the
                    // player once after 0.06 s in this state. It also triggers a hit pause lasting
                    // the bounce's hitpause plus 0.1 s.
                    if (HP == 0 && stateTime > 0.06f && !didDeathPause &&
                        hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.PLAYER_BOOST &&
                        hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.PLAYER_SPECIALAIR &&
                        hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.EXPLOSION)
                    {
                        player.hitBounceAbility.Trigger(tf.position, 0.5f, HitBounceAbility.BounceType.PLAIN_BOUNCE);
                        DoHitPause(player.hitBounceAbility.hitpauseDuration + 0.1f, true);
                        didDeathPause = true;
                    }

                    // dropping weapon
                    if (HP <= 0 && looseWeapon == null)
                    {
                        // The gun drops only during a knockback or knockdown. A copy is made at
                        // the held gun's pose before unequipping, then given a box collider, an
                        // upward impulse of 5, a 2-second OneOffVisualEffect lifetime and layer
                        // 21.
                        if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKBACK ||
                            hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKDOWN)
                        {
                            looseWeapon = Instantiate(firearm.VisualRoot);
                            firearm.Equip(false);
                            looseWeapon.transform.position = firearm.VisualRoot.transform.position;
                            looseWeapon.transform.rotation = firearm.VisualRoot.transform.rotation;
                            looseWeapon.AddComponent<BoxCollider>();
                            looseWeapon.AddComponent<Rigidbody>().AddForce(Vector3.up * 5f, ForceMode.Impulse);
                            looseWeapon.AddComponent<OneOffVisualEffect>().duration = 2.0f;
                            looseWeapon.layer = 21;
                        }
                    }

                    if (HP <= 0)
                    {
                        if (hitBoxResponse.State != EnemyHitResponse.HitResponseState.KNOCKBACK ||
                            hitBoxResponse.State != EnemyHitResponse.HitResponseState.KNOCKDOWN ||
                            hitBoxResponse.State != EnemyHitResponse.HitResponseState.SLIDEDOWN)
                        {
                            // find the nearest reachable police tube
                            if (targetPoliceTube == null)
                                targetPoliceTube = WantedManager.instance.GetNearestPoliceTube(tf.position, navmeshMovement.GetAreaMask() | 1 << NavMesh.GetAreaFromName("Jump"));

                            // The tube search uses the agent's area mask plus the Jump area and
                            // repeats until a tube is found. Lying down without a tube ends in
                            // DIE. With a tube, ClaimForReturn is called on every frame of this
                            // branch, and RUNAWAY starts once the cop is lying down.
                            if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.LYINGDOWN &&
                                targetPoliceTube == null)
                            {
                                SetState(SniperCopState.DIE);
                                break;
                            }
                            if (targetPoliceTube != null)
                            {
                                returnPos = targetPoliceTube.ClaimForReturn(tf.position);
                                if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.LYINGDOWN)
                                {
                                    SetState(SniperCopState.RUNAWAY);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // While alive, a new hit restarts the response, and reaching LYINGDOWN
                        // sends the cop back to IDLE.
                        if (DoKnockBackIfHit()) break;
                        if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.LYINGDOWN)
                            SetState(SniperCopState.IDLE);
                    }

                    break;
                }
                case SniperCopState.DIE:
                {
                    // The body is removed only when it is off screen and more than 10 units from
                    // the player (100 squared).
                    if (!WorldHandler.instance.IsReallyInScreen(tf.position) && positioningInfo.SqrDistToPlayer > 10 * 10)
                    {
                        SetBasicState(BasicEnemyState.UNACTIVE);
                    }
                    break;
                }
                case SniperCopState.RUNAWAY:
                {
                    MovementAnimationRunAway();
                    // Holding the timer at zero while visible means the 5-second give-up below
                    // counts only time spent off screen.
                    if (WorldHandler.instance.IsReallyInScreen(tf.position))
                        stateTime = 0;

                    // Within 10 units of the return point, the tube is asked to come up whenever
                    // it is not already in UPTORETURN.
                    if (Vector3.Distance(returnPos, tf.position) < 10f && targetPoliceTube.State != PoliceTubeSpawner.TubeState.UPTORETURN)
                        targetPoliceTube.ComeUpForReturn();

                    if (DoKnockBackIfHit()) break;

                    // RETURN starts only within 0.3 units of the spot, and only after the tube has
                    // been up for more than 1.5 s.
                    if (Vector3.Distance(returnPos, tf.position) < 0.3f && targetPoliceTube.State == PoliceTubeSpawner.TubeState.UPTORETURN && targetPoliceTube.TubeStateTime > 1.5f)
                    {
                        SetState(SniperCopState.RETURN);
                        break;
                    }

                    // The cop gives up and frees its claim after 5 s off screen. It also gives up
                    // after 0.5 s if it has stopped moving or the player is more than 10 units
                    // away.
                    if ((stateTime > 5f) || ((navmeshMovement.GetLocalMovementVelocity().sqrMagnitude == 0 || positioningInfo.DistToPlayer > 10) && stateTime > 0.5f))
                    {
                        targetPoliceTube.UnclaimForReturn();
                        SetBasicState(BasicEnemyState.UNACTIVE);
                    }
                    break;
                }
                case SniperCopState.RETURN:
                {
                    MovementAnimationRunAway();
                    // On arrival, within about 0.32 units (0.1 squared), the cop snaps to the
                    // spawn point, turns off navigation and tells the tube to go down. The
                    // Activated check keeps this to a single run.
                    if ((targetPoliceTube.GetSpawnTransform().position - tf.position).sqrMagnitude < 0.1f &&
                        navmeshMovement.Activated)
                    {
                        tf.position = targetPoliceTube.GetSpawnTransform().position;
                        navmeshMovement.Deactivate();
                        targetPoliceTube.ReadyToGoDown();
                    }

                    // Once the tube has been out of UPTORETURN for more than 2 s, the cop is
                    // unparented, releases its claim, reports the crime and becomes unactive.
                    if (targetPoliceTube.State != PoliceTubeSpawner.TubeState.UPTORETURN && targetPoliceTube.TubeStateTime > 2f)
                    {
                        tf.parent = null;
                        targetPoliceTube.UnclaimForReturn();
                        ReportCrime();
                        worldHandlerInstance.UnsubscribeToCombatArbiter(this);
                        SetBasicState(BasicEnemyState.UNACTIVE);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Cleanup for the state being left. It is read from sniperCopState because SetState calls
        /// this before overwriting that field.
        /// </summary>
        void ExitState(SniperCopState targetState)
        {
            switch (sniperCopState)
            {
                case SniperCopState.AIMING:
                {
                    lockedOn = aboutToFire = false;
                    SetLine(false);
                    break;
                }

                case SniperCopState.HITRESPONSE:
                {
                    // Leaving a hit response while the agent is active but cannot reach the player
                    // from the navmesh also deactivates the enemy.
                    if (navmeshMovement.Agent.isActiveAndEnabled && !navmeshMovement.ValidateCanReachPlayerFromNavmesh())
                    {
                        SetBasicState(BasicEnemyState.UNACTIVE);
                        break;
                    }

                    break;
                }

                case SniperCopState.DIE:
                {
                    // Restores the obstacle avoidance that was stopped on entering DIE.
                    navmeshMovement.StartObstacleAvoidance();
                    break;
                }
            }
        }

        /// <summary>
        /// Releases any tube claim and clears the stay-down-on-death flag that DIE set.
        /// </summary>
        protected override void EnteringUnactiveState()
        {
            base.EnteringUnactiveState();

            targets.SetOffTargetVisuals();
            navmeshMovement.Deactivate();

            if (targetPoliceTube != null)
                targetPoliceTube.UnclaimForReturn();

            hitBoxResponse.SetStayDownOnDeathThisTime(false);
        }

        #endregion

        #region animations

        /// <summary>
        /// On navmesh links this picks a traversal clip: an escalator run with a random value, a
        /// drop and its landing, or otherwise a vault. On flat ground the cop runs above speed √12
        /// ≈ 3.46 when moving forward and shuffles otherwise. Local velocity feeds the blend
        /// parameters.
        /// </summary>
        private void MovementAnimation()
        {
            if (navmeshMovement.IsOnNavMeshLink())
            {
                if (navmeshMovement.IsOnEscalator())
                {
                    animations.PlayAnim(moveRunHash, false, Random.value);
                } 
                else if (navmeshMovement.IsDrop())
                {
                    if (navmeshMovement.Landed)
                    {
                        animations.PlayAnim(jumpDownLandHash, false);
                    }
                    else
                    {
                        animations.PlayAnim(jumpDownHash, false);
                    }
                }
                else
                {
                    animations.PlayAnim(vaultFenceHash, false);
                }
            }
            else
            {
                if(navmeshMovement.GetVelocity().sqrMagnitude > 0)
                {
                    Vector3 moveDirection = navmeshMovement.GetLocalMovementVelocity();

                    if (navmeshMovement.GetVelocity().sqrMagnitude > 12 && moveDirection.z > 0)
                    {
                        animations.PlayAnim(moveRunHash);
                    }
                    else
                    {
                        animations.PlayAnim(moveShuffleHash);
                    }
                    animations.SetFloatParameter(moveDirectionXHash, moveDirection.x);
                    animations.SetFloatParameter(moveDirectionYHash, moveDirection.z);
                }
                else
                {
                    animations.PlayAnim(idleAgroHash);
                }
            }
        }

        /// <summary>
        /// Same structure as MovementAnimation, but with the run-away clips and a lower run
        /// threshold: speed above 2 (4 squared).
        /// </summary>
        private void MovementAnimationRunAway()
        {
            if(navmeshMovement.IsOnNavMeshLink())
            {
                if (navmeshMovement.IsOnEscalator())
                {
                    animations.PlayAnim(selectedRunAwayHash, false, Random.value);
                }
                else if(navmeshMovement.IsDrop())
                {
                    if (navmeshMovement.Landed)
                    {
                        animations.PlayAnim(jumpDownLandHash, false);
                    }
                    else
                    {
                        animations.PlayAnim(jumpDownHash, false);
                    }
                }
                else
                {
                    animations.PlayAnim(vaultFenceHash, false);
                }
            } 
            else
            {
                if (navmeshMovement.GetVelocity().sqrMagnitude > 0)
                {
                    Vector3 moveDirection = navmeshMovement.GetLocalMovementVelocity();

                    if (navmeshMovement.GetVelocity().sqrMagnitude > 4 && moveDirection.z > 0)
                    {
                        animations.PlayAnim(selectedRunAwayHash);
                    }
                    else
                    {
                        animations.PlayAnim(idleRunAwayHash);
                    }
                    animations.SetFloatParameter(moveDirectionXHash, moveDirection.x);
                    animations.SetFloatParameter(moveDirectionYHash, moveDirection.z);
                }
                else
                {
                    animations.PlayAnim(idleRunAwayHash);
                }
            }   
        }

        #endregion

        #region useful functions

        public override bool IsDead()
        {
            return HP <= 0;
        }

        /// <summary>
        /// Animator layer 1 is turned off to lower the gun; the other gun helpers turn it back on
        /// and play a gun clip on it.
        /// </summary>
        void LowerGun()
        {
            animations.SetLayerActivation(1, false);
        }

        void ReadyGun()
        {
            animations.SetLayerActivation(1, true);
            animations.PlayAnim(gunLoweredHash);
        }

        void AimGun()
        {
            animations.SetLayerActivation(1, true);
            animations.PlayAnim(gunAimHash);
        }

        void ShootGun()
        {
            animations.SetLayerActivation(1, true);
            animations.PlayAnim(gunShootHash);
        }

        void ReloadGun()
        {
            animations.SetLayerActivation(1, true);
            animations.PlayAnim(gunReloadHash);
        }

        /// <summary>
        /// Draws the laser from laserPointerStart to the marker plus the aim offset, as three
        /// points with the middle one at 75% of the length. While locked on, the timer gains 10 per
        /// second and wraps at 1, so the line is shown for the upper half of each 0.1 s cycle and
        /// blinks ten times a second. Otherwise it is kept on, and SetActive is called only when
        /// visibility changes.
        /// </summary>
        void SetLine(bool set)
        {
            if (set)
            {
                if (aiming.LockOn)
                {
                    targetColorTimer += 10 * Core.dt;
                    targetColorTimer %= 1f;
                    bool setTargetColor = targetColorTimer > 0.5f;
                    if (lineObject.activeSelf != setTargetColor)
                    {
                        lineObject.SetActive(setTargetColor);
                    }
                }
                else if (!lineObject.activeSelf)
                {
                    lineObject.SetActive(true);
                }

                if (lineObject.activeSelf)
                {
                    line.positionCount = 3;
                    Vector3 dir = (targets.targetVisualTf.position + CalculateAimOffset()) - laserPointerStart.position;
                    float len = dir.magnitude;
                    line.SetPosition(0, laserPointerStart.position);
                    line.SetPosition(1, laserPointerStart.position + dir.normalized * len * 0.75f);
                    line.SetPosition(2, laserPointerStart.position + dir.normalized * len);
                }
            }
            else
            {
                if (lineObject.activeSelf)
                {
                    lineObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Raises the aim point by 1.2 units when locked on or when the player is within 8 units
        /// (64 squared); otherwise there is no offset.
        /// </summary>
        Vector3 CalculateAimOffset()
        {
            Vector3 result = Vector3.zero;

            if (aiming.LockOn || positioningInfo.SqrDistToPlayer < 8f * 8f)
            {
                result = Vector3.up * 1.2f;
            }

            return result;
        }

        /// <summary>
        /// Sends the aim elevation as a signed fraction of 45°: the angle between the direction and
        /// its flattened copy, negative when pointing down. For example, 30° up gives about 0.67,
        /// and 45° down gives -1.
        /// </summary>
        void SetAimAngle()
        {
            Vector3 dir =
                (aiming.GetTargetPos() + CalculateAimOffset() - aimReferenceTransform.position -
                 aimReferenceTransform.right * 0.5f + aimReferenceTransform.right * 0.5f).normalized;
            float flatangle = Vector3.Angle(new Vector3(dir.x, 0, dir.z).normalized, dir);
            float dirDown = dir.y > 0 ? 1 : -1;
            animations.SetFloatParameter(aimAngleHash, dirDown * (flatangle / 45f));
        }

        /// <summary>
        /// True only when the first hit within length, using the fixed layer mask, belongs to layer
        /// 9.
        /// </summary>
        public bool LineOfSight(Transform gunTf, Vector3 dir, float length)
        {
            int playerLm = 2106897;
            RaycastHit hit;
            if (Physics.Raycast(gunTf.position, dir, out hit, length, playerLm) && hit.collider.gameObject.layer == 9)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the hit response whether to react to a hit; if so, the cop switches to HITRESPONSE.
        /// </summary>
        bool DoKnockBackIfHit()
        {
            bool result = hitBoxResponse.RespondToHit();
            if (result)
            {
                SetState(SniperCopState.HITRESPONSE);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Within 15 units with a ready gun, the cop reacts with probability 1 - d²/225, rolled on
        /// each call. For example, at 7.5 units t = 0.25, so the cop reacts about 75% of the time:
        /// it backs off if a spot exists, otherwise it starts aiming. With no ready gun, it only
        /// tries a back-off. Returns false when the state is left unchanged.
        /// </summary>
        bool BackOfOrDefendIfNecessary()
        {
            if (positioningInfo.SqrDistToPlayer < 15f * 15f)
            {
                if (firearm.CanShoot)
                {
                    float t = (positioningInfo.SqrDistToPlayer / (15f * 15f));
                    if (Random.value > t)
                    {
                        if (navmeshMovement.BackOffIfPossible(20f, 5f))
                        {
                            SetState(SniperCopState.BACKOFF);
                            return true;
                        }
                        SetState(SniperCopState.AIMING);
                        return true;
                    }
                }
                else
                {
                    if (navmeshMovement.BackOffIfPossible(20f, 10f))
                    {
                        SetState(SniperCopState.BACKOFF);
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Enters AIMING only when the player is in flat range, the gun can shoot, the ray from
        /// aimReferenceTransform reaches the player, and receivedAttackPermission is set after
        /// RequestAttack(6.0f).
        /// </summary>
        bool AttackIfInRangeAndAble()
        {
            bool result = firearm.IsInRangeFlat() && firearm.CanShoot;
            if (result)
            {
                if (LineOfSight(aimReferenceTransform, positioningInfo.DirToPlayer, positioningInfo.DistToPlayer))
                {
                    RequestAttack(6.0f);
                    if (receivedAttackPermission)
                    {
                        SetState(SniperCopState.AIMING);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Switches to RELOAD whenever the firearm reports it is reloading.
        /// </summary>
        bool ReloadIfNecessary()
        {
            bool result = firearm.Reloading;
            if (result)
            {
                SetState(SniperCopState.RELOAD);
            }
            return result;
        }

        /// <summary>
        /// Direct threat means the player is within 15 units (225 squared) and the cop is really on
        /// screen.
        /// </summary>
        bool UnderDirectThreat()
        {
            return positioningInfo.SqrDistToPlayer < 15f * 15f
                   && WorldHandler.instance.IsReallyInScreen(tf.position);
        }

        /// <summary>
        /// Compares squared distances, so no square root is needed.
        /// </summary>
        bool CheckIfInRange(float range)
        {
            return positioningInfo.SqrDistToPlayer < (range * range);
        }

        #endregion
    }
}
