/*
 * Runs a police enemy that fights with a shield and a baton, using two levels of state. The base
 * class's basic states (spawning, active, unactive) call the overrides here. While active,
 * UpdateState runs a per-frame switch over ShieldCopState, SetState applies entry settings and
 * ExitState undoes settings from the state being left. Every pending player hit passes through
 * DoKnockBackIfNecessary, which decides between a shield block and a real hit response. When HP
 * reaches zero the cop drops its weapons as physics props, heads for the nearest reachable police
 * tube and rides it away, or stays down if no tube is found. Setup must run first, since it wires
 * up the shared components that every state uses.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Reptile;

namespace Reptile
{
	public class ShieldCop : BasicEnemy
	{
		/// <summary>
		/// Gives each component its references to this enemy, the shared positioning info, the
		/// player and each other.
		/// </summary>
		protected override void Setup()
		{
			base.Setup();
			this.animations.Init(this);
			this.hitBoxResponse.Init(this, this.player, this.positioningInfo, this.navmeshMovement, this.animations);
			this.navmeshMovement.Init(this, this.positioningInfo, this.player);
			this.shieldWeapon.Init(this, this.positioningInfo);
			this.batonWeapon.Init(this, this.positioningInfo);
			this.shield.Init();
			this.enemyVoices.Init();
			this.graffitiSpotDamager.Init(this);
			// Caches the body's default shared material so EnterSpawningState can restore it on
			// every respawn.
			this.normalGraffitiMaterial = this.sprayedVisual.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
			this.graffitiUpdater.Init(this);
		}

		/// <summary>
		/// Holds the cop inside the tube with movement and hit detection off. It also clears spray
		/// visuals, the body material and the graffiti spots, so a reused instance starts each life
		/// unmarked.
		/// </summary>
		protected override void EnterSpawningState()
		{
			base.EnterSpawningState();
			this.navmeshMovement.Deactivate();
			this.hitBoxResponse.Deactivate();
			this.animations.PlayAnim(this.idleTubeHash, false, 0f);
			this.sprayedVisual.enabled = false;
			this.shieldSprayedVisual.SetActive(false);
			this.sprayedVisual.GetComponent<SkinnedMeshRenderer>().sharedMaterial = this.normalGraffitiMaterial;
			this.graffitiSpotDamager.ResetGraffitiSpots();
			this.graffitiSpotDamager.SetGraffitiSpotsActive(false);
		}

		/// <summary>
		/// Waits 1.5 s in the tube pose, then steps out at speed 3 for about 0.25 s, and becomes
		/// ACTIVE after 1.75 s.
		/// </summary>
		protected override void UpdateSpawning()
		{
			base.UpdateSpawning();
			if ((double)this.basicStateTime > 1.5)
			{
				this.navmeshMovement.Activate();
				// The target is rebuilt each frame from the current position, so the cop keeps
				// walking forward instead of stopping at a fixed point.
				this.navmeshMovement.MoveToStaticTarget(this.tf.position + this.tf.forward * 1f, false);
				this.navmeshMovement.SetMovementSpeed(3f);
				this.MovementAnimation();
			}
			if ((double)this.basicStateTime > 1.75)
			{
				this.SetBasicState(BasicEnemy.BasicEnemyState.ACTIVE);
			}
		}

		/// <summary>
		/// Resets everything tied to one life: full HP, equipped weapons, shield, dropped props,
		/// tube target, death flags and the engage-voice flag.
		/// </summary>
		protected override void EnteringActiveState()
		{
			base.EnteringActiveState();
			this.navmeshMovement.Activate();
			this.hitBoxResponse.Activate();
			this.shieldWeapon.Equip(true);
			this.batonWeapon.Equip(true);
			this.shield.ResetShield();
			this.HP = this.fullHP;
			// Picks the run-away animation once per life: about 60% runAway and 40% runAwayB.
			this.selectedRunAwayHash = ((UnityEngine.Random.value < 0.6f) ? this.runAwayHash : this.runAwayBHash);
			this.looseWeapon = null;
			this.looseShield = null;
			this.targetPoliceTube = null;
			this.SetState(ShieldCop.ShieldCopState.IDLE);
			this.didDeathPause = false;
			this.didDeathScream = false;
			this.canPlayEngageSound = true;
			// The spawn line plays only when the player is between 20 and 40 units away.
			if (this.CheckIfInRange(40f) && !this.CheckIfInRange(20f))
			{
				this.enemyVoices.PlaySpawn();
			}
		}

		protected override void UpdateActive()
		{
			base.UpdateActive();
			this.UpdateState();
		}

		/// <summary>
		/// Every transition runs through here and resets stateTime to zero. The timers in ATTACK (3
		/// s), BLOCK (0.75 s) and RUNAWAY (5 s) count from that reset.
		/// </summary>
		private void SetState(ShieldCop.ShieldCopState targetState)
		{
			this.lastState = this.shieldCopState;
			this.ExitState(this.shieldCopState);
			this.shieldCopState = targetState;
			this.stateTime = 0f;
			switch (this.shieldCopState)
			{
			case ShieldCop.ShieldCopState.IDLE:
				this.navmeshMovement.MoveToPlayer(5f, true);
				this.navmeshMovement.SetRotationSpeed(1f);
				this.navmeshMovement.LookAtPlayer(false, false);
				this.navmeshMovement.SetMovementSpeed(7f);
				return;
			case ShieldCop.ShieldCopState.MOVETOCIRCLE:
				// Re-arms the engage line, with a 70% chance, only after it has been used and only
				// while the player is beyond 15 units.
				if (!this.canPlayEngageSound && UnityEngine.Random.value > 0.3f && !this.CheckIfInRange(15f))
				{
					this.canPlayEngageSound = true;
				}
				this.navmeshMovement.MoveToPlayer(4f, true);
				this.navmeshMovement.SetRotationSpeed(1f);
				this.navmeshMovement.LookAtMoveDir(false);
				this.navmeshMovement.SetMovementSpeed(7f);
				return;
			case ShieldCop.ShieldCopState.ROTATEAROUND:
				this.navmeshMovement.CirclePlayer(1f, 4f, 7f, 0.5f, 20f, 40f, 0.5f, false);
				this.navmeshMovement.SetRotationSpeed(5f);
				this.navmeshMovement.SetMovementSpeed(3f);
				return;
			case ShieldCop.ShieldCopState.ATTACK:
				// Picks one of two swing animations 50/50, and starts both weapons on the same
				// swing.
				this.animations.PlayAnim((UnityEngine.Random.value < 0.5f) ? this.attackMeleeAHash : this.attackMeleeBHash, true, 0f);
				this.shieldWeapon.Attack();
				this.batonWeapon.Attack();
				this.enemyVoices.PlayAttack();
				this.navmeshMovement.MoveToPlayer(0f, false);
				this.navmeshMovement.LookAtPlayer(false, false);
				this.navmeshMovement.MoveToPlayer(1f, false);
				// Starts the attack at speed zero. UpdateState raises the speed while a weapon is
				// in its ATTACK phase.
				this.navmeshMovement.SetMovementSpeed(0f);
				this.navmeshMovement.StopObstacleAvoidance();
				return;
			case ShieldCop.ShieldCopState.BLOCK:
				this.animations.PlayAnim(this.shieldBlockHash, false, 0f);
				this.navmeshMovement.MoveToStaticTarget(this.tf.position, false);
				this.navmeshMovement.LookAtPlayer(true, false);
				this.navmeshMovement.SetRotationSpeed(5f);
				// A blocked spray hit paints the shield. Any other blocked hit knocks the player
				// back with a shield bash along the negated DiffToPlayer. Either way, the pending
				// hit is cancelled afterwards.
				if (this.hitBoxResponse.IncomingHitType == EnemyHitResponse.HitType.SPRAY)
				{
					this.shieldSprayedVisual.SetActive(true);
				}
				else
				{
					this.player.GetHit(0, -this.positioningInfo.DiffToPlayer.normalized, KnockbackAbility.KnockbackType.SHIELDBASH);
				}
				this.hitBoxResponse.CancelHit();
				return;
			case ShieldCop.ShieldCopState.HITRESPONSE:
				this.navmeshMovement.SetRotationSpeed(1f);
				// The death scream plays once per life. Later hits play the hurt line instead.
				if (this.HP <= 0 && !this.didDeathScream)
				{
					this.enemyVoices.PlayDeath();
					this.didDeathScream = true;
				}
				else
				{
					this.enemyVoices.PlayHurt();
				}
				this.shieldWeapon.CancelAttack();
				if (this.hitBoxResponse.IncomingHitType == EnemyHitResponse.HitType.SPRAY)
				{
					this.sprayedVisual.enabled = true;
					this.shieldSprayedVisual.SetActive(true);
					return;
				}
				return;
			case ShieldCop.ShieldCopState.STUNNED:
				this.animations.PlayAnim(this.shieldOpenStunnedHash, false, 0f);
				return;
			case ShieldCop.ShieldCopState.DIE:
				// Once dead, the cop stays down, stops moving, reports the crime and leaves the
				// combat arbiter. UpdateState then waits until it is off screen to deactivate it.
				this.hitBoxResponse.SetStayDownOnDeathThisTime(true);
				this.navmeshMovement.StopObstacleAvoidance();
				this.navmeshMovement.StopMoving();
				this.ReportCrime();
				this.worldHandlerInstance.UnsubscribeToCombatArbiter(this);
				return;
			case ShieldCop.ShieldCopState.RUNAWAY:
				// returnPos was claimed from the tube during HITRESPONSE. The run speed is drawn
				// from 4.5 to 5.
				this.navmeshMovement.MoveToStaticTarget(this.returnPos, true);
				this.navmeshMovement.LookAtMoveDir(false);
				this.navmeshMovement.SetRotationSpeed(1f);
				this.navmeshMovement.SetMovementSpeed(UnityEngine.Random.Range(4.5f, 5f));
				return;
			case ShieldCop.ShieldCopState.RETURN:
				this.navmeshMovement.SetRotationSpeed(1f);
				this.navmeshMovement.MoveToStaticTarget(this.targetPoliceTube.GetSpawnTransform().position, false);
				// Parenting to the tube's spawn transform makes the cop follow the tube as it
				// moves.
				this.tf.parent = this.targetPoliceTube.GetSpawnTransform();
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Advances stateTime by Core.dt and runs the current state. DoKnockBackIfNecessary returns
		/// true whenever a hit is pending, and cases return at that point so movement logic doesn't
		/// run on the same frame.
		/// </summary>
		private void UpdateState()
		{
			this.stateTime += Core.dt;
			switch (this.shieldCopState)
			{
			case ShieldCop.ShieldCopState.IDLE:
				this.MovementAnimation();
				if (!this.DoKnockBackIfNecessary())
				{
					this.MoveToCircleOrCircleAround();
					return;
				}
				return;
			case ShieldCop.ShieldCopState.MOVETOCIRCLE:
				this.MovementAnimation();
				if (this.canPlayEngageSound && this.CheckIfInRange(15f))
				{
					this.enemyVoices.PlayEngage();
					this.canPlayEngageSound = false;
				}
				// Priority while approaching or circling: pending hit first, then an attack if
				// permitted, then a range-based movement change.
				if (!this.DoKnockBackIfNecessary() && !this.AttackIfInRangeAndAble())
				{
					this.CirclePlayerIfInRange();
					return;
				}
				return;
			case ShieldCop.ShieldCopState.ROTATEAROUND:
				this.MovementAnimation();
				if (!this.DoKnockBackIfNecessary() && !this.AttackIfInRangeAndAble())
				{
					this.MoveToCircleIfTooFar();
					return;
				}
				return;
			case ShieldCop.ShieldCopState.ATTACK:
				// While either weapon is mid-swing, the cop lunges. Speed equals the distance to
				// the player when that is under 1 unit (0.6 away gives speed 0.6), otherwise 5.
				if (this.shieldWeapon.State == EnemyMeleeWeapon.AttackState.ATTACK || this.batonWeapon.State == EnemyMeleeWeapon.AttackState.ATTACK)
				{
					this.navmeshMovement.SetMovementSpeed((this.positioningInfo.DistToPlayer < 1f) ? this.positioningInfo.DistToPlayer : 5f);
					// Within 4 units it drives at a point 5 units ahead and keeps its current
					// facing, so it stops turning toward the player mid-swing.
					if (this.CheckIfInRange(4f))
					{
						this.navmeshMovement.MoveToStaticTarget(this.tf.position + this.tf.forward * 5f, false);
						this.navmeshMovement.LookAtCurrentDir(false);
					}
				}
				else if (this.batonWeapon.State == EnemyMeleeWeapon.AttackState.RECOVER || this.stateTime > 3f)
				{
					this.navmeshMovement.StartObstacleAvoidance();
					this.navmeshMovement.StopMoving();
					this.navmeshMovement.SetMovementSpeed(0f);
					if (this.stateTime > 3f)
					{
						// On the 3 s timeout, the result depends on whether any weapon connected
						// and where the player is. If neither weapon connected and the player is
						// mostly not in front (dot below 0.2, roughly beyond 78°), the cop looks
						// around and adds a 3 s combat blocker. Otherwise it beats its shield.
						if (!this.shieldWeapon.HitLanded && !this.batonWeapon.HitLanded && Vector3.Dot(this.tf.forward, this.positioningInfo.DirToPlayer) < 0.2f)
						{
							this.worldHandlerInstance.AddCombatBlocker(3f);
							this.animations.PlayAnim(this.lookAroundHash, false, 0f);
							this.navmeshMovement.LookAtCurrentDir(false);
						}
						else
						{
							this.animations.PlayAnim(this.beatShieldHash, false, 0f);
							this.navmeshMovement.LookAtCurrentDir(false);
						}
					}
				}
				// Cancels incoming hits unless both weapons are recovering or the shield weapon is
				// idle. When they are, a pending hit is handled instead.
				if ((this.shieldWeapon.State != EnemyMeleeWeapon.AttackState.RECOVER || this.batonWeapon.State != EnemyMeleeWeapon.AttackState.RECOVER) && this.shieldWeapon.State != EnemyMeleeWeapon.AttackState.NONE)
				{
					this.hitBoxResponse.CancelHit();
				}
				else if (this.DoKnockBackIfNecessary())
				{
					return;
				}
				// The attack ends only once both weapons are back to NONE.
				if (this.shieldWeapon.State == EnemyMeleeWeapon.AttackState.NONE && this.batonWeapon.State == EnemyMeleeWeapon.AttackState.NONE)
				{
					this.MoveToCircleOrCircleAround();
					return;
				}
				return;
			case ShieldCop.ShieldCopState.BLOCK:
				// Hits during the 0.75 s block are swallowed. After that, the block line plays and
				// circling resumes.
				this.hitBoxResponse.CancelHit();
				if (this.stateTime > 0.75f)
				{
					this.enemyVoices.PlayBlock();
					this.MoveToCircleOrCircleAround();
					return;
				}
				return;
			case ShieldCop.ShieldCopState.HITRESPONSE:
			{
				// Graffiti spots are live only while the cop is knocked down, the player is within
				// 4 units, DiffToPlayer.y is below 2, and the player is airborne.
				if (this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKDOWN && this.positioningInfo.DistToPlayer < 4f && this.positioningInfo.DiffToPlayer.y < 2f && !this.player.IsGrounded())
				{
					this.graffitiSpotDamager.SetGraffitiSpotsActive(true);
				}
				else
				{
					this.graffitiSpotDamager.SetGraffitiSpotsActive(false);
				}
				if (this.HP <= 0)
				{
					// One bounce and hit pause on a killing hit that leaves HP at exactly 0. It
					// fires after 0.06 s in the state and only if the hit wasn't a boost, special
					// air or explosion. The pause lasts the bounce's hitpause duration plus 0.1 s.
					if (this.HP == 0 && !this.didDeathPause && this.stateTime > 0.06f && this.hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.PLAYER_BOOST && this.hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.PLAYER_SPECIALAIR && this.hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.EXPLOSION)
					{
						this.player.hitBounceAbility.Trigger(this.tf.position, 0.5f, HitBounceAbility.BounceType.PLAIN_BOUNCE);
						this.DoHitPause(this.player.hitBounceAbility.hitpauseDuration + 0.1f, true);
						this.didDeathPause = true;
					}
					// Clones the baton and shield visuals into loose props on the first knockback
					// or knockdown after death, and unequips the real weapons. Each clone gets a
					// collider, a rigidbody with an upward impulse of 5, a 2 s OneOffVisualEffect
					// and layer 21. The null check limits this to once per life.
					if (this.looseWeapon == null && (this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKBACK || this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKDOWN))
					{
						this.looseWeapon = UnityEngine.Object.Instantiate<GameObject>(this.batonWeapon.VisualRoot);
						this.batonWeapon.Equip(false);
						this.looseShield = UnityEngine.Object.Instantiate<GameObject>(this.shieldWeapon.VisualRoot);
						this.shieldWeapon.Equip(false);
						this.looseWeapon.transform.position = this.batonWeapon.VisualRoot.transform.position;
						this.looseWeapon.transform.rotation = this.batonWeapon.VisualRoot.transform.rotation;
						this.looseWeapon.AddComponent<BoxCollider>();
						this.looseWeapon.AddComponent<Rigidbody>().AddForce(Vector3.up * 5f, ForceMode.Impulse);
						this.looseWeapon.AddComponent<OneOffVisualEffect>().duration = 2f;
						this.looseWeapon.layer = 21;
						this.looseShield.transform.position = this.shieldWeapon.VisualRoot.transform.position;
						this.looseShield.transform.rotation = this.shieldWeapon.VisualRoot.transform.rotation;
						this.looseShield.AddComponent<BoxCollider>();
						this.looseShield.AddComponent<Rigidbody>().AddForce(Vector3.up * 5f, ForceMode.Impulse);
						this.looseShield.AddComponent<OneOffVisualEffect>().duration = 2f;
						this.looseShield.layer = 21;
					}
					if (this.targetPoliceTube == null)
					{
						// The search mask adds the Jump navmesh area to the cop's own areas, so
						// tubes reached over jump links count. It retries each frame until a tube
						// is found.
						this.targetPoliceTube = WantedManager.instance.GetNearestPoliceTube(this.tf.position, this.navmeshMovement.GetAreaMask() | 1 << NavMesh.GetAreaFromName("Jump"));
					}
					// Lying down with no reachable tube means the cop stays dead.
					if (this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.LYINGDOWN && this.targetPoliceTube == null)
					{
						this.SetState(ShieldCop.ShieldCopState.DIE);
						return;
					}
					if (this.targetPoliceTube != null)
					{
						// The claim is repeated every frame while a tube is known. The run away
						// only starts once the hit response has fully ended.
						this.returnPos = this.targetPoliceTube.ClaimForReturn(this.tf.position);
						if (this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.NONE)
						{
							this.SetState(ShieldCop.ShieldCopState.RUNAWAY);
							return;
						}
					}
				}
				else
				{
					if (this.DoKnockBackIfNecessary())
					{
						return;
					}
					if (this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.NONE)
					{
						// Each hit that goes through increments the counter in
						// DoKnockBackIfNecessary. Fewer than 3 such hits gives a 2 s stun. The
						// third clears the counter and returns straight to IDLE.
						if (this.attacksReceivedWhileStunned < 3)
						{
							this.stunTimer = 2f;
							this.SetState(ShieldCop.ShieldCopState.STUNNED);
						}
						else
						{
							this.stunTimer = 0f;
							this.attacksReceivedWhileStunned = 0;
							this.SetState(ShieldCop.ShieldCopState.IDLE);
						}
					}
				}
				return;
			}
			case ShieldCop.ShieldCopState.STUNNED:
				// While stunTimer is positive, DoKnockBackIfNecessary lets hits through instead of
				// blocking.
				this.stunTimer -= Core.dt;
				if (this.DoKnockBackIfNecessary())
				{
					return;
				}
				if (this.stunTimer <= 0f)
				{
					this.MoveToCircleOrCircleAround();
					return;
				}
				return;
			case ShieldCop.ShieldCopState.DIE:
				// SqrDistToPlayer above 100 means more than 10 units away.
				if (!WorldHandler.instance.IsReallyInScreen(this.tf.position) && this.positioningInfo.SqrDistToPlayer > 100f)
				{
					this.SetBasicState(BasicEnemy.BasicEnemyState.UNACTIVE);
					return;
				}
				return;
			case ShieldCop.ShieldCopState.RUNAWAY:
				this.MovementAnimationRunAway();
				if (WorldHandler.instance.IsReallyInScreen(this.tf.position))
				{
					// Resetting while visible means the give-up timers below only count time spent
					// off screen.
					this.stateTime = 0f;
				}
				// Within 10 units of the claimed point, the cop asks the tube to come up unless it
				// is already up.
				if (Vector3.Distance(this.returnPos, this.tf.position) < 10f && this.targetPoliceTube.State != PoliceTubeSpawner.TubeState.UPTORETURN)
				{
					this.targetPoliceTube.ComeUpForReturn();
				}
				if (this.DoKnockBackIfNecessary())
				{
					return;
				}
				// Boards once within 0.3 units of the point and after the tube has been up for
				// more than 1.5 s.
				if (Vector3.Distance(this.returnPos, this.tf.position) < 0.3f && this.targetPoliceTube.State == PoliceTubeSpawner.TubeState.UPTORETURN && this.targetPoliceTube.TubeStateTime > 1.5f)
				{
					this.SetState(ShieldCop.ShieldCopState.RETURN);
					return;
				}
				// Gives up, releasing the claim and deactivating, after 5 s off screen. It also
				// gives up after 0.5 s off screen if it has stopped moving or the player is beyond
				// 10 units.
				if (this.stateTime > 5f || (this.stateTime > 0.5f && (this.navmeshMovement.GetLocalMovementVelocity().sqrMagnitude == 0f || this.positioningInfo.DistToPlayer > 10f)))
				{
					this.targetPoliceTube.UnclaimForReturn();
					this.SetBasicState(BasicEnemy.BasicEnemyState.UNACTIVE);
					return;
				}
				return;
			case ShieldCop.ShieldCopState.RETURN:
				this.MovementAnimationRunAway();
				// Within about 0.32 units (squared 0.1), the cop snaps onto the spawn point and
				// hands control to the tube. The Activated check makes this run once.
				if ((this.targetPoliceTube.GetSpawnTransform().position - this.tf.position).sqrMagnitude < 0.1f && this.navmeshMovement.Activated)
				{
					this.tf.position = this.targetPoliceTube.GetSpawnTransform().position;
					this.navmeshMovement.Deactivate();
					this.targetPoliceTube.ReadyToGoDown();
				}
				// After the tube has left UPTORETURN for over 2 s, the cop detaches, frees the
				// tube, reports the crime and deactivates.
				if (this.targetPoliceTube.State != PoliceTubeSpawner.TubeState.UPTORETURN && this.targetPoliceTube.TubeStateTime > 2f)
				{
					this.tf.parent = null;
					this.targetPoliceTube.UnclaimForReturn();
					this.ReportCrime();
					this.worldHandlerInstance.UnsubscribeToCombatArbiter(this);
					this.SetBasicState(BasicEnemy.BasicEnemyState.UNACTIVE);
					return;
				}
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Switches on the state being left, not on the argument. Leaving ATTACK restores obstacle
		/// avoidance and cancels both swings. Leaving DIE restores the avoidance stopped on entry.
		/// Leaving HITRESPONSE deactivates the whole enemy if the player can't be reached from the
		/// navmesh.
		/// </summary>
		private void ExitState(ShieldCop.ShieldCopState targetState)
		{
			switch (this.shieldCopState)
			{
			case ShieldCop.ShieldCopState.ATTACK:
				this.navmeshMovement.StartObstacleAvoidance();
				this.shieldWeapon.CancelAttack();
				this.batonWeapon.CancelAttack();
				return;
			case ShieldCop.ShieldCopState.HITRESPONSE:
				if (this.navmeshMovement.Agent.isActiveAndEnabled && !this.navmeshMovement.ValidateCanReachPlayerFromNavmesh())
				{
					this.SetBasicState(BasicEnemy.BasicEnemyState.UNACTIVE);
					return;
				}
				return;
			case ShieldCop.ShieldCopState.DIE:
				break;
			default:
				return;
			}
			this.navmeshMovement.StartObstacleAvoidance();
		}

		protected override void EnteringUnactiveState()
		{
			base.EnteringUnactiveState();
			this.navmeshMovement.Deactivate();
		}

		/// <summary>
		/// On a navmesh link, the link type picks the clip: escalator runs with a random third
		/// PlayAnim argument, drops play the jump then the landing, and other links vault. Off
		/// links, movement plays the shuffle with local velocity fed to the blend parameters, and
		/// standing still plays idleAgro.
		/// </summary>
		private void MovementAnimation()
		{
			if (this.navmeshMovement.IsOnNavMeshLink())
			{
				if (this.navmeshMovement.IsOnEscalator())
				{
					this.animations.PlayAnim(this.moveRunHash, false, UnityEngine.Random.value);
					return;
				}
				if (this.navmeshMovement.IsDrop())
				{
					if (this.navmeshMovement.Landed)
					{
						this.animations.PlayAnim(this.jumpDownLandHash, false, 0f);
						return;
					}
					this.animations.PlayAnim(this.jumpDownHash, false, 0f);
					return;
				}
				else
				{
					this.animations.PlayAnim(this.vaultFenceHash, false, 0f);
					return;
				}
			}
			else
			{
				if (this.navmeshMovement.GetVelocity().sqrMagnitude > 0f)
				{
					this.animations.PlayAnim(this.moveShuffleHash, false, 0f);
					Vector3 localMovementVelocity = this.navmeshMovement.GetLocalMovementVelocity();
					this.animations.SetFloatParameter(this.moveDirectionXHash, localMovementVelocity.x);
					this.animations.SetFloatParameter(this.moveDirectionYHash, localMovementVelocity.z);
					return;
				}
				this.animations.PlayAnim(this.idleAgroHash, false, 0f);
				return;
			}
		}

		/// <summary>
		/// Same link handling as MovementAnimation, using the run-away clips. Running plays only
		/// above speed 2 (squared 4) and while moving forward. So backing off at speed 1.5 plays
		/// idleRunAway.
		/// </summary>
		private void MovementAnimationRunAway()
		{
			if (this.navmeshMovement.IsOnNavMeshLink())
			{
				if (this.navmeshMovement.IsOnEscalator())
				{
					this.animations.PlayAnim(this.selectedRunAwayHash, false, UnityEngine.Random.value);
					return;
				}
				if (this.navmeshMovement.IsDrop())
				{
					if (this.navmeshMovement.Landed)
					{
						this.animations.PlayAnim(this.jumpDownLandHash, false, 0f);
						return;
					}
					this.animations.PlayAnim(this.jumpDownHash, false, 0f);
					return;
				}
				else
				{
					this.animations.PlayAnim(this.vaultFenceHash, false, 0f);
					return;
				}
			}
			else
			{
				if (this.navmeshMovement.GetVelocity().sqrMagnitude > 0f)
				{
					Vector3 localMovementVelocity = this.navmeshMovement.GetLocalMovementVelocity();
					if (this.navmeshMovement.GetVelocity().sqrMagnitude > 4f && localMovementVelocity.z > 0f)
					{
						this.animations.PlayAnim(this.selectedRunAwayHash, false, 0f);
					}
					else
					{
						this.animations.PlayAnim(this.idleRunAwayHash, false, 0f);
					}
					this.animations.SetFloatParameter(this.moveDirectionXHash, localMovementVelocity.x);
					this.animations.SetFloatParameter(this.moveDirectionYHash, localMovementVelocity.z);
					return;
				}
				this.animations.PlayAnim(this.idleRunAwayHash, false, 0f);
				return;
			}
		}

		public override bool IsDead()
		{
			// Negative HP from overkill also counts as dead.
			return this.HP <= 0;
		}

		private bool MoveToCircleIfTooFar()
		{
			// Circling starts within 7.5 units, but the cop returns to approaching only beyond 9.
			// The gap keeps a cop near one boundary from switching every frame.
			bool tooFar = !this.CheckIfInRange(9f);
			if (tooFar)
			{
				this.SetState(ShieldCop.ShieldCopState.MOVETOCIRCLE);
			}
			return tooFar;
		}

		private bool CirclePlayerIfInRange()
		{
			bool inRange = this.CheckIfInRange(7.5f);
			if (inRange)
			{
				this.SetState(ShieldCop.ShieldCopState.ROTATEAROUND);
			}
			return inRange;
		}

		/// <summary>
		/// Always changes state and returns true. The 7.55 threshold sits just above
		/// CirclePlayerIfInRange's 7.5.
		/// </summary>
		private bool MoveToCircleOrCircleAround()
		{
			bool stateChanged = false;
			if (this.CheckIfInRange(7.55f))
			{
				this.SetState(ShieldCop.ShieldCopState.ROTATEAROUND);
				stateChanged = true;
			}
			else
			{
				this.SetState(ShieldCop.ShieldCopState.MOVETOCIRCLE);
				stateChanged = true;
			}
			return stateChanged;
		}

		/// <summary>
		/// A hit goes through to HITRESPONSE in several cases: a boost, special air or explosion
		/// hit; while stunned; or after both weapons missed and are recovering with the player
		/// behind (dot below 0). Each such hit re-arms a 2 s stun and counts toward the stun limit.
		/// Otherwise, if not stunned and the hit response is NONE or KNOCKBACK, the cop blocks,
		/// unless it is a spray hit on an already painted shield. Returns true whenever a hit is
		/// pending, even if neither branch ran.
		/// </summary>
		private bool DoKnockBackIfNecessary()
		{
			bool hitToRespondTo = this.hitBoxResponse.HitToRespondTo;
			if (hitToRespondTo)
			{
				if (this.hitBoxResponse.IncomingHitType == EnemyHitResponse.HitType.PLAYER_BOOST || this.hitBoxResponse.IncomingHitType == EnemyHitResponse.HitType.PLAYER_SPECIALAIR || this.hitBoxResponse.IncomingHitType == EnemyHitResponse.HitType.EXPLOSION || this.stunTimer > 0f || (this.shieldWeapon.State == EnemyMeleeWeapon.AttackState.RECOVER && !this.shieldWeapon.HitLanded && this.batonWeapon.State == EnemyMeleeWeapon.AttackState.RECOVER && !this.batonWeapon.HitLanded && Vector3.Dot(this.tf.forward, this.positioningInfo.DirToPlayer) < 0f))
				{
					this.hitBoxResponse.RespondToHit();
					this.SetState(ShieldCop.ShieldCopState.HITRESPONSE);
					hitToRespondTo = true;
					this.attacksReceivedWhileStunned++;
					this.stunTimer = 2f;
				}
				else if (this.stunTimer <= 0f && (this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.NONE || this.hitBoxResponse.State == EnemyHitResponse.HitResponseState.KNOCKBACK) && (this.hitBoxResponse.IncomingHitType != EnemyHitResponse.HitType.SPRAY || !this.shieldSprayedVisual.activeSelf))
				{
					Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.ShieldBlock, this.hitImpactAudioSource, 0.05f);
					this.SetState(ShieldCop.ShieldCopState.BLOCK);
				}
			}
			return hitToRespondTo;
		}

		private bool AttackIfInRangeAndAble()
		{
			// Needs the shield weapon ready and in range, plus permission from RequestAttack. A
			// refusal reports false so the caller falls through to movement.
			bool attacking = this.shieldWeapon.CanAttack && this.shieldWeapon.IsInRange();
			if (attacking)
			{
				this.RequestAttack(3f);
				if (this.receivedAttackPermission)
				{
					this.SetState(ShieldCop.ShieldCopState.ATTACK);
				}
				else
				{
					attacking = false;
				}
			}
			return attacking;
		}

		private bool CheckIfInRange(float range)
		{
			// Compares squared distances, e.g. range 4 means SqrDistToPlayer below 16.
			return this.positioningInfo.SqrDistToPlayer < range * range;
		}

		[SerializeField]
		private EnemyNavmeshMovement navmeshMovement;

		[SerializeField]
		private EnemyAnimations animations;

		[SerializeField]
		private EnemyHitResponse hitBoxResponse;

		[SerializeField]
		private EnemyMeleeWeapon shieldWeapon;

		[SerializeField]
		private EnemyMeleeWeapon batonWeapon;

		[SerializeField]
		private EnemyShield shield;

		[SerializeField]
		private EnemyVoices enemyVoices;

		[SerializeField]
		private AudioClipID hitBlockAudioClipID;

		[SerializeField]
		private AudioSource hitImpactAudioSource;

		[SerializeField]
		private Renderer sprayedVisual;

		[SerializeField]
		private GameObject shieldSprayedVisual;

		[SerializeField]
		private EnemyGraffitiSpotDamager graffitiSpotDamager;

		[SerializeField]
		private UpdateGraffitiOnOtherJuggledEnemies graffitiUpdater;

		private ShieldCop.ShieldCopState shieldCopState;

		private ShieldCop.ShieldCopState lastState;

		/// <summary>
		/// Seconds in the current ShieldCopState, reset by SetState and while visible during
		/// RUNAWAY.
		/// </summary>
		private float stateTime;

		/// <summary>
		/// Counts down while stunned. It is also re-armed to 2 s by every hit that goes through.
		/// </summary>
		private float stunTimer;

		private Material normalMaterial;

		private Material normalGraffitiMaterial;

		private bool didDeathPause;

		private bool didDeathScream;

		/// <summary>
		/// Hits that went through since the last reset. It decides between a stun and a return to
		/// IDLE.
		/// </summary>
		private int attacksReceivedWhileStunned;

		/// <summary>
		/// Animator hashes are computed once per instance so PlayAnim calls don't hash strings.
		/// </summary>
		private int idleTubeHash = Animator.StringToHash("idleTube");

		private int idleAgroHash = Animator.StringToHash("idleAgro");

		private int idleRunAwayHash = Animator.StringToHash("idleRunAway");

		private int moveShuffleHash = Animator.StringToHash("moveShuffle");

		private int moveRunHash = Animator.StringToHash("moveRun");

		private int runAwayHash = Animator.StringToHash("runAway");

		private int runAwayBHash = Animator.StringToHash("runAwayB");

		private int attackMeleeAHash = Animator.StringToHash("attackMeleeA");

		private int attackMeleeBHash = Animator.StringToHash("attackMeleeB");

		private int lookAroundHash = Animator.StringToHash("lookAround");

		private int beatShieldHash = Animator.StringToHash("beatShield");

		private int shieldOpenStunnedHash = Animator.StringToHash("shieldOpenStunned");

		private int shieldBlockHash = Animator.StringToHash("shieldBlock");

		private int lieDownHash = Animator.StringToHash("lieDown");

		private int vaultFenceHash = Animator.StringToHash("vaultFence");

		private int jumpDownHash = Animator.StringToHash("jumpDown");

		private int jumpDownLandHash = Animator.StringToHash("jumpDownLand");

		private int moveDirectionXHash = Animator.StringToHash("moveDirectionX");

		private int moveDirectionYHash = Animator.StringToHash("moveDirectionY");

		private int selectedRunAwayHash;

		/// <summary>
		/// The point claimed from targetPoliceTube that the cop runs to before boarding.
		/// </summary>
		private Vector3 returnPos;

		private bool canPlayEngageSound = true;

		private PoliceTubeSpawner targetPoliceTube;

		/// <summary>
		/// Dropped baton clone. Non-null means the weapons were already dropped this life.
		/// </summary>
		private GameObject looseWeapon;

		private GameObject looseShield;

		public enum ShieldCopState
		{
			IDLE,
			MOVETOCIRCLE,
			ROTATEAROUND,
			ATTACK,
			BLOCK,
			KNOCKBACK,
			KNOCKDOWN,
			GETUP,
			HITRESPONSE,
			STUNNED,
			DIE,
			RUNAWAY,
			RETURN
		}
	}
}
