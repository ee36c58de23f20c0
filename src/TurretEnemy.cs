/*
 * Drives a turret enemy that waits hidden below ground, rises when the player is farther than
 * agroMinRange and roughly on screen, then turns its piston toward the player. Once it faces the
 * player it opens its hatches and, with attack permission, fires both missile launchers; a player
 * inside 10 units instead faces a claw strike. Player contact through OnTriggerStay starts
 * HITPAUSE, then KNOCKBACK_UP, then KNOCKBACK_STAY, which raises the cockpit and enables the
 * graffiti spots before returning to NORMAL. SetState performs each state's entry work and resets
 * stateTimer. UpdateActive runs the per-state logic every frame, integrates the shared velocity
 * into the piston position, and finally rotates the piston toward targetPistonRotation.
 */
using UnityEngine;
using System.Collections.Generic;
using Reptile;

namespace Reptile {
    public class TurretEnemy : BasicEnemy {
        // Start offset to where it raises
        private float extensionHeight = 2.5f;

        private float hitExtent = 2.5f;
        /// <summary>
        /// Only SetState assigns this field, so each change also resets stateTimer and the head
        /// shake offset.
        /// </summary>
        private TurretState state = TurretState.DOWN;

        // States for cockpit being hit (with knockback)
        private TurretEnemy.HatchState hatchState;

        /// <summary>
        /// Degrees per second for the piston turn at the end of UpdateActive, so a 180° turn takes
        /// 1.5 s.
        /// </summary>
        private float rotSpeed = 120.0f;

        // Transforms of the barrels
        [SerializeField] private GameObject missilePrefab = null;
        [SerializeField] private Transform barrelL = null;
        [SerializeField] private Transform barrelR = null;
        [SerializeField] private Transform hatchR = null;
        [SerializeField] private Transform hatchL = null;
        [SerializeField] private Transform head = null;

        [SerializeField] private Transform piston = null;
        [SerializeField] private Transform cockpit = null;
        [SerializeField] private Animation pilot = null;
        [SerializeField] private ParticleSystem brokenVFX = null;
        [SerializeField] private AudioSource audioSource = null;
        
        // Missile storage
        internal List<Transform> activeMissiles = new List<Transform>();
        private List<IPoolable> poolables = new List<IPoolable>();
        
        // The launchers that fire the missiles
        [SerializeField] private CuffMissileLauncher missileLauncherLeft = null;
        [SerializeField] private CuffMissileLauncher missileLauncherRight = null;
        
        // Graffiti spot damager
        [SerializeField] private EnemyGraffitiSpotDamager graffitiSpotDamager = null;

        public Transform reflectTarget;
        private Vector3 hitDir;
        private Vector3 cockpitHiddenPos;
        private Vector3 pistonHiddenPos;
        private Vector3 cockpitShowPos;
        private Vector3 hatchRHiddenPos;
        private Vector3 hatchLHiddenPos;
        private Vector3 hatchRExtendedPos;
        private Vector3 hatchLExtendedPos;
        
        /// <summary>
        /// Each hatch's hidden position sits this far along local x from its extended one: right
        /// hatch +x, left hatch −x. Hatches move at 3× this per second, so a full slide takes about
        /// 0.33 s.
        /// </summary>
        private float hatchDistance = 0.6625f;
        /// <summary>
        /// Seconds since the last SetState. It is also zeroed on every frame the hatches are
        /// extending, so firing delays count from full extension.
        /// </summary>
        private float stateTimer;
        public bool fireBothBarrels = true;
        private bool dead;
        private Quaternion startRot;
        /// <summary>
        /// While alive this is reset to startRot at the top of each UpdateActive, and the current
        /// state may then overwrite it.
        /// </summary>
        private Quaternion targetPistonRotation;
        private Rigidbody headBody;
        private Rigidbody pistonBody;
        private Vector3 pistonStartPos;
        /// <summary>
        /// Units per second for rising and lowering; the 2.25-unit hidden offset takes 0.45 s to
        /// cover.
        /// </summary>
        private float pistonVertSpeed = 5f;
        /// <summary>
        /// SetState restores this position to undo the random head shake from KNOCKBACK_STAY.
        /// </summary>
        private Vector3 headOriginLocalPos;
        
