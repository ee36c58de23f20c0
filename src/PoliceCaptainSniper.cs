/*
 * Drives a boss-like sniper enemy that moves through a fixed route of scene locations and
 * relocates to the next one after each hit. Setup collects the route and initialises the enemy
 * modules. Once the base class moves her from spawning to active, UpdateActive runs the
 * SniperCopState machine every frame through UpdateState. SetState is the one place where the
 * state changes: it runs ExitState on the old state, resets stateTime and performs the new state's
 * one-time actions. The helper checks DoKnockbackIfHit, BackOffOrDefend, AttackIfAble and
 * ReloadIfNecessary return true when they have already switched state, so callers stop testing
 * transitions for that frame. HP and currentPosition together choose which escape sequence plays
 * and which add groups spawn.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	public class PoliceCaptainSniper : BasicEnemy
	{
		protected override void Setup()
		{
			base.Setup();

			// The children of the scene object named SniperLocations form the route, in the order
			// GetAllChildren returns them, and currentPosition indexes into that array.
			GameObject sniperLocations = GameObject.Find("SniperLocations");
			locationSequence = sniperLocations.transform.GetAllChildren();
			currentPosition = 0;

			if (locationSequence.Length > 0)
			{
				tf.position = locationSequence[currentPosition].position; //first time she gets teleported to a position based off with which number that location's been named in the game (ParentForSniperLocations¬ChildForSpecificLocation_'here's your number')
			}
			/// set up modules (submodules of this script that have a specific function for a specific enemy)
			this.animations.Init(this);
			this.targets.Init(); //sets up target graphics and targeting
			this.lineObject = this.line.gameObject;
			this.SetLine(false); //sets up line renderer and sets it to off
			this.targets.SetOffTargetVisuals(); //sets targeting reticle to off
			this.enemyVoices.Init(); //sets up voice effects and sets their values
			/// end
			/// set up modules
			this.hitBoxResponse.Init(this, this.player, this.positioningInfo, this.navmeshMovement, this.animations);
			this.navmeshMovement.Init(this, this.positioningInfo, this.player);
			this.firearm.Init(this, this.positioningInfo);
			this.aiming.Init(this, this.player, this.positioningInfo, this.firearm);
			/// end
			hoodie = animations.Animator.transform.FindRecursive("hoodie");
			// These bones, and hoodie just above, are found by name anywhere under the animator
			// hierarchy, and LateUpdateActive re-poses them.
			hoodie2 = animations.Animator.transform.FindRecursive("hoodie2");
			hoodie3 = animations.Animator.transform.FindRecursive("hoodie3");
			mask = animations.Animator.transform.FindRecursive("mask");
		}

		/// <summary>
		/// Movement and hit response stay off until EnteringActiveState turns them back on, so she
		/// can neither move nor be hit while spawning. Clearing the spray flag lets OnTriggerStay
		/// react again after a respawn.
		/// </summary>
		protected override void EnterSpawningState()
		{
			base.EnterSpawningState();
			this.navmeshMovement.Deactivate();
			this.hitBoxResponse.Deactivate();
			this.LowerGun();

			sprayedVisual.SetActive(false);
			hasBeenSprayed = false;
		}

		protected override void UpdateSpawning()
		{
			base.UpdateSpawning();
			// She switches to ACTIVE as soon as the base class has counted any spawning time.
			if (this.basicStateTime > 0f)
			{
				base.SetBasicState(BasicEnemy.BasicEnemyState.ACTIVE);
			}
		}

		protected override void EnteringActiveState()
		{
			base.EnteringActiveState();
			this.navmeshMovement.Activate();
			this.hitBoxResponse.Activate();
			// Starting in IDLE means the first UpdateState call at once tests the hit, backoff and
			// attack checks.
			this.SetState(SniperCopState.IDLE);
			HP = this.locationSequence.Length; //makes this sniper have as much hp as there are locations in the level
			this.SetLine(false);
			this.targets.SetOffTargetVisuals();
			escapeSequenceFirstTime = GameObject.Find("ch2s5b").GetComponent<PlayableDirector>(); //makes it so it has its own escape sequences since they're in the same place and can be triggered individually
			// Each activation replaces whatever the inspector assigned to these three directors
			// with components found on scene objects by name; a failed Find makes the GetComponent
			// call throw.
			escapeSequence = GameObject.Find("SniperCaptainEscape").GetComponent<PlayableDirector>();
			escapeSequenceLastTime = GameObject.Find("SniperCaptainEscapeLastTime").GetComponent<PlayableDirector>();

			// Setting this to true guarantees that the first aim of each activation plays an
			// engage line.
			this.canPlayEngageVO = true;

		}

		private void SetState(SniperCopState targetState)
		{
			this.lastState = this.sniperCopState;
			// ExitState still sees the old state, because the field is only overwritten on the
			// next line. Resetting stateTime makes every timeout in UpdateState count from the
			// moment the state was entered.
			this.ExitState(this.sniperCopState);
			this.sniperCopState = targetState;
			this.stateTime = 0f;
			switch (this.sniperCopState)
			{

				case SniperCopState.IDLE:
					this.ReadyGun();
					this.targets.SetOffTargetVisuals();
					return;

				case SniperCopState.MOVECLOSER:
					this.navmeshMovement.MoveToPlayer(5f, false);
					this.navmeshMovement.LookAtPlayer(false, false);
					this.navmeshMovement.SetMovementSpeed(5f);
					this.ReadyGun();
					this.targets.SetOffTargetVisuals();
					return;

				case SniperCopState.BACKOFF:
					this.navmeshMovement.LookAtPlayer(false, false);
					this.navmeshMovement.SetMovementSpeed(3f);
					this.ReadyGun();
					this.targets.SetOffTargetVisuals();
					return;

				case SniperCopState.AIMING:
					this.animations.PlayAnim(this.idleAgroHash);
					// Setting her own current position as the move target holds her in place while
					// she aims.
					this.navmeshMovement.MoveToStaticTarget(tf.position, false);
					this.aiming.ResetAiming();
					this.AimGun();
					targets.SetOnTargetVisuals();
					// After a line plays, the next aim is always silent. Each silent aim then
					// re-arms the flag with a 50 percent chance, so at least one aim always passes
					// between two lines.
					if (this.canPlayEngageVO)
					{
						this.enemyVoices.PlayEngage();
						this.canPlayEngageVO = false;
					}
					else if (UnityEngine.Random.value > 0.5f) //make it so the VO only plays around every 2 time she aims
					{
						this.canPlayEngageVO = true;
					}
					return;

				case SniperCopState.ATTACK:
					this.animations.PlayAnim(this.idleAgroHash);
					this.AimGun();
					this.navmeshMovement.MoveToStaticTarget(tf.position, false);
					// The single shot is fired here, on entry, toward the target plus
					// CalculateAimOffset. The ATTACK branch of UpdateState only waits, so each
					// visit to ATTACK fires once.
					this.firearm.Shoot(this.firearm.Muzzle.position, ((this.aiming.GetTargetPos() + this.CalculateAimOffset() - this.firearm.Muzzle.position).normalized), 0f);
					targets.SetOffTargetVisuals();
					return;

				case SniperCopState.RELOAD:
					this.animations.PlayAnim(this.idleAgroHash);
					this.ReloadGun();
					this.navmeshMovement.BackOffIfPossible(20f, 5f);
					this.targets.SetOffTargetVisuals();
					return;

				case SniperCopState.HITRESPONSE:
					this.LowerGun();
					this.targets.SetOffTargetVisuals();
					this.enemyVoices.PlayHurt();
					return;

				case SniperCopState.RELOCATE:
					this.animations.PlayAnim(this.getUpHash);
					// She is warped to the location she already holds, which is still
					// currentPosition because the index only advances in UpdateState after the
					// sequence ends.
					this.navmeshMovement.WarpToPosition(this.locationSequence[this.currentPosition].position); //moves her to the next spot ahead
					// If each hit lowers HP by one, this index stays in range. With four locations
					// HP starts at 4, and relocations happen at HP 3, 2 and 1 from positions 0, 1
					// and 2, so the index looked at reaches at most 3.
					tf.LookAt(this.locationSequence[this.currentPosition + 1].position); //makes her turn around the direction of the next spot
					// With four locations, the first hit (HP 3) plays the first-time director, the
					// second (HP 2) the regular one and the third (HP 1) the last-time one. With
					// only two locations, HP 1 matches this first branch, so the last-time
					// director does not play.
					if (this.HP == (this.locationSequence.Length - 1)) //if the current amount of health equals the first location sequence
					{
						SequenceHandler.instance.StartEnteringSequence(escapeSequenceFirstTime, null, true, false, true, true, false, null, true, false, null, false); //start entering player escape sequence
					}
					else if (this.HP == 1) //first time in the far location where she basically cuts the fire hose
					{
						SequenceHandler.instance.StartEnteringSequence(escapeSequenceLastTime, null, true, false, true, true, false, null, true, false, null, false); //start entering escape sequence which cuts the hose
					}
					else
					{
						SequenceHandler.instance.StartEnteringSequence(escapeSequence, null, true, false, true, true, false, null, true, false, null, false);
					}
					this.worldHandlerInstance.AddCombatBlocker(5f); //prevents the player from messing up the sequence for 5 seconds
					this.LowerGun();
					this.targets.SetOffTargetVisuals();
					return;

				case SniperCopState.DIE:
					// ExitState restarts obstacle avoidance if DIE is ever left.
					this.navmeshMovement.StopObstacleAvoidance();
					this.ReportCrime();
					this.worldHandlerInstance.UnsubscribeToCombatArbiter(this);
					
					return;

			}
		}

		protected override void UpdateActive()
		{
			base.UpdateActive();
			this.UpdateState();
		}

		private void UpdateState()
		{
			// The order of checks in each case sets priority, and a check that changes state
			// returns at once, so only one transition happens per frame.
			this.stateTime += Core.dt;
			switch (this.sniperCopState)
			{
				case SniperCopState.IDLE:
					this.MovementAnimation();
					// Being hit comes first, then the close-range backoff, then attacking. If none
					// applies she moves closer, and MOVECLOSER falls back to IDLE after 3 seconds
					// to test again.
					if (this.DoKnockbackIfHit())
					{
						return;
					}
					if (this.BackOffOrDefend())
					{
						return;
					}
					if (this.AttackIfAble())
					{
						return;
					}
					this.SetState(SniperCopState.MOVECLOSER);
					return;

				case SniperCopState.MOVECLOSER:
					this.MovementAnimation();
					if (this.DoKnockbackIfHit())
					{
						return;
					}
					if (this.AttackIfAble())
					{
						return;
					}
					if (this.stateTime > 3f)
					{
						this.SetState(SniperCopState.IDLE);
						return;
					}
					return;

				case SniperCopState.BACKOFF:
					this.MovementAnimation();
					// 25 is 5 squared. Within 5 units she runs at speed 6 facing her path; farther
					// away she walks at speed 3 while facing the player.
					if (this.positioningInfo.SqrDistToPlayer <= 25f)
					{
						this.navmeshMovement.SetMovementSpeed(6f);
						this.navmeshMovement.LookAtMoveDir(false);
					}
					else
					{
						this.navmeshMovement.SetMovementSpeed(3f);
						this.navmeshMovement.LookAtPlayer(false, false);
					}
					if (this.DoKnockbackIfHit())
					{
						return;
					}
					if (this.navmeshMovement.CurrentMovementState == EnemyNavmeshMovement.MovementState.TARGETREACHED)
					{
						this.BackOffOrDefend();
						return;
					}
					// Closer than 1 unit she keeps backing off without testing anything else. From
					// 1 unit out she attacks if she is allowed, and otherwise drops to IDLE.
					if (this.positioningInfo.DistToPlayer >= 1f)
					{
						if (!this.AttackIfAble())
						{
							this.SetState(SniperCopState.IDLE);
						}
						return;
					}
					return;

				case SniperCopState.AIMING:
					this.aiming.AimingUpdate();
					this.navmeshMovement.LookAtPosition(this.aiming.GetTargetPos(), true);
					RaycastHit raycastHit;
					Vector3 shootPos = this.firearm.Muzzle.position;
					Vector3 targetPos = this.aiming.GetTargetPos();
					Vector3 dirToTarget = (targetPos - this.firearm.Muzzle.position).normalized;
					// A ray of up to 200 units on targetVisualLayerMask places the reticle where
					// the aim first hits something and turns it flat back toward her. If nothing
					// is hit, the reticle is hidden.
					if (Physics.Raycast(shootPos, dirToTarget, out raycastHit, 200f, this.targetVisualLayerMask))
					{
						this.targets.SetOnTargetVisuals();
						this.targets.targetVisualTf.position = raycastHit.point;
						Vector3 toSniper = base.transform.position - raycastHit.point;
						toSniper.y = 0f;
						this.targets.targetVisualTf.rotation = Quaternion.LookRotation(toSniper);
					}
					else
					{
						this.targets.SetOffTargetVisuals();
					}
					this.SetLine(true);
					this.SetAimAngle();
					// The first second is a warm-up. Gaining lock-on jumps stateTime to 1, which
					// cuts the warm-up short and plays the close animation once, while losing the
					// lock replays the open animation. After that, an about-to-fire animation
					// plays once and plays again whenever LockOn differs from lockedOn.
					if (this.stateTime < 1f)
					{
						if (this.aiming.LockOn)
						{
							if (!this.lockedOn)
							{
								this.stateTime = 1f;
								targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualClose");
								this.lockedOn = true;
							}
						}
						else
						{
							if (this.lockedOn)
							{
								targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualOpen");
							}
							this.lockedOn = false;
						}
					}
					else if (!this.aboutToFire || this.aiming.LockOn != this.lockedOn)
					{
						if (this.aiming.LockOn)
						{
							this.targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualAboutToFire");
							this.lockedOn = true;
						}
						else
						{
							targets.targetVisualTf.gameObject.GetComponent<Animator>().Play("targetVisualAboutToFireOpen");
							this.lockedOn = false;
						}
						this.aboutToFire = true; //plays target visual animations
					}
					if (this.DoKnockbackIfHit())
					{
						return;
					}
					// For example, locking on at 0.2 s jumps the clock to 1, so the shot comes at
					// 2.2 s real time, or at 1.2 s if UnderDirectThreat holds.
					if (this.stateTime > 3f || (this.stateTime > 2f && this.UnderDirectThreat()))
					{
						this.SetState(SniperCopState.ATTACK);
						return;
					}
					// A negative dot means the target lies more than 90 degrees from where the
					// muzzle points. She then runs the backoff check; if that returns false she
					// keeps aiming.
					if (Vector3.Dot(dirToTarget, this.firearm.Muzzle.forward) < 0f)
					{
						this.BackOffOrDefend();
						return;
					}
					return;

				case SniperCopState.ATTACK:
					if (this.DoKnockbackIfHit())
					{
						return;
					}
					// She waits half a second after the shot before testing again. The reload
					// check comes first, so an empty firearm always leads to RELOAD.
					if (this.stateTime > 0.5f)
					{
						if (this.ReloadIfNecessary())
						{
							return;
						}
						if (this.BackOffOrDefend())
						{
							return;
						}
						if (this.AttackIfAble())
						{
							return;
						}
						this.SetState(SniperCopState.IDLE);
						return;
					}
					return;

				case SniperCopState.RELOAD:
					// firearm.Reloading decides when she leaves. While it is true she strafes and
					// faces the player; once it is false she tests backoff and attack as IDLE
					// does, but without moving closer.
					if (!this.firearm.Reloading)
					{
						this.animations.PlayAnim(this.idleAgroHash);
					}
					this.MovementAnimation();
					this.navmeshMovement.SetMovementSpeed(3f);
					this.navmeshMovement.LookAtPlayer(false, false);
					if (this.DoKnockbackIfHit())
					{
						return;
					}
					if (!this.firearm.Reloading)
					{
						if (this.BackOffOrDefend())
						{
							return;
						}
						if (this.AttackIfAble())
						{
							return;
						}
						this.SetState(SniperCopState.IDLE);
						return;
					}
					return;

				case SniperCopState.HITRESPONSE:
					// Death waits 0.7 s and relocation 0.5 s. HP is read every frame, so its sign
					// alone decides between DIE and RELOCATE.
					if (this.HP <= 0 && this.stateTime > 0.7f)
					{
						this.SetState(SniperCopState.DIE);
						return;
					}
					if (this.stateTime > 0.5f && this.HP > 0)
					{
						this.SetState(SniperCopState.RELOCATE);
						return;
					}
					return;

				case SniperCopState.RELOCATE: //also the next location thingy
					// The location advances only after the escape sequence started on entry has
					// finished. SetState(IDLE) leaves RELOCATE in the same frame, so the increment
					// happens once per relocation.
					if (!SequenceHandler.instance.IsInSequence())
					{
						this.currentPosition++; //go to next location by increasing the 'key' number (ParentForSniperLocations¬ChildForSpecificLocation_'here's your number')
						this.navmeshMovement.Deactivate();
						tf.position = this.locationSequence[this.currentPosition].position; //moves her to above location that's been determined using the current position thingy
						this.navmeshMovement.Activate();
						this.hitBoxResponse.Activate();
						this.SetState(SniperCopState.IDLE);
						// Reaching position 1 spawns group 0. Positions 2 and 3 clear the previous
						// group before spawning the next one. Any later position spawns nothing.
						switch (this.currentPosition) //this is for whenever she reaches new areas in the level
						{
							case 1:
								this.battle.SpawnAddsFromGroup(0, false, int.MaxValue);
								break;
							case 2:
								this.battle.ClearAddsFromGroup(0);
								this.battle.SpawnAddsFromGroup(1, false, int.MaxValue); //clears current enemy group and spawns the next group
								break;
							case 3:
								this.battle.ClearAddsFromGroup(1);
								this.battle.SpawnAddsFromGroup(2, false, int.MaxValue);
								break;
						}
					}
					return;

				case SniperCopState.DIE:
					// 100 is 10 squared. She becomes inactive only when she is off screen and more
					// than 10 units from the player.
					if (!WorldHandler.instance.IsReallyInScreen(tf.position) && this.positioningInfo.SqrDistToPlayer > 100f)
					{
						this.SetBasicState(BasicEnemy.BasicEnemyState.UNACTIVE);
					}
					return;
			}
		}

		private void ExitState(SniperCopState targetState)
		{
			// This switch reads the current state field before SetState overwrites it. Leaving
			// AIMING clears both lock flags and hides the laser, and leaving DIE restarts obstacle
			// avoidance.
			switch (this.sniperCopState)
			{

				case SniperCopState.AIMING:
					this.lockedOn = (this.aboutToFire = false);
					this.SetLine(false);
					return;

				case SniperCopState.DIE:
					this.navmeshMovement.StartObstacleAvoidance();
					return;
			}
		}
		protected override void LateUpdateActive() //keeps her hoodie and mask where they need to be
		{
			base.LateUpdateActive();
			// From the second location on, these bones get fixed local positions and rotations on
			// every late update, which overrides whatever the animation set. At the first location
			// they keep their animated pose.
			if (this.currentPosition > 0)
			{
				this.hoodie.localPosition = new Vector3(0.074f, 0f, -0.108f);
				this.hoodie.localEulerAngles = new Vector3(0f, 254f, 0f);
				this.hoodie2.localPosition = new Vector3(0.134f, 0f, -0.26f);
				this.hoodie2.localEulerAngles = new Vector3(0f, 264f, 0f);
				this.hoodie3.localPosition = new Vector3(0.297f, 0f, -0.3f);
				this.hoodie3.localEulerAngles = new Vector3(0f, 299f, 0f);
				this.mask.localPosition = new Vector3(0.07f, 0f, 0f);
				this.mask.localEulerAngles = new Vector3(270f, 115f, 0f);
			}
		}

		protected override void EnteringUnactiveState()
		{
			base.EnteringUnactiveState();
			this.targets.SetOffTargetVisuals();
			this.navmeshMovement.Deactivate();
		}

		private void MovementAnimation()
		{
			// Any motion picks run or shuffle. Running needs a squared speed above 12 (about 3.46
			// units per second) and forward local motion. The local x and z velocity feed the
			// movement blend parameters, and standing still plays idleAgro.
			if (this.navmeshMovement.GetVelocity().sqrMagnitude > 0f)
			{
				Vector3 localMovementVelocity = this.navmeshMovement.GetLocalMovementVelocity();
				if (navmeshMovement.GetVelocity().sqrMagnitude > 12f && localMovementVelocity.z > 0f)
				{
					this.animations.PlayAnim(this.moveRunHash); //play running animation if she moves forward fast enough
				}
				else
				{
					this.animations.PlayAnim(this.moveShuffleHash); //play shuffling animation if she doesnt
				}
				this.animations.SetFloatParameter(this.moveDirectionXHash, localMovementVelocity.x);
				this.animations.SetFloatParameter(this.moveDirectionYHash, localMovementVelocity.z);
				return;
			}
			this.animations.PlayAnim(this.idleAgroHash);
		}

		public override bool IsDead()
		{
			return this.sniperCopState == SniperCopState.DIE;
		}
		/// <summary>
		/// Animation layer 1 is switched off here. ReadyGun, AimGun and ReloadGun switch it back on
		/// before playing their own gun pose.
		/// </summary>
		private void LowerGun()
		{
			this.animations.SetLayerActivation(1, false);
		}
		private void ReadyGun()
		{
			this.animations.SetLayerActivation(1, true);
			this.animations.PlayAnim(this.gunLoweredHash);
		}

		private void AimGun()
		{
			this.animations.SetLayerActivation(1, true);
			this.animations.PlayAnim(this.gunAimHash);
		}

		private void ReloadGun()
		{
			this.animations.SetLayerActivation(1, true);
			this.animations.PlayAnim(this.gunReloadHash);
		}

		private void SetLine(bool set)
		{
			if (set)
			{
				if (this.aiming.LockOn)
				{
					//makes lazer flicker
					this.targetColorTimer = (this.targetColorTimer + 10f * Core.dt) % 1;
					bool targetVisualActive = this.targetColorTimer > 0.5f;
					if (this.lineObject.activeSelf != targetVisualActive)
					{
						this.lineObject.SetActive(targetVisualActive);
					}
				}
				else if (!this.lineObject.activeSelf)
				{
					lineObject.SetActive(true);
				}
				//actual lazer stuff
				if (this.lineObject.activeSelf)
				{
					// The laser runs from laserPointerStart to the reticle plus the aim offset,
					// with a middle point at 75 percent of the span; a 20-unit span puts point 1
					// at 15 units.
					this.line.positionCount = 3;
					Vector3 laserSpan = targets.targetVisualTf.position + this.CalculateAimOffset() - this.laserPointerStart.position;
					float magnitude = laserSpan.magnitude;
					this.line.SetPosition(0, this.laserPointerStart.position);
					this.line.SetPosition(1, this.laserPointerStart.position + laserSpan.normalized * (magnitude * 0.75f));
					this.line.SetPosition(2, this.laserPointerStart.position + laserSpan.normalized * magnitude);
				}
			}
			else if (this.lineObject.activeSelf)
			{
				this.lineObject.SetActive(false);
			}
		}

		private Vector3 CalculateAimOffset()
		{
			Vector3 aimOffset = Vector3.zero;
			// 64 is 8 squared. The 1.2-unit lift applies when she is locked on or the player is
			// within 8 units. The shot, the laser and the aim angle all use this offset, so they
			// stay aligned.
			if (this.aiming.LockOn || this.positioningInfo.SqrDistToPlayer < 64f)
			{
				aimOffset = Vector3.up * 1.2f;
			}
			return aimOffset;
		}

		private void SetAimAngle()
		{
			Vector3 aimDir = (this.aiming.GetTargetPos() + this.CalculateAimOffset() - this.aimReferenceTransform.position - this.aimReferenceTransform.right * 0.5f + this.aimReferenceTransform.right * 0.5f).normalized;
			// elevation is the angle between the aim direction and its horizontal projection. It
			// is signed by y and divided by 45, so aiming 45 degrees up gives 1 and 22.5 degrees
			// down gives -0.5.
			float elevation = Vector3.Angle(new Vector3(aimDir.x, 0f, aimDir.z).normalized, aimDir);
			float upSign = (aimDir.y > 0f) ? 1f : -1f;
			this.animations.SetFloatParameter(this.aimAngleHash, upSign * (elevation / 45f));
		}

		public bool LineOfSight(Transform gunTf, Vector3 dir, float length)
		{
			int layerMask = 2106897;
			RaycastHit raycastHit;
			// The result is true only when the ray hits something within length and that first
			// collider is on layer 9. A miss returns false.
			return Physics.Raycast(gunTf.position, dir, out raycastHit, length, layerMask) && raycastHit.collider.gameObject.layer == 9;
		}

		public void OnTriggerStay(Collider other)
		{
			// Only the player's sprayHitbox object on layer 30 counts, and only once per spawn.
			// sprayedVisual then stays on until EnterSpawningState resets it.
			if ((other.gameObject.layer == 30) && (hasBeenSprayed == false))
			{
				if (this.player.sprayHitbox == other.gameObject)
				{
					this.hasBeenSprayed = true;
					this.sprayedVisual.SetActive(true);
				}
			}
		}

		private bool DoKnockbackIfHit()
		{
			bool result = this.hitBoxResponse.RespondToHit();
			if (result)
			{
				this.SetState(SniperCopState.HITRESPONSE);
				result = true;
			}
			return result;
		}

		private bool BackOffOrDefend()
		{
			// 2.25 is 1.5 squared, so this branch applies only within 1.5 units.
			if (this.positioningInfo.SqrDistToPlayer < 2.25f)
			{
				if (this.firearm.CanShoot)
				{
					// At 0.75 units the squared distance is 0.5625 and the fraction is 0.25, so
					// she reacts with a 75 percent chance, and more often the nearer the player
					// is. When she reacts she backs off if she can, and otherwise aims point
					// blank. With no shot ready she only tries to back off.
					float sqrDistFraction = this.positioningInfo.SqrDistToPlayer / 2.25f;
					if (UnityEngine.Random.value > sqrDistFraction)
					{
						if (this.navmeshMovement.BackOffIfPossible(5f, 2f))
						{
							this.SetState(SniperCopState.BACKOFF);
							return true;
						}
						this.SetState(SniperCopState.AIMING);
						return true;
					}
				}
				else
				{
					if (this.navmeshMovement.BackOffIfPossible(5f, 2f))
					{
						this.SetState(SniperCopState.BACKOFF);
						return true;
					}
				}
			}
			return false;
		}

		private bool AttackIfAble()
		{
			bool result = this.firearm.CanShoot;
			if (result)
			{
				// She attacks only with a shot ready, a clear ray to the player from
				// aimReferenceTransform over the player's distance, and receivedAttackPermission
				// read right after RequestAttack(6f).
				if (this.LineOfSight(this.aimReferenceTransform, this.positioningInfo.DirToPlayer, this.positioningInfo.DistToPlayer))
				{
					this.RequestAttack(6f);
					if (this.receivedAttackPermission)
					{
						this.SetState(SniperCopState.AIMING);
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

		private bool ReloadIfNecessary()
		{
			bool reloading = this.firearm.Reloading;
			if (reloading)
			{
				this.SetState(SniperCopState.RELOAD);
			}
			return reloading;
		}

		private bool UnderDirectThreat()
		{
			// 15 * 15 compares against the squared distance, so the player counts as a threat
			// within 15 units while she is on screen.
			return positioningInfo.SqrDistToPlayer < 15f * 15f && WorldHandler.instance.IsReallyInScreen(tf.position);
		}

		private bool CheckIfInRange(float range)
		{
			return this.positioningInfo.SqrDistToPlayer < range * range;
		}

		/// <summary>
		/// Every hit passes exactly 1 to the base, whatever the incoming amount, which lines up
		/// with HP being set to the location count.
		/// </summary>
		public override void ReceiveDamage(int damage)
		{
			damage = 1; //make it so the player only damages her by 1 max
			base.ReceiveDamage(damage);

		}
		private bool canPlayEngageVO = true;
		/// <summary>
		/// Each hash is computed once per instance and must match a state or parameter name in her
		/// animator controller.
		/// </summary>
		private int idleAgroHash = Animator.StringToHash("idleAgro");
		private int moveShuffleHash = Animator.StringToHash("moveShuffle");
		private int moveRunHash = Animator.StringToHash("moveRun");
		private int getUpHash = Animator.StringToHash("getUp");
		private int gunLoweredHash = Animator.StringToHash("gunLowered");
		private int gunAimHash = Animator.StringToHash("gunAim");
		private int gunReloadHash = Animator.StringToHash("gunReload");
		private int moveDirectionXHash = Animator.StringToHash("moveDirectionX");
		private int moveDirectionYHash = Animator.StringToHash("moveDirectionY");
		private int aimAngleHash = Animator.StringToHash("aimAngle");
		///enemy modules
		[SerializeField] private EnemyNavmeshMovement navmeshMovement;
		/// <summary>
		/// These modules are assigned in the inspector and are initialised in Setup before any
		/// state runs.
		/// </summary>
		[SerializeField] private EnemyAnimations animations;
		[SerializeField] private EnemyHitResponse hitBoxResponse;
		[SerializeField] private EnemyLockOnAiming aiming;
		[SerializeField] private EnemyFirearm firearm;
		[SerializeField] private EnemyTargets targets;
		[SerializeField] private EnemyVoices enemyVoices;
		[SerializeField] Transform aimReferenceTransform;
		[SerializeField] LineRenderer line;
		[SerializeField] Transform laserPointerStart;
		[SerializeField] LayerMask targetVisualLayerMask;
		[SerializeField] PlayableDirector escapeSequenceFirstTime;
		[SerializeField] PlayableDirector escapeSequence;
		[SerializeField] PlayableDirector escapeSequenceLastTime;
		[SerializeField] GameObject sniperPrefab;
		[SerializeField] GameObject sprayedVisual;

		/// <summary>
		/// This is cached from line in Setup so that SetLine can toggle the laser without looking
		/// it up again.
		/// </summary>
		private GameObject lineObject;
		private SniperCopState sniperCopState;
		private SniperCopState lastState;
		private float stateTime;
		private bool lockedOn;
		private bool aboutToFire;
		private bool hasBeenSprayed;
		/// <summary>
		/// This array is filled in Setup, and its length sets HP in EnteringActiveState.
		/// </summary>
		private Transform[] locationSequence;
		private int currentPosition;

		//deformation prevention
		private Transform hoodie;
		private Transform hoodie2;
		private Transform hoodie3;
		private Transform mask;

		/// <summary>
		/// This holds the laser flicker phase, kept in [0, 1) by the modulo in SetLine.
		/// </summary>
		private float targetColorTimer;

		/// <summary>
		/// IsDead reports true only for DIE.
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
			RELOCATE,
			DIE
		}
	}
}
