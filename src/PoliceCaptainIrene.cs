/*
 * Drives a hovering police enemy through a state machine that runs inside BasicEnemy's spawning,
 * active and unactive lifecycle. Setup wires the movement, animation, hit-response, weapon and
 * aiming components and collects tagged center transforms. While active, UpdateState advances a
 * per-state timer each frame and moves between idling, circling the player, attacking, reacting to
 * hits, retreating to a random center and dying. SetState runs the exit actions of the old state,
 * resets the timer and issues the new state's one-time commands. The helper checks test a
 * condition and switch state when it holds, so their call order in each case sets priority: hit
 * reaction, then attack, then repositioning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	public class PoliceCaptainIrene : BasicEnemy
	{
		/// <summary>
		/// Inner states, advanced only from UpdateActive, so they progress only while the base
		/// enemy state is active.
		/// </summary>
		public enum BasicCopState
		{
			IDLE,
			MOVETOCIRCLE,
			ROTATEAROUND,
			ATTACK,
			HITRESPONSE,
			MOVETOCENTER,
			DIE
		}

		[SerializeField]
		private float hoverHeight = 3f;

		[SerializeField]
		private bool melee = true;

		public UnityEvent OnDeath;

		[SerializeField]
		private EnemyNavmeshMovement navmeshMovement;

		[SerializeField]
		private EnemyAnimations animations;

		[SerializeField]
		private EnemyHitResponse hitBoxResponse;

		[SerializeField]
		private EnemyMeleeWeapon meleeWeapon;

		[SerializeField]
		private EnemyFirearm firearm;

		[SerializeField]
		private Transform aimReferenceTransform;

		[SerializeField]
		private EnemyTargetabilityAiming aiming;

		[SerializeField]
		private TrailRenderer[] fingerTrails;

		[SerializeField]
		private EnemyVoices enemyVoices;

		/// <summary>
		/// Tag searched in Setup; MOVETOCENTER indexes the resulting list with Random.Range over
		/// its count, so at least one tagged object is expected in the scene.
		/// </summary>
		[SerializeField]
		private string movementTargetTag;

		[SerializeField]
		private GameObject sprayedVisual;

		[SerializeField]
		private EnemySpawnAdds addSpawner;

		[SerializeField]
		private bool cleanUpOnDeathImmediately;

		[SerializeField]
		private GameObject boostVisuals;

		private BasicCopState basicCopState = BasicCopState.IDLE;

		private BasicCopState lastBasicCopState;

		/// <summary>
		/// Seconds since the last SetState, accumulated from Core.dt; MOVETOCENTER also zeroes it
		/// while the enemy is still far from its center.
		/// </summary>
		private float stateTime;

		private bool fingerTrailActive;

		private Transform currentCenter;

		/// <summary>
		/// Latches the sprayed visual on until EnterSpawningState clears it.
		/// </summary>
		private bool hasBeenSprayed;

		private List<Transform> centers = new List<Transform>();

		/// <summary>
		/// Number of chained hit reactions; DoKnockbackIfHit stops reacting once it exceeds 2, so
		/// at most three reactions chain before a reset.
		/// </summary>
		private int successiveHits;

		/// <summary>
		/// Animator parameter hashes are computed once per instance instead of hashing strings
		/// every frame.
		/// </summary>
		private int moveHash = Animator.StringToHash("move");

		private int moveGunHash = Animator.StringToHash("moveGun");

		private int aimHash = Animator.StringToHash("aim");

		private int shootHash = Animator.StringToHash("shoot");

		private int attackMeleeHash = Animator.StringToHash("attackMelee");

		private int attackMeleeHitHash = Animator.StringToHash("attackMeleeHit");

		private int moveDirectionXHash = Animator.StringToHash("moveDirectionX");

		private int moveDirectionYHash = Animator.StringToHash("moveDirectionY");

		private int aimAngleHash = Animator.StringToHash("aimAngle");

		protected override void Setup()
		{
			base.Setup();
			animations.Init(this);
			enemyVoices.Init();
			hitBoxResponse.Init(this, player, positioningInfo, navmeshMovement, animations);
			navmeshMovement.Init(this, positioningInfo, player);
			meleeWeapon.Init(this, positioningInfo);
			if (firearm != null)
			{
				firearm.Init(this, positioningInfo);
			}
			if (aiming != null)
			{
				aiming.Init(this, player);
			}
			GameObject[] centerObjects = GameObject.FindGameObjectsWithTag(movementTargetTag);
			for (int i = 0; i < centerObjects.Length; i++)
			{
				centers.Add(centerObjects[i].transform);
			}
			if (addSpawner != null)
			{
				addSpawner.Init(this);
			}
		}

		protected override void EnterSpawningState()
		{
			base.EnterSpawningState();
			navmeshMovement.Deactivate();
			hitBoxResponse.Deactivate();
			animations.PlayAnim(moveHash);
			sprayedVisual.SetActive(value: false);
			hasBeenSprayed = false;
		}

		protected override void UpdateSpawning()
		{
			base.UpdateSpawning();
			// Leaves spawning on the first update in which the base spawning timer has advanced
			// past zero.
			if (basicStateTime > 0f)
			{
				SetBasicState(BasicEnemyState.ACTIVE);
			}
		}

		protected override void EnteringActiveState()
		{
			base.EnteringActiveState();
			navmeshMovement.Activate();
			hitBoxResponse.Activate();
			// Health is refilled on every activation, including re-activation after being
			// unactive.
			HP = fullHP;
			meleeWeapon.Equip(melee);
			if (firearm != null)
			{
				firearm.Equip(!melee);
			}
			// Goes through SetState so IDLE's movement orders are issued; the exit actions that
			// run are those of whatever inner state was current.
			SetState(BasicCopState.IDLE);
			boostVisuals.SetActive(value: true);
		}

		protected override void EnteringUnactiveState()
		{
			base.EnteringUnactiveState();
			// Assigns the field directly, so no ExitState actions run when the enemy is
			// deactivated.
			basicCopState = BasicCopState.IDLE;
			navmeshMovement.Deactivate();
		}

		private void SetState(BasicCopState targetState)
		{
			// ExitState switches on the current field, so it must run before the field is
			// overwritten.
			lastBasicCopState = basicCopState;
			ExitState(basicCopState);
			basicCopState = targetState;
			stateTime = 0f;
			switch (basicCopState)
			{
			case BasicCopState.IDLE:
				navmeshMovement.MoveToPlayer(5f);
				navmeshMovement.LookAtPlayer();
				break;
			case BasicCopState.ATTACK:
				// The firearm variant plants itself and aims; the melee variant only zeroes speed
				// here, and UpdateState later drives the lunge.
				if (!melee)
				{
					navmeshMovement.StopMoving();
					navmeshMovement.LookAtPlayer(ignoreAngle: true);
					animations.PlayAnim(aimHash, restart: true);
					animations.SetFloatParameter(moveDirectionXHash, 0f);
					animations.SetFloatParameter(moveDirectionYHash, 0f);
				}
				if (melee)
				{
					animations.PlayAnim(attackMeleeHash, restart: true);
					meleeWeapon.Attack();
					navmeshMovement.MoveToPlayer(0f, usePhysicsTarget: false);
					navmeshMovement.LookAtPlayer();
					navmeshMovement.SetMovementSpeed(0f);
					navmeshMovement.StopObstacleAvoidance();
				}
				break;
			case BasicCopState.DIE:
				navmeshMovement.Ground();
				navmeshMovement.StopObstacleAvoidance();
				navmeshMovement.StopMoving();
				boostVisuals.SetActive(value: false);
				// Death side effects run once per entry into DIE, followed by leaving the combat
				// arbiter's roster.
				ReportCrime();
				OnDeath.Invoke();
				worldHandlerInstance.UnsubscribeToCombatArbiter(this);
				break;
			case BasicCopState.HITRESPONSE:
				// Health is checked at entry time to choose between the hurt and death voice.
				if (HP > 0)
				{
					enemyVoices.PlayHurt();
				}
				else
				{
					enemyVoices.PlayDeath();
				}
				navmeshMovement.Ground();
				if (melee)
				{
					meleeWeapon.CancelAttack();
				}
				break;
			case BasicCopState.MOVETOCIRCLE:
				navmeshMovement.MoveToPlayer(4f);
				navmeshMovement.LookAtMoveDir();
				navmeshMovement.SetMovementSpeed(4f);
				break;
			case BasicCopState.ROTATEAROUND:
				navmeshMovement.SetMovementSpeed(3f);
				navmeshMovement.CirclePlayer(3f, 6f, 10f, 0.5f, 20f, 40f, 0.5f, useDeltaTimeWhenNear: false);
				break;
			case BasicCopState.MOVETOCENTER:
				// Picks a random center each time, so consecutive retreats may reuse the same one.
				currentCenter = centers[UnityEngine.Random.Range(0, centers.Count)];
				navmeshMovement.MoveToStaticTarget(currentCenter.position);
				navmeshMovement.LookAtPlayer();
				navmeshMovement.SetMovementSpeed(12f);
				navmeshMovement.ResumeHover(hoverHeight);
				navmeshMovement.Ascend(4f);
				break;
			}
		}

		protected override void UpdateActive()
		{
			base.UpdateActive();
			UpdateState();
		}

		private void UpdateState()
		{
			stateTime += Core.dt;
			switch (basicCopState)
			{
			case BasicCopState.IDLE:
				MovementAnimation();
				successiveHits = 0;
				// MoveToCircleOrCircleAround always switches state, so IDLE normally lasts a
				// single update.
				if (!DoKnockbackIfHit())
				{
					MoveToCircleOrCircleAround();
				}
				break;
			case BasicCopState.MOVETOCIRCLE:
				MovementAnimation();
				// Hits more than one second apart do not count as chained.
				if (stateTime > 1f)
				{
					successiveHits = 0;
				}
				// A hit reaction takes priority, then an attack, and only then circling.
				if (!DoKnockbackIfHit() && !AttackIfInRangeAndAble())
				{
					CirclePlayerIfInRange();
				}
				break;
			case BasicCopState.ROTATEAROUND:
				MovementAnimation();
				if (stateTime > 1f)
				{
					successiveHits = 0;
				}
				if (!DoKnockbackIfHit() && !AttackIfInRangeAndAble())
				{
					MoveToCircleIfTooFar();
				}
				break;
			case BasicCopState.ATTACK:
			{
				successiveHits = 0;
				if (melee)
				{
					// 9 is 3 units squared; the hit animation plays on close range, on recovery or
					// once the hit lands.
					if (positioningInfo.SqrDistToPlayer < 9f || meleeWeapon.State == EnemyMeleeWeapon.AttackState.RECOVER || meleeWeapon.HitLanded)
					{
						animations.PlayAnim(attackMeleeHitHash);
					}
					if (meleeWeapon.State == EnemyMeleeWeapon.AttackState.ATTACK && !meleeWeapon.HitLanded)
					{
						if (!fingerTrailActive)
						{
							fingerTrailActive = true;
							for (int j = 0; j < fingerTrails.Length; j++)
							{
								fingerTrails[j].enabled = fingerTrailActive;
							}
						}
						navmeshMovement.Descend(10f);
						navmeshMovement.SetMovementSpeed(20f);
						// Within 4 units the target becomes a fixed point 5 units ahead, so the
						// lunge stops tracking the player and continues straight.
						if (CheckIfInRange(4f))
						{
							navmeshMovement.MoveToStaticTarget(tf.position + tf.forward * 5f, usePlayerVelocity: false);
							navmeshMovement.LookAtCurrentDir();
						}
					}
					else if (meleeWeapon.State == EnemyMeleeWeapon.AttackState.RECOVER || meleeWeapon.HitLanded)
					{
						// After the swing the enemy drifts one unit forward, slows and rises back
						// up.
						navmeshMovement.MoveToStaticTarget(tf.position + tf.forward, usePlayerVelocity: false);
						navmeshMovement.SetMovementSpeed(7f);
						navmeshMovement.Ascend(4f);
						if (meleeWeapon.State == EnemyMeleeWeapon.AttackState.RECOVER)
						{
							// Requested every frame of recovery, keeping other attackers blocked
							// for up to 3 seconds.
							worldHandlerInstance.AddCombatBlocker(3f);
							navmeshMovement.LookAtCurrentDir();
						}
					}
					if (stateTime > 2f && fingerTrailActive)
					{
						fingerTrailActive = false;
						for (int k = 0; k < fingerTrails.Length; k++)
						{
							fingerTrails[k].enabled = fingerTrailActive;
						}
					}
					// Leaves the attack only after 2 seconds once the weapon can neither attack
					// nor is mid-swing; a fresh hit or attack takes precedence over retreating.
					if (!meleeWeapon.CanAttack && (meleeWeapon.State == EnemyMeleeWeapon.AttackState.RECOVER || meleeWeapon.State == EnemyMeleeWeapon.AttackState.NONE) && stateTime > 2f)
					{
						if (DoKnockbackIfHit() || AttackIfInRangeAndAble())
						{
							break;
						}
						if (!meleeWeapon.Attacking)
						{
							SetState(BasicCopState.MOVETOCENTER);
						}
					}
					break;
				}
				// Firearm path; reached only when melee is false because the melee branch always
				// breaks.
				navmeshMovement.LookAtPosition(aiming.GetTargetPos(), ignoreAngle: true);
				SetAimAngle();
				// Waits one second after entering ATTACK before the first shot.
				if (stateTime > 1f && firearm.CanShoot)
				{
					firearm.Shoot(firearm.Muzzle.position, aiming.GetTargetPos() - firearm.Muzzle.position, aiming.TargetAbility);
					animations.PlayAnim(shootHash, restart: true);
				}
				// Retreats while reloading when the vertical difference to the player is below -3.
				if (!DoKnockbackIfHit() && firearm.Reloading && positioningInfo.DiffToPlayer.y < -3f)
				{
					SetState(BasicCopState.MOVETOCENTER);
				}
				break;
			}
			case BasicCopState.HITRESPONSE:
				// Death follows only after lying down with no health for more than one second of
				// hit response.
				if (HP <= 0 && hitBoxResponse.State == EnemyHitResponse.HitResponseState.LYINGDOWN && stateTime > 1f)
				{
					SetState(BasicCopState.DIE);
				}
				else if (!DoKnockbackIfHit() && hitBoxResponse.State == EnemyHitResponse.HitResponseState.NONE)
				{
					SetState(BasicCopState.MOVETOCENTER);
				}
				break;
			case BasicCopState.MOVETOCENTER:
			{
				MovementAnimation();
				if (stateTime > 1f)
				{
					successiveHits = 0;
				}
				// Horizontal distance only; sqrMagnitude 4 means 2 units, so the enemy must stay
				// within 2 units of the center for over 2 seconds, e.g. arriving at 1.5 units and
				// waiting 2.1 s, before moving on.
				Vector3 toCenter = currentCenter.position - tf.position;
				toCenter.y = 0f;
				if (toCenter.sqrMagnitude > 4f)
				{
					stateTime = 0f;
				}
				if (!DoKnockbackIfHit() && toCenter.sqrMagnitude <= 4f && stateTime > 2f && !AttackIfInRangeAndAble())
				{
					MoveToCircleOrCircleAround();
				}
				break;
			}
			case BasicCopState.DIE:
				// Despawns once off screen and farther than 10 units (100 squared), or at once
				// when configured to.
				if ((!WorldHandler.instance.IsReallyInScreen(tf.position) && positioningInfo.SqrDistToPlayer > 100f) || cleanUpOnDeathImmediately)
				{
					SetBasicState(BasicEnemyState.UNACTIVE);
				}
				break;
			}
		}

		private void ExitState(BasicCopState targetState)
		{
			// Switches on the field rather than the parameter, so the state being left decides the
			// exit actions.
			switch (basicCopState)
			{
			case BasicCopState.ATTACK:
				navmeshMovement.Ascend(4f);
				navmeshMovement.StartObstacleAvoidance();
				meleeWeapon.CancelAttack();
				break;
			case BasicCopState.HITRESPONSE:
				// After a knockback, an enemy whose agent cannot reach the player from the navmesh
				// is deactivated.
				if (navmeshMovement.Agent.isActiveAndEnabled && !navmeshMovement.ValidateCanReachPlayerFromNavmesh())
				{
					SetBasicState(BasicEnemyState.UNACTIVE);
					return;
				}
				break;
			case BasicCopState.DIE:
				navmeshMovement.StartObstacleAvoidance();
				break;
			case BasicCopState.IDLE:
			case BasicCopState.MOVETOCIRCLE:
			case BasicCopState.ROTATEAROUND:
			case BasicCopState.MOVETOCENTER:
				break;
			}
		}

		private void MovementAnimation()
		{
			// Locomotion blend values follow local velocity scaled by 1/3 while moving, and decay
			// toward zero faster while stopped.
			if (navmeshMovement.GetVelocity().sqrMagnitude > 0f)
			{
				if (melee)
				{
					animations.PlayAnim(moveHash);
				}
				else
				{
					animations.PlayAnim(moveGunHash);
				}
				Vector3 localMovementVelocity = navmeshMovement.GetLocalMovementVelocity();
				// The lerp factor is Core.dt * 2, about 0.033 at 60 frames per second, so the
				// blend eases in over many frames.
				animations.SetFloatParameter(moveDirectionXHash, Mathf.Lerp(animations.GetFloatParameter(moveDirectionXHash), localMovementVelocity.x / 3f, Core.dt * 2f));
				animations.SetFloatParameter(moveDirectionYHash, Mathf.Lerp(animations.GetFloatParameter(moveDirectionYHash), localMovementVelocity.z / 3f, Core.dt * 2f));
			}
			else
			{
				if (melee)
				{
					animations.PlayAnim(moveHash);
				}
				else
				{
					animations.PlayAnim(moveGunHash);
				}
				animations.SetFloatParameter(moveDirectionXHash, Mathf.Lerp(animations.GetFloatParameter(moveDirectionXHash), 0f, Core.dt * 5f));
				animations.SetFloatParameter(moveDirectionYHash, Mathf.Lerp(animations.GetFloatParameter(moveDirectionYHash), 0f, Core.dt * 5f));
			}
		}

		public override bool IsDead()
		{
			// Reports death only after half a second in DIE.
			if (stateTime > 0.5f)
			{
				return basicCopState == BasicCopState.DIE;
			}
			return false;
		}

		private void SetAimAngle()
		{
			// Aims at a point 1.2 units above the aiming target, measured from the aim reference.
			Vector3 aimDir = (aiming.GetTargetPos() + Vector3.up * 1.2f - aimReferenceTransform.position - aimReferenceTransform.right * 0.5f + aimReferenceTransform.right * 0.5f).normalized;
			// Elevation is 0 to 90 degrees; dividing by 45 and applying the sign gives, e.g., 1
			// for 45 degrees up and about -0.67 for 30 degrees down.
			float elevation = Vector3.Angle(new Vector3(aimDir.x, 0f, aimDir.z).normalized, aimDir);
			float aimSign = ((!(aimDir.y > 0f)) ? (-1) : 1);
			animations.SetFloatParameter(aimAngleHash, aimSign * (elevation / 45f));
		}

		public void OnTriggerStay(Collider other)
		{
			// Only the player's own spray hitbox on layer 30 marks the enemy, and only once per
			// spawn.
			if (other.gameObject.layer == 30 && !hasBeenSprayed && player.sprayHitbox == other.gameObject)
			{
				hasBeenSprayed = true;
				sprayedVisual.SetActive(value: true);
			}
		}

		public override void ReceiveDamage(int damage)
		{
			// The passed damage is discarded: 1 when hovering below 2 units, otherwise 0, so a
			// 5-damage hit at offset 3 deals nothing.
			damage = ((navmeshMovement.CurrentBaseOffset < 2f) ? 1 : 0);
			base.ReceiveDamage(damage);
		}

		private bool MoveToCircleIfTooFar()
		{
			// Switches to MOVETOCIRCLE when the flat distance reaches 15 units.
			bool tooFar = !CheckIfInRangeFlat(15f);
			if (tooFar)
			{
				SetState(BasicCopState.MOVETOCIRCLE);
			}
			return tooFar;
		}

		private bool CirclePlayerIfInRange()
		{
			// Switches to ROTATEAROUND within a flat 10 units.
			bool inRange = CheckIfInRangeFlat(10f);
			if (inRange)
			{
				SetState(BasicCopState.ROTATEAROUND);
			}
			return inRange;
		}

		/// <summary>
		/// Always switches state and always returns true.
		/// </summary>
		private bool MoveToCircleOrCircleAround()
		{
			bool result = false;
			if (CheckIfInRangeFlat(10f))
			{
				SetState(BasicCopState.ROTATEAROUND);
				result = true;
			}
			else
			{
				SetState(BasicCopState.MOVETOCIRCLE);
				result = true;
			}
			return result;
		}

		private bool DoKnockbackIfHit()
		{
			// Beyond three chained reactions, hits are ignored until successiveHits is reset.
			if (successiveHits > 2)
			{
				return false;
			}
			bool hitResponded = hitBoxResponse.RespondToHit();
			if (hitResponded)
			{
				successiveHits++;
				// Pending cuff missiles are cleared whenever the enemy is knocked back.
				if (firearm as CuffMissileLauncher != null)
				{
					(firearm as CuffMissileLauncher).ClearMissiles();
				}
				SetState(BasicCopState.HITRESPONSE);
				hitResponded = true;
			}
			return hitResponded;
		}

		private bool AttackIfInRangeAndAble()
		{
			// Melee attacks also require DiffToPlayer.y below zero; firearm attacks need range and
			// a ready shot.
			bool attacking = ((!melee) ? (firearm.IsInRangeFlat() && firearm.CanShoot) : (meleeWeapon.IsInRangeFlat() && meleeWeapon.CanAttack && positioningInfo.DiffToPlayer.y < 0f));
			if (attacking)
			{
				// The permission flag is read immediately after the request; without it the method
				// reports no attack and the state stays unchanged.
				RequestAttack((!melee) ? 6 : 2);
				if (receivedAttackPermission)
				{
					SetState(BasicCopState.ATTACK);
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
			// Compares squared values to avoid a square root; a range of 4 tests against 16.
			return positioningInfo.SqrDistToPlayer < range * range;
		}

		private bool CheckIfInRangeFlat(float range)
		{
			return positioningInfo.SqrFlatDistToPlayer < range * range;
		}
	}
}