        // The claw fist
    
        private enum ClawState {
            CLOSED,
            OPENED,
            ATTACKING
        }
        [SerializeField] private GameObject clawTemp = null;
        [SerializeField] private GameObject hitBox = null;
        [SerializeField] private Collider bounceCollider = null;
        private float headVertRotSpeed = 100.0f;
        /// <summary>
        /// Time spent inside the 10-unit claw zone. Closing the claw sets it to −0.2, so the close
        /// branch cannot run again until it rises above zero.
        /// </summary>
        private float agroRangeTimer = 0.0f;
        /// <summary>
        /// Beyond this distance the turret rises from DOWN and may fire missiles; within it,
        /// missiles are held and the claw may strike. With the default 10, the squared threshold is
        /// 100, which matches the claw zone check.
        /// </summary>
        public float agroMinRange = 10.0f;
        private bool isPlayingCuffLoop;
        private ClawState clawState;
        /// <summary>
        /// Seconds since the last claw strike or escape; the claw opens and strikes after 5 s and
        /// reopens 2 s after striking.
        /// </summary>
        private float attackCooldown;

        private enum HatchState {
            IN,
            EXTENDING,
            OUT,
            RETRACTING
        }

        private enum TurretState {
            NORMAL,
            HITPAUSE,
            KNOCKBACK_UP,
            KNOCKBACK_STAY,
            DOWN,
            RISING,
            LOWERING
        }
        
        /// <summary>
        /// Caches the rigidbodies and records the scene-placed extended and shown positions, then
        /// derives the hidden ones. This must run before any SetState, because DOWN snaps parts to
        /// these values.
        /// </summary>
        protected override void Setup() {
            base.Setup();
            pistonBody = piston.GetComponent<Rigidbody>();
            headBody = head.GetComponent<Rigidbody>();
            
            // Store extended and hidden hatch positions.
            hatchRExtendedPos = hatchR.localPosition;
            hatchLExtendedPos = hatchL.localPosition;
            // Right hatch hides at +0.6625 local x, left hatch at −0.6625.
            hatchRHiddenPos = hatchR.localPosition + new Vector3(hatchDistance, 0.0f, 0.0f);
            hatchLHiddenPos = hatchL.localPosition - new Vector3(hatchDistance, 0.0f, 0.0f);
            
            // Store cockpit hidden and show positions
            cockpitShowPos = cockpit.localPosition;
            // Cockpit hides 1.45 below its shown height; the piston hides 2.25 below its start
            // height.
            cockpitHiddenPos = cockpit.localPosition + Vector3.down * 1.45f;
            
            // Store piston down and hidden positions
            pistonStartPos = piston.localPosition;
            pistonHiddenPos = piston.localPosition + (Vector3.down * 2.25f); 
            
            // Store head local pos
            headOriginLocalPos = head.localPosition;
            
            // World rotation that DOWN and RISING snap to, and that LOWERING and every live frame
            // turn back toward.
            startRot =piston.rotation;
            
            // Initialize graffitispots
            graffitiSpotDamager.Init(this);
            
            // Initialize both launchers
            missileLauncherLeft.Init(this, positioningInfo);
            missileLauncherRight.Init(this, positioningInfo);
        }

        protected override void EnterSpawningState() {
            base.EnterSpawningState();
        }

        protected override void UpdateSpawning() {
            base.UpdateSpawning();
            // No spawning phase: the first spawning update moves straight to ACTIVE.
            SetBasicState(BasicEnemyState.ACTIVE);
        }

        /// <summary>
        /// Each activation restarts the fight fully hidden, with full HP, alive, graffiti spots
        /// reset and the broken effect stopped.
        /// </summary>
        protected override void EnteringActiveState() {
            base.EnteringActiveState();
            SetState(TurretState.DOWN);
            HP = fullHP;
            dead = false;
            graffitiSpotDamager.ResetGraffitiSpots();
            brokenVFX.Stop();
        }

