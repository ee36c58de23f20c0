/*
 * Drives a police enemy through a spawn-then-active lifecycle by layering its own sub-state
 * machine on the BasicEnemy base states. Setup wires the movement, animation, hit, aiming and
 * weapon components to this enemy. The spawning and active-entry hooks reset per-life state, and
 * UpdateActive re-rolls the weapon requirement and then runs UpdateState each frame. SetState is
 * where every sub-state change goes: it runs the old state's exit and the new state's entry setup.
 * A beaten cop either stays down as a body, or flees to a claimed police tube and rides it away,
 * or is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Reptile
{
    /// <summary>
    /// HP, threat, player, positioningInfo, tf, basicStateTime and the BasicEnemyState lifecycle
    /// are used here but not declared in this class.
    /// </summary>
    public class BasicCop : BasicEnemy
    {
        /// <summary>
        /// Each component below is wired to this cop in Setup.
        /// </summary>
        [SerializeField] private EnemyNavmeshMovement navmeshMovement;
        [SerializeField] private EnemyAnimations animations;
        [SerializeField] private EnemyHitResponse hitBoxResponse;
        [SerializeField] private EnemyTargetabilityAiming aiming;
        [SerializeField] private EnemyFirearm firearm;
        [SerializeField] private EnemyMeleeWeapon meleeWeapon;
        [SerializeField] private Transform aimReferenceTransform;
        [SerializeField] private EnemyVoices enemyVoices;
        /// <summary>
        /// Evaluated at the wanted star progress to give the chance of drawing the gun outside an
        /// encounter. It only applies when the save slot's max wanted stars is at least 4.
        /// </summary>
        [SerializeField] private AnimationCurve changeToDrawGunAtWantedLevel;
        /// <summary>
        /// Chance of drawing the gun on each roll while an encounter runs. It is compared with
        /// Random.value, so 0.4 gives a 40% chance.
        /// </summary>
        [SerializeField] private float changeToDrawGunInEncounter = 0.4f;
        [SerializeField] private SkinnedMeshRenderer mainRenderer;
        /// <summary>
        /// The weapon the cop should hold. SwapWeaponIfNecessary compares it with attackMode, and
        /// SWAPWEAPON equips it. WeaponSwapOnWanted(true) overwrites this serialized default on
        /// every activation.
        /// </summary>
        [SerializeField] private AttackMode requiredAttackMode = AttackMode.MELEE;
        /// <summary>
        /// Graffiti overlay. It must carry a SkinnedMeshRenderer, whose material Setup caches.
        /// </summary>
        [SerializeField] private Renderer sprayedVisual;
        [SerializeField] private EnemyGraffitiSpotDamager graffitiSpotDamager;
        [SerializeField] private UpdateGraffitiOnOtherJuggledEnemies graffitiUpdater;
        /// <summary>
        /// One set is picked at random per spawn. normalMat is worn with the baton and corruptMat
        /// with the gun. The array must not be empty, or indexing it at spawn throws.
        /// </summary>
        [SerializeField] private MaterialSet[] materialSets;

        /// <summary>
        /// Sub-state within the ACTIVE base state. It changes through SetState, except for the
        /// direct IDLE seed in EnteringActiveState.
        /// </summary>
        private BasicCopState basicCopState;
        private BasicCopState lastBasicCopState;
        /// <summary>
        /// Seconds in the current sub-state. SetState resets it to 0, UpdateState advances it by
        /// Core.dt, and RUNAWAY also zeroes it while the cop is on screen.
        /// </summary>
        private float stateTime;
        /// <summary>
        /// Records the last gun pose triggered, so the ready and aim helpers replay a transition
        /// clip only when the pose changes.
        /// </summary>
        private GunState gunState;
        /// <summary>
        /// Each flag limits its event to once per life: the death hit pause and the death voice
        /// line. EnteringActiveState clears both.
        /// </summary>
        private bool didDeathPause;
        private bool didDeathScream;
        /// <summary>
        /// Overlay material captured in Setup and put back on each spawn.
        /// </summary>
        private Material normalGraffitiMaterial;

        /// <summary>
        /// Every SetState target is appended here in call order, across lives.
        /// </summary>
        public List<BasicCopState> stateHistory = new List<BasicCopState>() { };

        /// <summary>
        /// Rolled in EnteringActiveState: runAway with a 60% chance, otherwise runAwayB.
        /// </summary>
        private int selectedRunAwayHash;
        /// <summary>
        /// Rolled as 0 or 1 on entering ATTACK. 0 plays attackMeleeA and 1 plays attackMeleeB.
        /// </summary>
        private int meleeAttack;
        /// <summary>
        /// Jitter between -0.5 and 0.5 added to the 7.5 and 10 distance thresholds. It is re-rolled
        /// on entering IDLE, MOVETOCIRCLE or ROTATEAROUND, so each entry switches at a slightly
        /// different distance.
        /// </summary>
        private float targetRangeOffset;
        /// <summary>
        /// Counts shots or swings started in the current ATTACK state. It is reset on entry.
        /// </summary>
        private int attackDone;
        /// <summary>
        /// Animator state and parameter hashes are computed once per instance, so the animation
        /// calls pass ints rather than strings.
        /// </summary>
        private int idleTubeHash = Animator.StringToHash("idleTube");
        private int idleAgroHash = Animator.StringToHash("idleAgro");
        private int idleRunAwayHash = Animator.StringToHash("idleRunAway");
        private int moveShuffleHash = Animator.StringToHash("moveShuffle");
        private int moveRunHash = Animator.StringToHash("moveRun");
        private int runAwayHash = Animator.StringToHash("runAway");
        private int runAwayBHash = Animator.StringToHash("runAwayB");
        private int grabBatonHash = Animator.StringToHash("grabBaton");
        private int grabGunHash = Animator.StringToHash("grabGun");
        private int attackMeleeAHash = Animator.StringToHash("attackMeleeA");
        private int attackMeleeBHash = Animator.StringToHash("attackMeleeB");
        private int gunAimHash = Animator.StringToHash("gunAim");
        private int gunShootHash = Animator.StringToHash("gunShoot");
        private int gunLowerHash = Animator.StringToHash("gunLower");
        private int gunLoweredHash = Animator.StringToHash("gunLowered");
        private int gunReloadHash = Animator.StringToHash("gunReload");
        private int lieDownHash = Animator.StringToHash("lieDown");
        private int vaultFenceHash = Animator.StringToHash("vaultFence");
        private int jumpDownHash = Animator.StringToHash("jumpDown");
        private int jumpDownLandHash = Animator.StringToHash("jumpDownLand");
        /// <summary>
        /// These float parameters are fed from local movement velocity and from aim elevation.
        /// </summary>
        private int moveDirectionXHash = Animator.StringToHash("moveDirectionX");
        private int moveDirectionYHash = Animator.StringToHash("moveDirectionY");
        private int aimAngleHash = Animator.StringToHash("aimAngle");

        /// <summary>
        /// Stays -1 until a spawn picks an index. SWAPWEAPON indexes materialSets with it, so a
        /// spawn must have set it first.
        /// </summary>
        private int selectedMatSet = -1;
        /// <summary>
        /// Point claimed on the police tube that a fleeing cop runs to.
        /// </summary>
        private Vector3 returnPos;
        /// <summary>
        /// Looked up once HP runs out and cleared per life. RUNAWAY and RETURN use it without null
        /// checks, and RUNAWAY is entered only after it has been found.
        /// </summary>
        private PoliceTubeSpawner targetPoliceTube;
        /// <summary>
        /// Dropped copy of the held weapon. While it is non-null, later frames of the same defeat
        /// spawn no further copy.
        /// </summary>
        private GameObject looseWeapon;
        /// <summary>
        /// Last wanted star progress seen, so WeaponSwapOnWanted re-rolls only when it changes.
        /// </summary>
        private float lastWantedCheck;
        /// <summary>
        /// Weapon currently equipped. It stays NONE until the first SWAPWEAPON completes, and that
        /// is what lets WeaponSwapOnWanted fall back to MELEE.
        /// </summary>
        private AttackMode attackMode = AttackMode.NONE;
        /// <summary>
        /// Sub-states of an active cop, entered through SetState and run in UpdateState.
        /// </summary>
        public enum BasicCopState
        {
            IDLE,
            MOVETOCIRCLE,
            ROTATEAROUND,
            ATTACK,
            HITRESPONSE,
            SWAPWEAPON,
            RELOAD,
            DIE,
            RUNAWAY,
            RETURN
        }

        /// <summary>
        /// Upper-body gun pose, shown on animator layer 1 while ranged.
        /// </summary>
        public enum GunState
        {
            LOWERED,
            READIED,
            AIMED
        }

        public enum AttackMode
        {
            MELEE,
            RANGED,
            NONE
        }

        /// <summary>
        /// One body look as a normal and corrupt material pair. It is serializable so the array can
        /// be edited in the inspector.
        /// </summary>
        [System.Serializable]
        public struct MaterialSet
        {
            public Material normalMat;
            public Material corruptMat;
        }

        /// <summary>
        /// Runs base.Setup first and then hands each component this cop, plus the player,
        /// positioning and movement references it needs. The overlay material is cached here so
        /// that EnterSpawningState can restore it every life.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();
            graffitiSpotDamager.Init(this);
            enemyVoices.Init();
            animations.Init(this);
            hitBoxResponse.Init(this, player, positioningInfo, navmeshMovement, animations);
            navmeshMovement.Init(this, positioningInfo, player);
            aiming.Init(this, player);
            firearm.Init(this, positioningInfo);
            meleeWeapon.Init(this, positioningInfo);
            normalGraffitiMaterial = sprayedVisual.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            graffitiUpdater.Init(this);
        }

        /// <summary>
        /// Puts the cop in its tube-idle pose with navmesh movement and hit detection off. Both
        /// weapons are unequipped, so the first SWAPWEAPON equips from scratch. A body material set
        /// is chosen, and the graffiti overlay and spots are cleared.
        /// </summary>
        protected override void EnterSpawningState()
        {
            base.EnterSpawningState();
            navmeshMovement.Deactivate();
            animations.PlayAnim(idleTubeHash);
            // Integer Random.Range excludes the upper bound, so the index runs from 0 to Length-1.
            selectedMatSet = Random.Range(0, materialSets.Length);
            mainRenderer.sharedMaterial = materialSets[selectedMatSet].normalMat;
            meleeWeapon.Equip(false);
            firearm.Equip(false);
            hitBoxResponse.Deactivate();
            sprayedVisual.enabled = false;
            sprayedVisual.GetComponent<SkinnedMeshRenderer>().sharedMaterial = normalGraffitiMaterial;
            graffitiSpotDamager.ResetGraffitiSpots();
            graffitiSpotDamager.SetGraffitiSpotsActive(false);
        }

        /// <summary>
        /// After 1.5 s the cop walks toward a point one unit ahead at speed 3, stepping out of the
        /// tube. These calls repeat every frame until 1.75 s, when it becomes ACTIVE.
        /// </summary>
        protected override void UpdateSpawning()
        {
            base.UpdateSpawning();
            if (basicStateTime > 1.5f)
            {
                navmeshMovement.Activate();
                navmeshMovement.MoveToStaticTarget(tf.position + (tf.forward * 1.0f));
                navmeshMovement.SetMovementSpeed(3.0f);
                MovementAnimation();
            }

            if (basicStateTime > 1.75f)
            {
                SetBasicState(BasicEnemyState.ACTIVE);
            }
        }

        /// <summary>
        /// Resets per-life combat state and starts the cop in SWAPWEAPON, so it draws its first
        /// weapon.
        /// </summary>
        protected override void EnteringActiveState()
        {
            base.EnteringActiveState();
            navmeshMovement.Activate();
            hitBoxResponse.Activate();
            gunState = GunState.LOWERED;
            HP = fullHP;
            selectedRunAwayHash = Random.value < 0.6f ? runAwayHash : runAwayBHash;
            lastWantedCheck = 0;
            looseWeapon = null;
            targetPoliceTube = null;

            // attackMode is cleared first so that WeaponSwapOnWanted(true) falls back to MELEE
            // when the gun roll fails. Without this, a requirement from the previous life would be
            // kept.
            attackMode = AttackMode.NONE;
            WeaponSwapOnWanted(true);

            // Seeding IDLE makes the SetState below run the IDLE exit, which does nothing. A state
            // left over from a previous life, such as HITRESPONSE or DIE, would otherwise run its
            // exit logic on respawn. Obstacle avoidance turned off by DIE is turned back on here.
            if (basicCopState == BasicCopState.DIE)
            {
                navmeshMovement.StartObstacleAvoidance();
            }

            basicCopState = BasicCopState.IDLE;
            SetState(BasicCopState.SWAPWEAPON);

            didDeathPause = false;
            didDeathScream = false;
            enemyVoices.PlaySpawn();
        }

        /// <summary>
        /// Appends the target to stateHistory and runs the exit cleanup of the current state. It
        /// then resets stateTime and applies the target's entry setup. Requesting the state the cop
        /// is already in reruns both its exit and its entry.
        /// </summary>
        private void SetState(BasicCopState targetState)
        {
            stateHistory.Add(targetState);

            lastBasicCopState = basicCopState;
            // ExitState can deactivate the enemy when a hit response ends with the player
            // unreachable. The target state below is still entered afterwards.
            ExitState(basicCopState);

            basicCopState = targetState;
            stateTime = 0;

            switch (basicCopState)
            {
                case BasicCopState.IDLE:
                    navmeshMovement.MoveToPlayer(5.0f, true);
                    navmeshMovement.LookAtPlayer();
                    navmeshMovement.SetRotationSpeed(1.0f);
                    targetRangeOffset = Random.Range(-0.5f, 0.5f);
                    ReadyGunIfRanged();

                    break;

                case BasicCopState.MOVETOCIRCLE:
                    navmeshMovement.MoveToPlayer(4.0f, true);
                    navmeshMovement.LookAtMoveDir();
                    navmeshMovement.SetRotationSpeed(1.0f);
                    navmeshMovement.SetMovementSpeed(Random.Range(5.5f, 6.0f));
                    targetRangeOffset = Random.Range(-0.5f, 0.5f);
                    ReadyGunIfRanged();

                    break;

                case BasicCopState.ROTATEAROUND:
                    navmeshMovement.CirclePlayer(1.0f, 4.0f, 4.0f, 0.75f, 20.0f, 40.0f);
                    navmeshMovement.SetMovementSpeed(Random.Range(2.0f, 3.0f));
                    navmeshMovement.LookAtPlayer();
                    navmeshMovement.SetRotationSpeed(5.0f);
                    targetRangeOffset = Random.Range(-0.5f, 0.5f);
                    ReadyGunIfRanged();

                    break;

                case BasicCopState.ATTACK:
                    attackDone = 0;

                    // A ranged cop stops in place, plays the aggressive idle and aims. A melee cop
                    // chases the player at run speed.
                    if (attackMode == AttackMode.RANGED)
                    {
                        animations.PlayAnim(idleAgroHash);
                        navmeshMovement.MoveToStaticTarget(tf.position);
                        AimGunIfRanged();
                        navmeshMovement.SetRotationSpeed(10.0f);
                    }
                    else
                    {
                        navmeshMovement.SetRotationSpeed(10.0f);
                        // Integer Random.Range(0, 2) gives 0 or 1.
                        meleeAttack = Random.Range(0, 2);
                        navmeshMovement.MoveToPlayer(1.0f, false);
                        navmeshMovement.LookAtPlayer();
                        navmeshMovement.SetMovementSpeed(Random.Range(5.5f, 6.0f));
                    }

                    break;

                case BasicCopState.HITRESPONSE:
                    navmeshMovement.SetRotationSpeed(1.0f);

                    // The first entry at 0 HP plays the death line. Any later entry in the same
                    // life, even at 0 HP, plays the hurt line instead.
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

                    // Only a spray hit shows the graffiti overlay, and it stays on until the next
                    // spawn hides it.
                    if (hitBoxResponse.IncomingHitType == EnemyHitResponse.HitType.SPRAY)
                    {
                        sprayedVisual.enabled = true;
                    }

                    break;

                case BasicCopState.SWAPWEAPON:
                    navmeshMovement.SetRotationSpeed(1.0f);

                    LowerGun();

                    // requiredAttackMode is RANGED or MELEE after activation, because
                    // WeaponSwapOnWanted(true) with attackMode NONE sets one of the two.
                    if (requiredAttackMode == AttackMode.RANGED)
                    {
                        animations.PlayAnim(grabGunHash);
                    }
                    else if (requiredAttackMode == AttackMode.MELEE)
                    {
                        animations.PlayAnim(grabBatonHash);
                    }

                    // The cop holds its position, facing its current direction, while the grab
                    // plays.
                    navmeshMovement.MoveToStaticTarget(tf.position);
                    navmeshMovement.LookAtCurrentDir();

                    break;

                case BasicCopState.RELOAD:
                    navmeshMovement.SetRotationSpeed(1.0f);

                    // The gun layer stays on while the reload clip plays.
                    AimGunIfRanged();
                    animations.PlayAnim(gunReloadHash);
                    navmeshMovement.MoveToStaticTarget(tf.position);
                    navmeshMovement.LookAtCurrentDir();

                    break;

                case BasicCopState.DIE:
                    // Marks this death as stay-down, halts the agent, reports the crime and leaves
                    // the combat arbiter.
                    hitBoxResponse.SetStayDownOnDeathThisTime(true);
                    navmeshMovement.SetRotationSpeed(1.0f);
                    navmeshMovement.StopObstacleAvoidance();
                    navmeshMovement.StopMoving();
                    ReportCrime();
                    worldHandlerInstance.UnsubscribeToCombatArbiter(this);
                    break;

                case BasicCopState.RUNAWAY:
                    navmeshMovement.SetRotationSpeed(1.0f);
                    navmeshMovement.MoveToStaticTarget(returnPos, true);
                    navmeshMovement.LookAtMoveDir();
                    navmeshMovement.SetMovementSpeed(Random.Range(4.5f, 5.0f));
                    break;

                case BasicCopState.RETURN:
                    navmeshMovement.SetRotationSpeed(1.0f);
                    navmeshMovement.MoveToStaticTarget(targetPoliceTube.GetSpawnTransform().position);
                    // Parenting to the spawn transform makes the cop follow it whenever that
                    // transform moves.
                    tf.parent = targetPoliceTube.GetSpawnTransform();

                    break;
            }
        }

        /// <summary>
        /// The weapon requirement is re-checked before the sub-state runs, so a wanted-level change
        /// is seen by the same frame's swap checks.
        /// </summary>
        protected override void UpdateActive()
        {
            base.UpdateActive();
            WeaponSwapOnWanted(false);
            UpdateState();
        }

        /// <summary>
        /// Most states check for a new hit first, then a needed swap, then an attack, then
        /// distance. Each helper that changes state returns true, and the caller returns so no
        /// further logic runs this frame.
        /// </summary>
        private void UpdateState()
        {
            stateTime += Core.dt;
            switch (basicCopState)
            {
                case BasicCopState.IDLE:
                    MovementAnimation();

                    // While traversing a navmesh link the gun layer is turned off. It is readied
                    // again once the cop is off the link.
                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        LowerGun();
                    }
                    else
                    {
                        ReadyGunIfRanged();
                    }

                    if (DoKnockBackIfHit())
                    {
                        return;
                    }

                    if (SwapWeaponIfNecessary())
                    {
                        return;
                    }

                    // IDLE lasts at most one update, because MoveToCircleOrCircleAround always
                    // changes state.
                    MoveToCircleOrCircleAround();

                    break;

                case BasicCopState.MOVETOCIRCLE:
                    MovementAnimation();

                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        LowerGun();
                    }
                    else
                    {
                        ReadyGunIfRanged();
                    }

                    if (DoKnockBackIfHit())
                    {
                        return;
                    }

                    // While on a link the cop neither swaps, attacks nor changes its movement
                    // state.
                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        return;
                    }

                    if (SwapWeaponIfNecessary())
                    {
                        return;
                    }

                    if (AttackIfInRangeAndAble())
                    {
                        return;
                    }

                    // Approaching switches to circling inside 7.5 (plus offset), but circling only
                    // returns to approaching beyond 10. For example, at distance 9 with offset 0
                    // each cop keeps its current state.
                    CirclePlayerIfInRange();

                    break;

                case BasicCopState.ROTATEAROUND:
                    MovementAnimation();

                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        LowerGun();
                    }
                    else
                    {
                        ReadyGunIfRanged();
                    }

                    if (DoKnockBackIfHit())
                    {
                        return;
                    }

                    if (navmeshMovement.IsOnNavMeshLink())
                    {
                        return;
                    }

                    if (SwapWeaponIfNecessary())
                    {
                        return;
                    }

                    if (AttackIfInRangeAndAble())
                    {
                        return;
                    }

                    MoveToCircleIfTooFar();

                    break;

                case BasicCopState.ATTACK:

                    if (attackMode == AttackMode.RANGED)
                    {
                        // While facing the aim target, rotation speed ramps from 10 to 100 across
                        // the first second (Lerp by stateTime, so 0.5 s gives 55). Shooting waits
                        // until after that second.
                        navmeshMovement.LookAtPosition(aiming.GetTargetPos());
                        SetAimAngle();

                        if (stateTime <= 1.0f)
                        {
                            navmeshMovement.SetRotationSpeed(Mathf.Lerp(10.0f, 100.0f, stateTime));
                        }

                        // A shot is fired on every frame the firearm reports CanShoot, so the
                        // firearm sets the pace.
                        if (stateTime > 1.0f && firearm.CanShoot)
                        {
                            attackDone++;
                            animations.PlayAnim(gunShootHash, true);
                            firearm.Shoot(aiming.GetTargetPos() - tf.position, aiming.TargetAbility);
                        }
                    }
                    else
                    {
                        // Beyond 2 units (squared 4), and not mid-swing, the cop keeps chasing.
                        // Within range it swings whenever the weapon allows and steps one unit
                        // forward.
                        if (!CheckIfInRange(2.0f) && !meleeWeapon.Attacking)
                        {
                            navmeshMovement.MoveToPlayer(1.0f, false);
                            navmeshMovement.LookAtPlayer();
                        }
                        else
                        {
                            if (meleeWeapon.CanAttack)
                            {
                                attackDone++;
                                enemyVoices.PlayAttack();
                                meleeWeapon.Attack();
                                animations.PlayAnim(meleeAttack == 0 ? attackMeleeAHash : attackMeleeBHash, true);
                                navmeshMovement.MoveToStaticTarget(tf.position + tf.forward);
                                navmeshMovement.LookAtCurrentDir();
                            }

                            // During the swing's ATTACK phase, or when nearer than 0.5 units
                            // (squared 0.25), the cop holds still.
                            if (meleeWeapon.State == EnemyMeleeWeapon.AttackState.ATTACK || positioningInfo.SqrDistToPlayer < 0.25f)
                            {
                                navmeshMovement.MoveToStaticTarget(tf.position);
                                navmeshMovement.LookAtCurrentDir();
                            }
                        }

                        // Locomotion clips are only chosen between swings, so they do not replace
                        // the attack clip.
                        if (!meleeWeapon.Attacking)
                        {
                            MovementAnimation();
                        }
                    }

                    // The hit check is skipped for a melee cop whose landed swing is still in its
                    // ATTACK phase. Ranged cops, and melee cops in any other phase, check for hits
                    // as usual.
                    if (attackMode != AttackMode.MELEE || !(meleeWeapon.HitLanded) || meleeWeapon.State != EnemyMeleeWeapon.AttackState.ATTACK)
                    {
                        if (DoKnockBackIfHit())
                        {
                            return;
                        }
                    }

                    // For the first 2 s the attack is committed. After that, a swap, a reload, a
                    // new attack or circling can take over. Re-entering ATTACK resets stateTime,
                    // so the next shot again waits one second.
                    if (stateTime > 2.0f)
                    {
                        if (SwapWeaponIfNecessary())
                        {
                            return;
                        }

                        if (ReloadIfNecessary())
                        {
                            return;
                        }

                        if (AttackIfInRangeAndAble())
                        {
                            return;
                        }

                        // A melee cop still mid-swing stays in ATTACK until the swing ends.
                        if (!(meleeWeapon.Attacking) || attackMode == AttackMode.RANGED)
                        {
                            MoveToCircleOrCircleAround();
                        }
                    }

                    break;

                case BasicCopState.HITRESPONSE:

                    // Graffiti spots are active only while the cop is knocked down, within 4 units
                    // of an airborne player, with a DiffToPlayer height under 2.
                    if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKDOWN && positioningInfo.DistToPlayer < 4.0f && positioningInfo.DiffToPlayer.y < 2.0f && !player.IsGrounded())
                    {
                        graffitiSpotDamager.SetGraffitiSpotsActive(true);
                    }
                    else
                    {
                        graffitiSpotDamager.SetGraffitiSpotsActive(false);
                    }

                    // The final-blow pause fires once, 0.06 s into the response at exactly 0 HP,
                    // and not for boost, special-air or explosion hits. The player bounces, and
                    // the pause lasts the bounce's hitpauseDuration plus 0.1 s.
                    if (HP == 0 && stateTime > 0.06f && !didDeathPause && hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.PLAYER_BOOST
                        && hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.PLAYER_SPECIALAIR && hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.EXPLOSION)
                    {
                        player.hitBounceAbility.Trigger(tf.position);
                        DoHitPause(player.hitBounceAbility.hitpauseDuration + 0.1f);
                        didDeathPause = true;
                    }

                    // A defeated cop knocked back or down drops a copy of its held weapon once.
                    // The copy gets a box collider, a rigidbody with an upward impulse of 5, and a
                    // OneOffVisualEffect with duration 2.
                    if (HP <= 0 && looseWeapon == null)
                    {
                        if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKBACK || hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKDOWN)
                        {
                            if (meleeWeapon.Equipped)
                            {
                                looseWeapon = Instantiate(meleeWeapon.VisualRoot);
                                meleeWeapon.Equip(false);
                            }

                            if (firearm.Equipped)
                            {
                                looseWeapon = Instantiate(firearm.VisualRoot);
                                firearm.Equip(false);
                            }

                            if (looseWeapon != null)
                            {
                                looseWeapon.transform.position = meleeWeapon.VisualRoot.transform.position;
                                looseWeapon.transform.rotation = meleeWeapon.VisualRoot.transform.rotation;
                                looseWeapon.AddComponent<BoxCollider>();
                                looseWeapon.AddComponent<Rigidbody>().AddForce(Vector3.up * 5.0f, ForceMode.Impulse);
                                looseWeapon.AddComponent<OneOffVisualEffect>().duration = 2.0f;
                                looseWeapon.layer = 21;
                            }
                        }
                    }

                    if (HP <= 0)
                    {
                        if (hitBoxResponse.State != EnemyHitResponse.HitResponseState.KNOCKBACK || hitBoxResponse.State != EnemyHitResponse.HitResponseState.KNOCKDOWN || hitBoxResponse.State != EnemyHitResponse.HitResponseState.NONE)
                        {
                            // The nearest tube for this agent's area mask is looked up once per
                            // life and then cached.
                            if (targetPoliceTube == null)
                            {
                                targetPoliceTube = WantedManager.instance.GetNearestPoliceTube(tf.position, navmeshMovement.GetAreaMask());
                            }

                            // With no tube, a cop that has come to lie down stays as a DIE body.
                            // With a tube, the return point is claimed on every frame of the
                            // response, and the cop flees once the response reaches NONE.
                            if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.LYINGDOWN && targetPoliceTube == null)
                            {
                                SetState(BasicCopState.DIE);
                                return;
                            }
                            else if (targetPoliceTube != null)
                            {
                                returnPos = targetPoliceTube.ClaimForReturn(tf.position);

                                if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.NONE)
                                {
                                    SetState(BasicCopState.RUNAWAY);
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // While the player's active ability is the handplant in screw-pole mode, a
                        // cop above 0 HP starts no new hit response.
                        if (player == null || player.ability != player.handplantAbility || !player.handplantAbility.screwPoleMode)
                        {
                            if (DoKnockBackIfHit())
                            {
                                return;
                            }
                        }

                        // Once the response has ended, the cop swaps weapons if needed, otherwise
                        // it resumes approaching or circling.
                        if (hitBoxResponse.State == EnemyHitResponse.HitResponseState.NONE)
                        {
                            if (SwapWeaponIfNecessary())
                            {
                                return;
                            }

                            if (MoveToCircleOrCircleAround())
                            {
                                return;
                            }
                        }
                    }

                    break;

                case BasicCopState.SWAPWEAPON:

                    // The weapon changes 0.42 s into the grab, and only once, since attackMode
                    // then matches. Melee gives threat 1 with the normal material; ranged gives
                    // threat 4 with the corrupt material.
                    if (stateTime > 0.42f && attackMode != requiredAttackMode)
                    {
                        firearm.Equip(requiredAttackMode == AttackMode.RANGED);
                        meleeWeapon.Equip(requiredAttackMode == AttackMode.MELEE);
                        attackMode = requiredAttackMode;

                        if (attackMode == AttackMode.MELEE)
                        {
                            mainRenderer.sharedMaterial = materialSets[selectedMatSet].normalMat;
                            threat = 1;
                        }
                        else
                        {
                            mainRenderer.sharedMaterial = materialSets[selectedMatSet].corruptMat;
                            threat = 4;
                        }
                    }

                    // From 1 s a ranged cop aims. From 1.5 s the state hands over to approaching
                    // or circling, unless a hit interrupted it first.
                    if (stateTime > 1.0f)
                    {
                        AimGunIfRanged();
                    }

                    if (DoKnockBackIfHit())
                    {
                        return;
                    }

                    if (stateTime > 1.5f)
                    {
                        MoveToCircleOrCircleAround();
                    }

                    break;

                case BasicCopState.RELOAD:
                    if (DoKnockBackIfHit())
                    {
                        return;
                    }

                    // The cop stays here until the firearm stops reloading, then it attacks if
                    // allowed or resumes moving.
                    if (!(firearm.Reloading))
                    {
                        if (AttackIfInRangeAndAble())
                        {
                            return;
                        }

                        MoveToCircleOrCircleAround();
                    }

                    break;

                case BasicCopState.DIE:

                    // The body is removed only when it is off screen and more than 10 units away
                    // (squared 100).
                    if (!(WorldHandler.instance.IsReallyInScreen(tf.position)) && positioningInfo.SqrDistToPlayer > 100.0f)
                    {
                        SetBasicState(BasicEnemyState.UNACTIVE);
                    }

                    break;

                case BasicCopState.RUNAWAY:
                    MovementAnimationRunAway();

                    // stateTime only accumulates while the cop is off screen, so the give-up
                    // branch below cannot fire while it is visible.
                    if (WorldHandler.instance.IsReallyInScreen(tf.position))
                    {
                        stateTime = 0;
                    }

                    // Within 10 units of the return point, the claimed tube is asked to come up
                    // unless it is already UPTORETURN.
                    if (Vector3.Distance(returnPos, tf.position) < 10.0f)
                    {
                        if (targetPoliceTube.State != PoliceTubeSpawner.TubeState.UPTORETURN)
                        {
                            targetPoliceTube.ComeUpForReturn();
                        }
                    }

                    if (DoKnockBackIfHit())
                    {
                        return;
                    }

                    // Reaching within 0.3 of the point, with the tube up for over 1.5 s, starts
                    // RETURN. Otherwise the claim is released and the cop deactivated in two
                    // cases. The first is after 0.5 s unseen if it has stopped moving or is over
                    // 10 from the player. The second is after 5 s unseen.
                    if (Vector3.Distance(returnPos, tf.position) < 0.3f && targetPoliceTube.State == PoliceTubeSpawner.TubeState.UPTORETURN && targetPoliceTube.TubeStateTime > 1.5f)
                    {
                        SetState(BasicCopState.RETURN);
                        return;
                    }
                    else if (stateTime > 5.0f || ((navmeshMovement.GetLocalMovementVelocity().sqrMagnitude == 0.0f || positioningInfo.DistToPlayer > 10.0f) && stateTime > 0.5f))
                    {
                        targetPoliceTube.UnclaimForReturn();
                        SetBasicState(BasicEnemyState.UNACTIVE);
                        return;
                    }

                    break;

                case BasicCopState.RETURN:

                    MovementAnimationRunAway();

                    // Within about 0.32 units (squared 0.1), and while the agent is active, the
                    // cop snaps onto the spawn point, stops navmesh movement and tells the tube it
                    // can go down.
                    if ((targetPoliceTube.GetSpawnTransform().position - tf.position).sqrMagnitude < 0.1f && navmeshMovement.Activated)
                    {
                        tf.position = targetPoliceTube.GetSpawnTransform().position;
                        navmeshMovement.Deactivate();
                        targetPoliceTube.ReadyToGoDown();
                    }

                    // Once the tube has been out of UPTORETURN for over 2 s, the cop is
                    // unparented, releases its claim, reports the crime, leaves the arbiter and is
                    // deactivated.
                    if (targetPoliceTube.State != PoliceTubeSpawner.TubeState.UPTORETURN && targetPoliceTube.TubeStateTime > 2.0f)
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

        /// <summary>
        /// Cleanup is chosen from basicCopState, the state being left. Only ATTACK, HITRESPONSE and
        /// DIE need any.
        /// </summary>
        private void ExitState(BasicCopState targetState)
        {
            switch (basicCopState)
            {
                case BasicCopState.ATTACK:
                    // Cancels an unfinished swing so it does not continue in the next state.
                    meleeWeapon.CancelAttack();

                    break;

                case BasicCopState.HITRESPONSE:

                    // If the agent is active but the player cannot be reached from the navmesh
                    // after a hit, the cop is deactivated.
                    if (navmeshMovement.Agent.isActiveAndEnabled && !navmeshMovement.ValidateCanReachPlayerFromNavmesh())
                    {
                        SetBasicState(BasicEnemyState.UNACTIVE);
                    }

                    break;

                case BasicCopState.DIE:

                    navmeshMovement.StartObstacleAvoidance();

                    break;
            }
        }

        /// <summary>
        /// Stops movement, releases any claimed tube and clears the stay-down flag set by DIE, so
        /// the next life starts with normal death handling.
        /// </summary>
        protected override void EnteringUnactiveState()
        {
            base.EnteringUnactiveState();
            navmeshMovement.Deactivate();

            if (targetPoliceTube != null)
            {
                targetPoliceTube.UnclaimForReturn();
            }

            hitBoxResponse.SetStayDownOnDeathThisTime(false);
        }

        /// <summary>
        /// Traversal clips come first (escalator run, drop and landing, otherwise vault), then run
        /// or shuffle while moving, otherwise the aggressive idle. Running needs squared speed
        /// above 12 and forward local motion. For example, speed 4 gives 16 and runs, while speed 3
        /// gives 9 and shuffles.
        /// </summary>
        private void MovementAnimation()
        {
            if (navmeshMovement.IsMovingAlongNavMeshLink())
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
                if (navmeshMovement.GetVelocity().sqrMagnitude > 0.0f)
                {
                    Vector3 localMovementVelocity = navmeshMovement.GetLocalMovementVelocity();

                    if (navmeshMovement.GetVelocity().sqrMagnitude > 12.0f && localMovementVelocity.z > 0.0f)
                    {
                        animations.PlayAnim(moveRunHash, false, Random.value);
                    }
                    else
                    {
                        animations.PlayAnim(moveShuffleHash, false, Random.value);
                    }

                    // Local sideways and forward velocity are written to the direction parameters.
                    animations.SetFloatParameter(moveDirectionXHash, localMovementVelocity.x);
                    animations.SetFloatParameter(moveDirectionYHash, localMovementVelocity.z);
                }
                else
                {
                    animations.PlayAnim(idleAgroHash);
                }
            }
        }

        /// <summary>
        /// Same choice as MovementAnimation, but with the flee clips and a lower run threshold of
        /// squared speed 4. For example, speed 3 gives 9 and plays the chosen run-away clip, while
        /// speed 1.5 gives 2.25 and plays idleRunAway.
        /// </summary>
        private void MovementAnimationRunAway()
        {
            if (navmeshMovement.IsMovingAlongNavMeshLink())
            {
                if (navmeshMovement.IsOnEscalator())
                {
                    animations.PlayAnim(selectedRunAwayHash, false, Random.value);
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
                if (navmeshMovement.GetVelocity().sqrMagnitude > 0.0f)
                {
                    Vector3 localMovementVelocity = navmeshMovement.GetLocalMovementVelocity();

                    if (navmeshMovement.GetVelocity().sqrMagnitude > 4.0f && localMovementVelocity.z > 0.0f)
                    {
                        animations.PlayAnim(selectedRunAwayHash, false, Random.value);
                    }
                    else
                    {
                        animations.PlayAnim(idleRunAwayHash, false, Random.value);
                    }

                    animations.SetFloatParameter(moveDirectionXHash, localMovementVelocity.x);
                    animations.SetFloatParameter(moveDirectionYHash, localMovementVelocity.z);
                }
                else
                {
                    animations.PlayAnim(idleRunAwayHash, false, Random.value);
                }
            }
        }

        /// <summary>
        /// Any HP at or below 0 counts as dead, including cops that flee or lie down.
        /// </summary>
        public override bool IsDead()
        {
            return HP <= 0;
        }

        /// <summary>
        /// Turns animator layer 1 off and marks the gun lowered, so the next ReadyGunIfRanged plays
        /// gunLowered.
        /// </summary>
        private void LowerGun()
        {
            animations.SetLayerActivation(1, false);
            gunState = GunState.LOWERED;
        }

        /// <summary>
        /// From LOWERED it plays gunLowered, from AIMED it plays gunLower, and from READIED it
        /// plays nothing. Calling it every frame therefore only triggers clips on a pose change.
        /// Cops without a gun just keep layer 1 off.
        /// </summary>
        private void ReadyGunIfRanged()
        {
            if (attackMode == AttackMode.RANGED)
            {
                animations.SetLayerActivation(1, true);

                if (gunState == GunState.LOWERED)
                {
                    animations.PlayAnim(gunLoweredHash, false);
                }

                if (gunState == GunState.AIMED)
                {
                    animations.PlayAnim(gunLowerHash, false);
                }

                gunState = GunState.READIED;
            }
            else
            {
                animations.SetLayerActivation(1, false);
            }
        }

        /// <summary>
        /// gunAim plays only when the gun is not already aimed, so repeated calls do not restart
        /// it.
        /// </summary>
        private void AimGunIfRanged()
        {
            if (attackMode == AttackMode.RANGED)
            {
                animations.SetLayerActivation(1, true);

                if (gunState != GunState.AIMED)
                {
                    animations.PlayAnim(gunAimHash);
                    gunState = GunState.AIMED;
                }
            }
            else
            {
                animations.SetLayerActivation(1, false);
            }
        }

        /// <summary>
        /// Turns the target's elevation, raised 1.2 units, as seen from aimReferenceTransform into
        /// a signed aimAngle where 45 degrees maps to 1. The angle between the direction and its
        /// horizontal projection is divided by 45, then signed by the vertical component. For
        /// example, 30 degrees up gives 0.667 and 30 degrees down gives -0.667.
        /// </summary>
        private void SetAimAngle()
        {
            if (attackMode == AttackMode.RANGED)
            {
                Vector3 targetPos = (aiming.GetTargetPos() + (Vector3.up * 1.2f)) - aimReferenceTransform.position - (aimReferenceTransform.right * 0.5f) + (aimReferenceTransform.right * 0.5f);
                Vector3 tarDir = targetPos.normalized;
                Vector3 horDir = new Vector3(tarDir.x, 0.0f, tarDir.z).normalized;
                float angle = Vector3.Angle(horDir, tarDir);
                float dir = tarDir.y > 0.0f ? 1 : -1;
                animations.SetFloatParameter(aimAngleHash, dir * (angle / 45.0f));
            }
        }

        /// <summary>
        /// Rolls the weapon requirement when the wanted star progress has changed, or whenever
        /// justCheck is true. In an encounter the gun chance is changeToDrawGunInEncounter. Outside
        /// one it is the curve at the star progress, gated on max wanted stars of at least 4. On a
        /// failed roll MELEE is set only while nothing is equipped, so a cop that drew the gun
        /// keeps requiring it.
        /// </summary>
        private void WeaponSwapOnWanted(bool justCheck)
        {
            if (WantedManager.instance != null && WantedManager.instance.WantedStarProgress != lastWantedCheck || justCheck)
            {
                if ((WorldHandler.instance.currentEncounter != null && Random.value < changeToDrawGunInEncounter) || (WorldHandler.instance.currentEncounter == null && WantedManager.instance != null && Random.value < changeToDrawGunAtWantedLevel.Evaluate(WantedManager.instance.WantedStarProgress) && Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars >= 4.0f))
                {
                    requiredAttackMode = AttackMode.RANGED;
                }
                else if (attackMode == AttackMode.NONE)
                {
                    requiredAttackMode = AttackMode.MELEE;
                }
            }

            // Recorded on every call, so each change triggers one roll.
            if (WantedManager.instance != null)
            {
                lastWantedCheck = WantedManager.instance.WantedStarProgress;
            }
        }

        /// <summary>
        /// Beyond 10 plus the offset, a circling cop returns to approaching. For example, offset
        /// 0.3 gives a threshold of 10.3, compared squared as 106.09.
        /// </summary>
        private bool MoveToCircleIfTooFar()
        {
            bool doAction = !CheckIfInRange(10.0f + targetRangeOffset);

            if (doAction)
            {
                SetState(BasicCopState.MOVETOCIRCLE);
            }

            return doAction;
        }

        /// <summary>
        /// Inside 7.5 plus the offset, an approaching cop starts circling.
        /// </summary>
        private bool CirclePlayerIfInRange()
        {
            bool doAction = CheckIfInRange(7.5f + targetRangeOffset);

            if (doAction)
            {
                SetState(BasicCopState.ROTATEAROUND);
            }

            return doAction;
        }

        /// <summary>
        /// Picks ROTATEAROUND inside 7.5 plus the offset and MOVETOCIRCLE otherwise. Both branches
        /// change state and return true.
        /// </summary>
        private bool MoveToCircleOrCircleAround()
        {
            bool returnValue = false;

            if (CheckIfInRange(7.5f + targetRangeOffset))
            {
                SetState(BasicCopState.ROTATEAROUND);
                returnValue = true;
            }
            else
            {
                SetState(BasicCopState.MOVETOCIRCLE);
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// RespondToHit reports a hit to handle. HITRESPONSE is then entered again even if already
        /// active, which replays its voice line and lowers the gun.
        /// </summary>
        private bool DoKnockBackIfHit()
        {
            bool doAction = hitBoxResponse.RespondToHit();

            if (doAction)
            {
                SetState(BasicCopState.HITRESPONSE);
                doAction = true;
            }

            return doAction;
        }

        private bool AttackIfInRangeAndAble()
        {
            // The firearm also needs 2 s in the current state; the baton needs only to be ready
            // and in range.
            bool doAction = (firearm.CanShoot && firearm.IsInRangeFlat() && stateTime > 2.0f)
                            || (meleeWeapon.CanAttack && meleeWeapon.IsInRange());

            if (doAction)
            {
                // Permission is read from receivedAttackPermission right after RequestAttack.
                // Without it, the cop keeps its state and false is returned.
                RequestAttack(2.0f);

                if (receivedAttackPermission)
                {
                    SetState(BasicCopState.ATTACK);
                }
                else
                {
                    doAction = false;
                }
            }

            return doAction;
        }

        /// <summary>
        /// Enters RELOAD while the firearm reports Reloading.
        /// </summary>
        private bool ReloadIfNecessary()
        {
            bool doAction = firearm.Reloading;

            if (doAction)
            {
                SetState(BasicCopState.RELOAD);
            }

            return doAction;
        }

        /// <summary>
        /// Enters SWAPWEAPON whenever the required weapon differs from the held one.
        /// </summary>
        private bool SwapWeaponIfNecessary()
        {
            bool doAction = requiredAttackMode != attackMode;

            if (doAction)
            {
                SetState(BasicCopState.SWAPWEAPON);
            }

            return doAction;
        }

        /// <summary>
        /// Compares squared distances. For example, range 7.5 means SqrDistToPlayer under 56.25.
        /// </summary>
        private bool CheckIfInRange(float range)
        {
            return positioningInfo.SqrDistToPlayer < range * range;
        }
    }
}