        protected override void UpdateActive() {
            base.UpdateActive();
            // Returning here freezes timers, launchers, piston motion and rotation while the
            // player is in a sequence.
            if (player.IsBusyWithSequence())  {
                return;
            }
            
            stateTimer += Core.dt;
            missileLauncherLeft.UpdateFirearm();
            missileLauncherRight.UpdateFirearm();
            
            // Velocity moves the piston in world space; it is set by knockback and by
            // PistonGravity, and states that place the piston directly zero it.
            piston.position += velocity * Core.dt;
            
            // When dead the head keeps its current rotation; when alive it defaults to level
            // (identity).
            Quaternion headTargetRot = head.localRotation;
            if (!dead) {
                targetPistonRotation = startRot;
                headTargetRot = Quaternion.identity;
            }
            
            switch (state) {
                case TurretState.DOWN: {
                    // Example: with agroMinRange 10, the turret rises once squared distance
                    // exceeds 100 and the piston is roughly on screen.
                    if (positioningInfo.SqrDistToPlayer > agroMinRange * agroMinRange
                        && WorldHandler.instance.IsKindaInScreen(piston.position)) {
                        SetState(TurretState.RISING);
                    }

                    break;
                }
                case TurretState.RISING:
                    velocity = Vector3.zero;
                    // From the hidden offset, rising at 5 units/s takes 0.45 s, then the piston
                    // snaps exactly to its start position and enters NORMAL.
                    piston.localPosition += Vector3.up * pistonVertSpeed * Core.dt;

                    if (piston.localPosition.y >= pistonStartPos.y) {
                        piston.localPosition = pistonStartPos;
                        SetState(TurretState.NORMAL);
                    }
                    
                    break;
                case TurretState.LOWERING:
                    targetPistonRotation = startRot;
                    // Hatches must be fully in before descent starts, and descent waits until the
                    // piston rotation equals startRot, which RotateTowards reaches exactly.
                    if (hatchState != HatchState.IN) {
                        RetractHatches();
                    } else if (piston.rotation == targetPistonRotation) {
                        piston.localPosition -= Vector3.up * pistonVertSpeed * Core.dt;
                        velocity = Vector3.zero;
                        if (piston.localPosition.y <= pistonHiddenPos.y) {
                            SetState(TurretState.DOWN);
                        }
                    }
                    break;
                case TurretState.NORMAL:
                    // Aims only horizontally; vertical aim is handled by the head tilt below.
                    targetPistonRotation = Quaternion.LookRotation(positioningInfo.FlatDirToPlayer);
                    //This makes the piston ragdoll
                    PistonGravity();

                    //Hide cockpit when in normal state (HP>0
                    if (cockpit.localPosition.y > cockpitHiddenPos.y) {
                        // Sinks at 3 units/s and clamps so it never goes below the hidden height.
                        cockpit.localPosition -= Vector3.up * 3.0f * Core.dt;
                        if (cockpit.localPosition.y < cockpitHiddenPos.y) {
                            cockpit.localPosition = cockpitHiddenPos;
                        }
                    }

                    if (!dead) {
                        attackCooldown += Core.dt;
                        // Missiles need aggro to be true and the claw strike needs it false, so
                        // the two attacks never trigger from the same distance.
                        bool aggro = positioningInfo.SqrDistToPlayer > agroMinRange * agroMinRange;

                        // 100 is 10 units squared, a fixed claw range independent of agroMinRange.
                        if (positioningInfo.SqrDistToPlayer < 100.0f) {
                            agroRangeTimer += Core.dt;
                            // Opening resets agroRangeTimer, so a strike then needs another 0.5 s
                            // in range.
                            if (clawState == ClawState.CLOSED && attackCooldown > 5.0f) {
                                // Open fist
                                clawState = ClawState.OPENED;
                                clawTemp.GetComponent<Animator>().Play("turretClawOpen");
                                agroRangeTimer = 0.0f;
                            }

                            if (!aggro && clawState == ClawState.OPENED && attackCooldown > 5.0f &&
                                agroRangeTimer > 0.5f) {
                                // attack with fist
                                hitBox.SetActive(true);
                                // The strike enables the hit box and restarts the cooldown, so the
                                // claw reopens after 2 s and strikes again only after 5 s.
                                clawTemp.GetComponent<Animator>().Play("turretClawAttack");
                                clawState = ClawState.ATTACKING;
                                attackCooldown = 0;
                            }

                            if (clawState == ClawState.ATTACKING && attackCooldown > 2.0f &&
                                player.ability != player.caughtAbility) {
                                clawTemp.GetComponent<Animator>().Play("turretClawOpened");
                                clawState = ClawState.OPENED;
                            }
                        } else {
                            // Leaving the zone closes an open or attacking claw once.
                            if (agroRangeTimer > 0.0f && clawState != ClawState.CLOSED) {
                                clawTemp.GetComponent<Animator>().Play("turretClawClose");
                                clawState = ClawState.CLOSED;
                                agroRangeTimer = -0.2f;
                            }
                        }

                        // A dot product of at least 0.8 means the piston faces within about 36.9°
                        // of the player's flat direction. ExtendHatches must be called every frame
                        // to animate, and the slide stalls if facing is lost mid-way.
                        if (Vector3.Dot(piston.rotation * Vector3.forward, positioningInfo.FlatDirToPlayer) >= 0.8f ||
                            hatchState == HatchState.OUT) {
                            if (hatchState != HatchState.OUT) {
                                ExtendHatches();
                                stateTimer = 0.0f;
                            }
                        }

                        if (hatchState == HatchState.OUT) {
                            bool tilted = false;
                            // Only beyond 15 units: if the player's real direction differs from
                            // the flat one by more than 30°, the head pitches by that unsigned
                            // angle and the shot is marked tilted.
                            if (positioningInfo.SqrDistToPlayer > 15.0f * 15.0f) {
                                float addedRot = Mathf.Max(
                                    0.0f, Vector3.Angle(positioningInfo.FlatDirToPlayer, positioningInfo.DirToPlayer));

                                if (addedRot > 30.0f) {
                                    tilted = true;
                                    headTargetRot = Quaternion.Euler(-addedRot, 0, 0);
                                }
                            }

                            // Shooting
                            if (aggro && stateTimer > 0.5f && missileLauncherLeft.CanShoot &&
                                missileLauncherRight.CanShoot && Vector3.Dot(piston.rotation * Vector3.forward,
                                    positioningInfo.FlatDirToPlayer) > 0.8f) {
                                // Requires aggro, 0.5 s since the hatches opened, both launchers
                                // ready and facing the player. Permission is checked in the same
                                // frame, and the release is scheduled 2 s later.
                                RequestAttack(2.0f);
                                
                                if (receivedAttackPermission) {
                                    // The true distance is passed so Fire can decide whether to
                                    // raise its aim.
                                    Fire(positioningInfo.DirToPlayer, Mathf.Sqrt(positioningInfo.SqrDistToPlayer), tilted);
                                    ScheduleAttackRelease(2.0f);
                                }
                            }
                        }

                        // The head turns at 100°/s toward either the level rotation or the tilt.
                        head.localRotation =
                            Quaternion.RotateTowards(head.localRotation, headTargetRot, headVertRotSpeed * Core.dt);
                        
                    } else {
                        // Close hatches
                        RetractHatches();
                    }

                    break;
                case TurretState.HITPAUSE:
                    // While alive, the turret keeps facing the player and calls
                    // AddCombatBlocker(4.0f) every frame of the pause.
                    if (!IsDead()) {
                        targetPistonRotation = Quaternion.LookRotation(positioningInfo.FlatDirToPlayer);
                        WorldHandler.instance.AddCombatBlocker(4.0f);
                    }
                    // The pause length comes from the player's hit bounce ability, so the turret
                    // and the player resume together.
                    if (stateTimer > player.hitBounceAbility.hitpauseDuration) {
                        SetState(TurretState.KNOCKBACK_UP);
                    }

                    break;
                case TurretState.KNOCKBACK_UP:
                    // The piston rises on the 12 units/s velocity set at entry; PistonGravity runs
                    // only in NORMAL, so nothing slows it here. From start height it needs about
                    // 0.21 s to pass 2.5 units.
                    if (!dead) {
                        targetPistonRotation = Quaternion.LookRotation(positioningInfo.FlatDirToPlayer);
                        head.localRotation = Quaternion.RotateTowards(head.localRotation, Quaternion.identity,
                            250.0f * Core.dt);
                    }

                    if (piston.localPosition.y > pistonStartPos.y + extensionHeight) {
                        SetState(TurretState.KNOCKBACK_STAY);
                    }

                    break;
                case TurretState.KNOCKBACK_STAY:
                    if (!IsDead()) {
                        // The cockpit pops up at 10 units/s, covering 1.45 units in about 0.15 s.
                        // On reaching the shown height it clamps and enables the graffiti spots.
                        targetPistonRotation = Quaternion.LookRotation(positioningInfo.FlatDirToPlayer);
                        //Move cockpit up in surprise
                        cockpit.localPosition += Vector3.up * 10.0f * Core.dt;
                        if (cockpit.localPosition.y > cockpitShowPos.y) {
                            cockpit.localPosition = cockpitShowPos;
                            graffitiSpotDamager.SetGraffitiSpotsActive(true);
                        }
                    } else {
                        // When dead, the cockpit waits 1.5 s and then sinks at 2 units/s to the
                        // hidden height.
                        if (stateTimer > 1.5f) {
                            cockpit.localPosition -= Vector3.up * 2.0f * Core.dt;
                            if (cockpit.localPosition.y < cockpitHiddenPos.y) {
                                cockpit.localPosition = cockpitHiddenPos;
                            }
                        }
                    }

                    if (stateTimer < 0.2f) {
                        // For the first 0.2 s the head jitters within a 0.05 radius; SetState
                        // restores the origin.
                        head.localPosition = headOriginLocalPos + Random.insideUnitSphere * 0.05f;
                    }

                    // After 3 s, NORMAL's PistonGravity drops the piston from 2.5 above back to
                    // start height.
                    if (stateTimer > 3.0f) {
                        SetState(TurretState.NORMAL);
                    }

                    break;
            }

            // The piston never turns while dead or while the player is caught.
            if (!dead && player.ability != player.caughtAbility) {
                piston.rotation = Quaternion.RotateTowards(piston.rotation, targetPistonRotation, rotSpeed * Core.dt);
            }
        }

        /// <summary>
        /// Below start height the piston snaps up and stops; above it, it accelerates downward at
        /// 10 units/s², capped at 30 units/s. Example: from 2.5 above, it lands after about 0.71 s
        /// at about 7 units/s.
        /// </summary>
        private void PistonGravity() {
            if (piston.localPosition.y < pistonStartPos.y) {
                velocity = Vector3.zero;
                piston.localPosition = new Vector3(piston.localPosition.x, pistonStartPos.y, piston.localPosition.z);
            } else {
                velocity.y = Mathf.Max(-30.0f, velocity.y - 10.0f * Core.dt);
            }
        }

        /// <summary>
        /// OnTriggerStay can re-enter HITPAUSE every physics frame; the prevState check keeps the
        /// sound and claw close from repeating while the timer keeps restarting.
        /// </summary>
        private void SetState(TurretState setState) {
            TurretState prevState = state;
            state = setState;
            stateTimer = 0.0f;
            head.localPosition = headOriginLocalPos;
            
            switch (state) {
                case TurretState.DOWN:
                    // DOWN snaps cockpit, piston, hatches and rotation to their hidden values at
                    // once.
                    cockpit.localPosition = cockpitHiddenPos;
                    piston.localPosition = pistonHiddenPos;
                    hatchR.localPosition = hatchRHiddenPos;
                    hatchL.localPosition = hatchLHiddenPos;
                    piston.rotation = startRot;
                    velocity = Vector3.zero;
                    break;
                case TurretState.RISING:
                    piston.rotation = startRot;
                    break;
                case TurretState.LOWERING:
                    ClearMissiles();
                    Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TurretDown, audioSource, 0.0f);
                    break;
                case TurretState.NORMAL:
                    agroRangeTimer = 0.0f;
                    if (!dead) {
                        graffitiSpotDamager.SetGraffitiSpotsActive(false);
                    }
                    break;
                case TurretState.HITPAUSE:
                    if (prevState != TurretState.HITPAUSE) {
                        Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.CockpitGetHit, audioSource, 0.0f);
                        clawTemp.GetComponent<Animator>().Play("turretClawClose");
                        clawState = ClawState.CLOSED;
                    }

                    break;
                case TurretState.KNOCKBACK_UP:
                    // 24 × 0.5 gives 12 units/s upward.
                    velocity = Vector3.up * 24.0f * 0.5f;
                    Vector3 dirToPlayer = player.transform.position - piston.position;
                    dirToPlayer.y = 0;
                    Vector3 dir = dirToPlayer.normalized;
                    // Piston and target snap together to face the player horizontally, so there is
                    // no turning delay.
                    piston.rotation = targetPistonRotation = Quaternion.LookRotation(dir);
                    Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TurretRaise, audioSource, 0.0f);
                    break;
                case TurretState.KNOCKBACK_STAY:
                    // The piston is placed exactly at the top, cancelling any overshoot from the
                    // launch frame.
                    piston.localPosition = pistonStartPos + Vector3.up * extensionHeight;
                    velocity = Vector3.zero;
                    break;
            }
        }

        /// <summary>
        /// The crime report, effect and missile clearing run only on the first call; the dead flag
        /// and the attack release apply on every call.
        /// </summary>
        private void Dead() {
            if (!dead) {
                if (!spawnedInEncounter) {
                    WantedManager.instance.CrimePerpetrated(WantedManager.Crime.OFFICER_DOWN);
                }
                brokenVFX.Play();
                
                ClearMissiles();      
            }

            dead = true;
            WorldHandler.instance.ReleaseAttack(this);
        }

        public override bool IsDead() {
            return dead;
        }

        private void ClearMissiles() {
            missileLauncherLeft.ClearMissiles();
            missileLauncherRight.ClearMissiles();
        }

        /// <summary>
        /// Zeroing velocity stops any knockback launch or fall during the hit pause.
        /// </summary>
        private void Knockback(Vector3 fromDirection) {
            hitDir = fromDirection;
            velocity = Vector3.zero;

            SetState(TurretState.HITPAUSE);
        }

        public void PlayerCaught() {
        }

        /// <summary>
        /// Zeroing the cooldown means the claw waits 5 s before it can reopen.
        /// </summary>
        public void PlayerEscaped() {
            Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.CockpitGetHit, audioSource, 0.0f);
            clawState = ClawState.CLOSED;
            clawTemp.GetComponent<Animator>().Play("turretClawClose");
            attackCooldown = 0.0f;
        }

        /// <summary>
        /// The state advances one frame per call, and progress is judged by the right hatch's local
        /// x alone. The sound plays only when leaving IN, and OUT is set on the frame after the
        /// right hatch passes its extended x.
        /// </summary>
        private void ExtendHatches() {
            if (hatchState != HatchState.OUT) {
                if (hatchState == HatchState.IN) {
                    Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, audioSource, 0.0f);
                }
                hatchState = HatchState.EXTENDING;

                if (hatchR.localPosition.x > hatchRExtendedPos.x) {
                    hatchR.position -= hatchR.right * hatchDistance * Core.dt * 3.0f;
                    hatchL.position += hatchL.right * hatchDistance * Core.dt * 3.0f;
                } else {
                    hatchState = HatchState.OUT;
                }
            }
        }

        /// <summary>
        /// Mirrors ExtendHatches, and missiles are cleared when the hatches are fully in. The same
        /// hatch sound plays when leaving OUT.
        /// </summary>
        private void RetractHatches() {
            if (hatchState != HatchState.IN) {
                if (hatchState == HatchState.OUT) {
                    Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, audioSource, 0.0f);
                }
                hatchState = HatchState.RETRACTING;

                if (hatchR.localPosition.x < hatchRExtendedPos.x + hatchDistance) {
                    hatchR.position += hatchR.right * hatchDistance * Core.dt * 3.0f;
                    hatchL.position -= hatchL.right * hatchDistance * Core.dt * 3.0f;
                } else {
                    hatchState = HatchState.IN;
                    ClearMissiles();
                }
            }
        }

        public override void OnTriggerStay(Collider other) {
            base.OnTriggerStay(other);
            // Any collider on layer 18 triggers the knockback and missile clear, but the bounce
            // below is applied only when that collider belongs to this turret's player.
            if (other.gameObject.layer == 18) {
                Vector3 flatDirToPlayer = player.tf.position - piston.position;
                flatDirToPlayer.y = 0;
                Vector3 flatDirToPlayerNorm = flatDirToPlayer.normalized;

                Knockback(flatDirToPlayerNorm);
                ClearMissiles();
                
                Vector3 refPoint = player.tf.position;
                refPoint = piston.transform.position + flatDirToPlayerNorm * hitExtent;
                refPoint.y = player.tf.position.y;
                
                HitBounceAbility.BounceType bounceAfterHit = HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR_GRAF;

                // Grounded gives the ground graffiti bounce. Airborne with the piston more than 1
                // unit above rest (raised by knockback) gives a plain bounce; otherwise the air
                // graffiti bounce applies.
                if (player.IsGrounded()) {
                    bounceAfterHit = HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND_GRAF;
                } else if (piston.localPosition.y > pistonStartPos.y + 1.0f) {
                    bounceAfterHit = HitBounceAbility.BounceType.PLAIN_BOUNCE;
                }

                // A dead turret swaps both graffiti variants for their plain turret versions;
                // PLAIN_BOUNCE is unchanged.
                if (dead) {
                    if (bounceAfterHit == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND_GRAF) {
                        bounceAfterHit = HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND;
                    } else if (bounceAfterHit == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR_GRAF) {
                        bounceAfterHit = HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR;
                    }
                }
                
                if (other.gameObject.GetComponentInParent<Player>() == player) {
                    player.hitBounceAbility.TurretBounce(gameObject, bounceCollider, bounceAfterHit);
                }
            }
        }

        private void Fire(Vector3 dirToPlayer, float distToPlayer, bool tilted) {
            Quaternion dirQuad = Quaternion.LookRotation(dirToPlayer);

            // Beyond 18 units, an untilted shot has 40° subtracted from its pitch, which in Unity
            // raises the aim. Example: a level player at 20 units is shot at 40° above horizontal.
            // Both launchers get the same direction.
            if (!tilted && distToPlayer > 18.0f) {
                Vector3 eulerAngles = dirQuad.eulerAngles;
                dirQuad = Quaternion.Euler(eulerAngles.x - 40.0f, eulerAngles.y, eulerAngles.z);
            }

            missileLauncherLeft.Shoot(dirQuad * Vector3.forward);
            missileLauncherRight.Shoot(dirQuad * Vector3.forward);
        }

        protected override void Die() {
            base.Die();
            
            // If this player last painted the first graffiti spot, combat is blocked for 5 s, the
            // crime is reported, and the player is moved to that spot with a small forward and
            // upward push.
            if (graffitiSpotDamager.GSpots[0].lastPlayerToPaint == player) {
                WorldHandler.instance.AddCombatBlocker(5.0f);
                WantedManager.instance.CrimePerpetrated(WantedManager.Crime.OFFICER_DOWN);
                player.tf.position = graffitiSpotDamager.GSpots[0].GetGraffitiSpotPlayerPos();
                player.SetVelocity(player.dir * 2.0f + Vector3.up * 2.5f);
            }
            Dead();
        }

        public override void OnPlayerRevive() {
            base.OnPlayerRevive();
        }

        /// <summary>
        /// SetState(DOWN) already snaps the hatches to hidden, so hatchState is set to IN to match
        /// without animating.
        /// </summary>
        public override void StandDown(bool alsoStandDownFromBattle = false) {
            base.StandDown(alsoStandDownFromBattle);
            SetState(TurretState.DOWN);
            ClearMissiles();
            hatchState = HatchState.IN;
        }

        public override bool ShouldBeReplaced() {
            // A dead turret is never replaced; otherwise the base class decides.
            return !IsDead() && base.ShouldBeReplaced();
        }
    }
}
