/*
 * Runs a boss enemy as a timed state machine on top of BasicEnemy's spawn/active/unactive
 * lifecycle. Setup wires up the movement, animation, weapons, aiming, grind lines, mortar targets
 * and three graffiti-spot extensions (two arms and a cockpit). Each active frame, UpdateActive
 * advances UpdateState, which keeps per-state timers and changes state through SetState; SetState
 * first runs ExitState for the old state and then the entry work for the new one. The same frame,
 * UpdateActive answers arm hatch hits and plays steam and smoke effects, and LateUpdateActive then
 * overwrites animated bone rotations to aim the guns and pitch the head. Graffiti events from the
 * extensions arrive in OnGSpotStateChanged and feed back into the state machine through
 * needToLoseArm, hitWhileVenting and the cockpit spot's state.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Reptile
{
	/// <summary>
	/// tankwalkerState is this class's own state and is separate from the basic enemy state that is
	/// changed through SetBasicState.
	/// </summary>
	public class Tankwalker : BasicEnemy
	{
		/// <summary>
		/// Gives every component this enemy and, where they take them, the shared positioningInfo
		/// and player, so all of them read the same targeting data. All three extensions send their
		/// graffiti-spot changes to the same handler, which tells them apart by comparing spot
		/// references.
		/// </summary>
		protected override void Setup()
		{
			base.Setup();
			this.navmeshMovement.Init(this, this.positioningInfo, this.player);
			this.animations.Init(this);
			this.poundWeapon.Init(this, this.positioningInfo);
			this.slapWeapon.Init(this, this.positioningInfo);
			this.headStabWeapon.Init(this, this.positioningInfo);
			this.leftMachineGun.Init(this, this.positioningInfo);
			this.rightMachineGun.Init(this, this.positioningInfo);
			this.aiming.Init(this, this.player);
			this.enemyGrindLines.Init();
			this.enemyTargets.Init();
			this.leftArmData.armExtension.Init(this, this.player);
			this.leftArmData.armExtension.onGSpotStateChanged.AddListener(new UnityEngine.Events.UnityAction<GraffitiSpotFinisher, GraffitiState>(this.OnGSpotStateChanged));
			this.rightArmData.armExtension.Init(this, this.player);
			this.rightArmData.armExtension.onGSpotStateChanged.AddListener(new UnityEngine.Events.UnityAction<GraffitiSpotFinisher, GraffitiState>(this.OnGSpotStateChanged));
			this.extensionCockpit.Init(this, this.player);
			this.extensionCockpit.onGSpotStateChanged.AddListener(new UnityEngine.Events.UnityAction<GraffitiSpotFinisher, GraffitiState>(this.OnGSpotStateChanged));
			this.mortar.Init(this, this.positioningInfo);
			// Cached for every sound call in this class, so it must be set before any state entry
			// plays audio.
			this.audioManager = Core.Instance.AudioManager;
			// The add spawner is optional; a null reference skips it.
			if (this.addSpawner != null)
			{
				this.addSpawner.Init(this);
			}
			this.animationEventRelay.Init();
		}

		/// <summary>
		/// Resets for a fresh fight: both machine guns, slap and pound are equipped, hit effects
		/// are hidden, arms are restored and the cockpit hatch is closed with its spots reset. Head
		/// stab is equipped only later, in LOSE_ARM, once both arms are gone.
		/// </summary>
		protected override void EnterSpawningState()
		{
			base.EnterSpawningState();
			this.leftMachineGun.Equip(true);
			this.rightMachineGun.Equip(true);
			this.slapWeapon.Equip(true);
			this.poundWeapon.Equip(true);
			this.poundEffect.SetActive(false);
			this.slapEffect.SetActive(false);
			this.stabEffect.SetActive(false);
			this.leftArmData.ResetArm();
			this.rightArmData.ResetArm();
			this.extensionCockpit.CloseExtension();
			this.extensionCockpit.ResetGraffitiSpots();
		}

		protected override void UpdateSpawning()
		{
			base.UpdateSpawning();
			// Leaves spawning on the first update in which basicStateTime has become positive, so
			// spawning takes about one frame.
			if (this.basicStateTime > 0f)
			{
				base.SetBasicState(BasicEnemy.BasicEnemyState.ACTIVE);
			}
		}

		protected override void EnteringActiveState()
		{
			// HP is refilled on every activation. Going to IDLE through SetState also runs
			// ExitState for whatever state was left before.
			base.EnteringActiveState();
			this.navmeshMovement.Activate();
			this.HP = this.fullHP;
			this.SetState(Tankwalker.TankwalkerState.IDLE);
			// Arms start with long grind lines. MACHINEGUN_ATTACK swaps them to short ones, and
			// ExitState swaps them back.
			this.leftArmData.SwitchToLongGrindLines();
			this.rightArmData.SwitchToLongGrindLines();
		}

		/// <summary>
		/// Saves the previous state so LateUpdateActive can blend out of the machine-gun pose.
		/// Every timer in UpdateState counts from the reset of stateTime here. Asking for the
		/// current state again still runs both exit and entry work.
		/// </summary>
		private void SetState(Tankwalker.TankwalkerState targetState)
		{
			this.lastTankwalkerState = this.tankwalkerState;
			this.ExitState(this.tankwalkerState);
			this.tankwalkerState = targetState;
			this.stateTime = 0f;
			switch (this.tankwalkerState)
			{
			case Tankwalker.TankwalkerState.IDLE:
				this.navmeshMovement.StopMoving();
				this.animations.PlayAnim(this.idleHash);
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				this.navmeshMovement.SetRotationSpeed(1f);
				this.navmeshMovement.LookAtPlayer(false, false);
				return;
			case Tankwalker.TankwalkerState.MOVETOCIRCLE:
			{
				this.headTargetMode = Tankwalker.HeadTargetMode.PLAYER;
				this.animations.PlayAnim(this.walkHash);
				this.navmeshMovement.SetMovementSpeed(4f);
				// The default of 5 is always overwritten. The circling radius is the range of the
				// first usable weapon, in this order: machine guns, mortar, slap, head stab,
				// pound. For example, if both guns are reloading and the mortar can shoot, the
				// walker circles at mortar.MinAttackRange. The gun branch uses the left gun's
				// range even when only the right gun can shoot.
				float radius = 5f;
				if (this.leftMachineGun.CanShoot || this.rightMachineGun.CanShoot)
				{
					radius = this.leftMachineGun.MinAttackRange;
				}
				else if (this.mortar.CanShoot)
				{
					radius = this.mortar.MinAttackRange;
				}
				else if (this.slapWeapon.CanAttack)
				{
					radius = this.slapWeapon.DesiredAttackRange;
				}
				else if (this.headStabWeapon.CanAttack)
				{
					radius = this.headStabWeapon.DesiredAttackRange;
				}
				else
				{
					radius = this.poundWeapon.DesiredAttackRange;
				}
				this.navmeshMovement.CirclePlayer(3f, 5f, radius, 1f, 20f, 40f, 0.5f, false);
				this.navmeshMovement.LookAtPlayer(false, false);
				this.navmeshMovement.SetRotationSpeed(1f);
				return;
			}
			// ROTATEAROUND and TANKGUN_RELOAD have no entry work.
			case Tankwalker.TankwalkerState.ROTATEAROUND:
				break;
			case Tankwalker.TankwalkerState.TANKGUN_AIM:
				this.headTargetMode = Tankwalker.HeadTargetMode.CUSTOM;
				// Both counters start from zero. UpdateState adds one to ClipSize for each target
				// it places on the ground, so the mortar holds exactly as many shells as there are
				// placed targets.
				this.placedTargetInt = 0;
				this.mortar.ClipSize = 0;
				this.animations.PlayAnim(this.idleHash);
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.LookAtCurrentDir(false);
				return;
			case Tankwalker.TankwalkerState.TANKGUN_ATTACK:
				this.headTargetMode = Tankwalker.HeadTargetMode.CUSTOM;
				this.animations.PlayAnim(this.idleHash);
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.LookAtCurrentDir(false);
				return;
			case Tankwalker.TankwalkerState.TANKGUN_RELOAD:
				break;
			case Tankwalker.TankwalkerState.MACHINEGUN_PREPARE:
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				this.animations.PlayAnim(this.prepareMachineGunsHash);
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunStart, this.audioSource);
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.SetRotationSpeed(1f);
				return;
			case Tankwalker.TankwalkerState.MACHINEGUN_ATTACK:
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				this.animations.PlayAnim(this.aimMachinegunsHash);
				// Saves the animated shoulder rotations at entry so that LateUpdateActive can
				// blend from this pose toward the aim over the first 0.5 s.
				this.currentShRRotation = this.shRBone.rotation;
				this.currentShLRotation = this.shLBone.rotation;
				this.navmeshMovement.StopMoving();
				// Turning slows to 0.4 while firing. Only arms that are still alive switch to
				// short grind lines, because a lost arm has had its lines turned off.
				this.navmeshMovement.SetRotationSpeed(0.4f);
				if (this.rightArmData.armAlive)
				{
					this.rightArmData.SwitchToShortGrindLines();
				}
				if (this.leftArmData.armAlive)
				{
					this.leftArmData.SwitchToShortGrindLines();
				}
				return;
			case Tankwalker.TankwalkerState.MACHINEGUN_VENT:
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				// Cleared so that only a spot finished during this vent can end the vent early.
				this.hitWhileVenting = false;
				this.animations.PlayAnim(this.machineGunsEndHash);
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerGunAway, this.audioSource);
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.LookAtCurrentDir(true);
				return;
			case Tankwalker.TankwalkerState.POUND:
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.LookAtCurrentDir(false);
				// The weapon's attack starts before the animation. UpdateState watches
				// poundWeapon.State to decide when to show the impact effect.
				this.poundWeapon.Attack();
				this.animations.PlayAnim(this.poundHash, true);
				return;
			case Tankwalker.TankwalkerState.SLAP:
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				// With both arms alive, a random side is picked, 50/50. With one arm, that arm
				// slaps. With none, the head-stab animation plays, yet slapWeapon.Attack still
				// runs below.
				if (this.leftArmData.armAlive && this.rightArmData.armAlive)
				{
					bool slapLeft = UnityEngine.Random.value < 0.5f;
					this.animations.PlayAnim(slapLeft ? this.slapHashLeft : this.slapHashRight, true);
					this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerWindUp, this.audioSource);
				}
				else if (this.leftArmData.armAlive || this.rightArmData.armAlive)
				{
					this.animations.PlayAnim(this.leftArmData.armAlive ? this.slapHashLeft : this.slapHashRight, true);
					this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankWalkerWindUp, this.audioSource);
				}
				else
				{
					this.animations.PlayAnim(this.headStabHash, true);
				}
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.LookAtPlayer(false, false);
				this.slapWeapon.Attack();
				this.navmeshMovement.SetRotationSpeed(2f);
				return;
			case Tankwalker.TankwalkerState.HEADSTAB:
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				this.animations.PlayAnim(this.headStabHash, true);
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.LookAtPlayer(false, false);
				this.headStabWeapon.Attack();
				this.navmeshMovement.SetRotationSpeed(2f);
				return;
			case Tankwalker.TankwalkerState.LOSE_ARM:
				this.navmeshMovement.StopMoving();
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				// Acts only on an arm already marked dead whose root is still active. LoseArm
				// hides that root later, so an arm lost in an earlier LOSE_ARM does not smoke
				// again.
				if (!this.leftArmData.armAlive && this.leftArmData.armRoot.gameObject.activeSelf)
				{
					this.leftArmData.armSmoke.Play();
					this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, this.ventLeftAudioSource);
					this.leftArmData.DeactivateAllGrindLines();
				}
				if (!this.rightArmData.armAlive && this.rightArmData.armRoot.gameObject.activeSelf)
				{
					this.rightArmData.armSmoke.Play();
					this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, this.ventRightAudioSource);
					this.rightArmData.DeactivateAllGrindLines();
				}
				this.navmeshMovement.LookAtCurrentDir(false);
				return;
			case Tankwalker.TankwalkerState.DIE:
				this.headTargetMode = Tankwalker.HeadTargetMode.DEFAULT;
				this.navmeshMovement.StopMoving();
				this.navmeshMovement.LookAtCurrentDir(false);
				this.cockpitOverheat.Play();
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, this.cockpitAudioSource);
				// Only when this player finished the cockpit spot: combat is blocked for 10, a
				// crime is reported, and the player is moved to the spot's stand position and
				// thrown backwards with the flip-out ability.
				if (this.extensionCockpit.GSpot.lastPlayerToPaint == this.player)
				{
					WorldHandler.instance.AddCombatBlocker(10f);
					WantedManager.instance.CrimePerpetrated(WantedManager.Crime.OFFICER_DOWN, false);
					this.player.tf.position = this.extensionCockpit.GSpot.GetGraffitiSpotPlayerPos();
					Vector3 backward = -this.player.tf.forward;
					this.player.DoJumpEffects(backward);
					// Removing the vertical part makes the player face level. Normalising keeps
					// the horizontal launch speed equal to maxMoveSpeed; the upward speed is
					// jumpSpeed, so the velocity is jumpSpeed up plus maxMoveSpeed straight back.
					Vector3 flatBackward = Vector3.ProjectOnPlane(backward, Vector3.up).normalized;
					this.player.SetRotHard(Quaternion.LookRotation(flatBackward));
					float upSpeed = this.player.jumpSpeed * 1f;
					float awaySpeed = this.player.maxMoveSpeed * 1f;
					this.player.SetVelocity(upSpeed * Vector3.up + flatBackward * awaySpeed);
					this.player.ActivateAbility(this.player.flipOutJumpAbility);
				}
				this.animations.PlayAnim(this.idleHash);
				this.groundImpact.Play();
				// Turns off every turret grind line so the wreck can no longer be ridden.
				for (int i = 0; i < this.turretGrindLines.Length; i++)
				{
					this.turretGrindLines[i].SetActive(false);
				}
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Called once per arm each active frame. Steam is wanted only while CheckIfShouldVent
		/// holds. Sounds start or stop only when PlaySteam or StopSteam return true, so each change
		/// plays its sounds once and not every frame.
		/// </summary>
		internal void UpdateVent(AudioManager audioManager, Arm arm, AudioSource audioSource)
		{
			if (this.CheckIfShouldVent(arm.armExtension))
			{
				if (arm.PlaySteam())
				{
					AudioClip audioClipFromID = audioManager.GetAudioClipFromID(SfxCollectionID.CombatSfx, AudioClipID.VentStart);
					AudioMixerGroup audioChannel = audioManager.GetAudioChannel(AudioChannelID.Gameplay);
					audioManager.PlayOneShotSfx(audioChannel, audioClipFromID, audioSource, 0f);
					// The loop call receives the VentStart clip's length as its first timing
					// argument after the source.
					audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.VentLoop, audioSource, audioClipFromID.length, 0f);
				}
			}
			else if (arm.StopSteam())
			{
				audioManager.StopLoopingSfx(audioSource);
				audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.VentEnd, audioSource);
			}
		}

		protected override void UpdateActive()
		{
			// The state machine runs before the hatch, steam and smoke checks, so those checks see
			// this frame's new state.
			base.UpdateActive();
			this.UpdateState();
			this.CheckIfShouldRespondToArmExtensionHit(this.leftArmData);
			this.CheckIfShouldRespondToArmExtensionHit(this.rightArmData);
			this.UpdateVent(this.audioManager, this.leftArmData, this.ventLeftAudioSource);
			this.UpdateVent(this.audioManager, this.rightArmData, this.ventRightAudioSource);
			// Cockpit smoke is shown while the cockpit hatch is open and its spot is neither
			// finished nor in START. It stops as soon as painting starts, finishes, or the hatch
			// closes.
			if (this.extensionCockpit.State == EnemyExtension.ExtensionState.OPEN && !this.extensionCockpit.GSpot.IsFinished() && this.extensionCockpit.GSpot.state != GraffitiState.START)
			{
				if (!this.cockpitSmoke.isPlaying)
				{
					this.cockpitSmoke.Play();
					this.audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, this.cockpitAudioSource, 0f, 0f);
				}
			}
			else if (this.cockpitSmoke.isPlaying)
			{
				this.cockpitSmoke.Stop();
				this.audioManager.StopLoopingSfx(this.cockpitAudioSource);
			}
			// While the cockpit spot is FINISHED, ReceiveDamage(1) is called every active frame
			// until HP is no longer positive. CheckIfDied in UpdateState then enters DIE.
			if (this.extensionCockpit.GSpot.state == GraffitiState.FINISHED)
			{
				if (this.HP > 0)
				{
					this.ReceiveDamage(1);
				}
			}
		}

		/// <summary>
		/// ReceivedHit is a flag that stays set until it is cleared here, so each hit opens the
		/// hatch and bounces the player only once.
		/// </summary>
		private void CheckIfShouldRespondToArmExtensionHit(Arm armData)
		{
			if (armData.armExtension.ReceivedHit)
			{
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, this.audioSource);
				armData.armExtension.OpenExtension();
				armData.armExtension.ReceivedHit = false;
				// Puts the player on the spot's stand position, facing from there toward the spot,
				// before the bounce.
				this.player.SetPosAndRotHard(armData.armExtension.GSpot.GetGraffitiSpotPlayerPos(), Quaternion.LookRotation((armData.armExtension.GSpot.transform.position - armData.armExtension.GSpot.GetGraffitiSpotPlayerPos()).normalized));
				this.player.hitBounceAbility.FreeformBounce(HitBounceAbility.BounceType.PLAIN_BOUNCE);
			}
		}

		/// <summary>
		/// True only in MACHINEGUN_VENT, with the arm's hatch open and its spot neither finished
		/// nor being painted (START).
		/// </summary>
		private bool CheckIfShouldVent(EnemyExtension extension)
		{
			return extension.State == EnemyExtension.ExtensionState.OPEN && !extension.GSpot.IsFinished() && extension.GSpot.state != GraffitiState.START && this.tankwalkerState == Tankwalker.TankwalkerState.MACHINEGUN_VENT;
		}

		private void UpdateState()
		{
			// stateTime grows before any check, so all timeouts below compare against time spent
			// in this state, including this frame.
			this.stateTime += Core.dt;
			switch (this.tankwalkerState)
			{
			case Tankwalker.TankwalkerState.IDLE:
				// CheckIfDied and CheckIfShouldLoseArm change state themselves. The && chain stops
				// as soon as one returns true, so death comes before arm loss, and both come
				// before anything else. IDLE normally lasts one frame unless the player is riding
				// the grind lines.
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.SetState(Tankwalker.TankwalkerState.MOVETOCIRCLE);
					return;
				}
				break;
			case Tankwalker.TankwalkerState.MOVETOCIRCLE:
				this.MovementAnimation();
				if (this.enemyGrindLines.PlayerActiveOnEnemy && this.navmeshMovement.CurrentMovementState != EnemyNavmeshMovement.MovementState.MOVE_ONSPOT)
				{
					this.navmeshMovement.LookAtCurrentDir(true);
				}
				if (!this.enemyGrindLines.PlayerActiveOnEnemy && this.navmeshMovement.CurrentMovementState == EnemyNavmeshMovement.MovementState.MOVE_ONSPOT)
				{
					this.navmeshMovement.LookAtPlayer(false, false);
				}
				// Attack order is machine guns, mortar, slap, head stab, then pound. Each check
				// calls SetState and returns true only when it did, so the first check that
				// succeeds stops the others.
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && !this.CheckIfShouldMachineGunAttack() && !this.CheckIfShouldMortarAttack() && !this.CheckIfShouldSlap() && !this.CheckIfShouldHeadStab())
				{
					this.CheckIfShouldPound();
					return;
				}
				break;
			case Tankwalker.TankwalkerState.TANKGUN_AIM:
			{
				// Every 0.5 s, one mortar target is placed ahead of the player's flat velocity,
				// with a sideways spread that grows with each target.
				Vector3 practicalWorldVelocity = this.player.GetPracticalWorldVelocity();
				practicalWorldVelocity.y = 0f;
				float flatSpeed = practicalWorldVelocity.magnitude;
				Vector3 heading = practicalWorldVelocity.normalized;
				// Below minMoveSpeed, the heading is replaced by a random flat vector of length at
				// most 1, scaled by 4. sideways was taken from the real heading, so a player with
				// zero velocity gets no sideways spread.
				bool tooSlow = flatSpeed <= this.player.minMoveSpeed;
				Vector3 sideways = Vector3.Cross(Vector3.up, heading);
				Vector3 targetPoint = Vector3.zero;
				if (this.stateTime > 0.5f && this.placedTargetInt < this.enemyTargets.MaxTargetVisuals)
				{
					if (tooSlow)
					{
						heading = UnityEngine.Random.insideUnitSphere;
						heading.y = 0f;
						flatSpeed = 4f;
					}
					// Example: for the third target (placedTargetInt 2), spread = 2 + 2 × 1.5 = 5.
					// The point is then flatSpeed × 0.5–1 ahead of the player plus up to ±5 to the
					// side.
					float spread = 2f + (float)this.placedTargetInt * 1.5f;
					targetPoint = heading * flatSpeed * UnityEngine.Random.Range(0.5f, 1f) + sideways * UnityEngine.Random.Range(-spread, spread) + this.player.tf.position;
					RaycastHit raycastHit;
					// The ray starts 25 above the point and reaches 50 down, so it finds ground
					// within 25 above or below. A hit places the target facing the walker, plays a
					// lock-on sound and adds one shell.
					if (Physics.Raycast(targetPoint + Vector3.up * 25f, -Vector3.up, out raycastHit, 50f, 2106385, QueryTriggerInteraction.Ignore))
					{
						this.enemyTargets.TargetVisuals[this.placedTargetInt].SetPos(raycastHit.point);
						Vector3 toTankwalker = base.transform.position - raycastHit.point;
						toTankwalker.y = 0f;
						this.enemyTargets.TargetVisuals[this.placedTargetInt].tf.rotation = Quaternion.LookRotation(toTankwalker);
						this.enemyTargets.TargetVisuals[this.placedTargetInt].SetOn();
						this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.sniper_lockon, this.enemyTargets.TargetVisuals[this.placedTargetInt].gameObject.GetComponent<AudioSource>());
						this.mortar.ClipSize++;
					}
					else
					{
						// A miss turns the slot off. The index still moves on, so that slot gets
						// no shell.
						this.enemyTargets.TargetVisuals[this.placedTargetInt].SetOff();
					}
					// The flattened direction to the newest target becomes headTargetDir, which
					// the CUSTOM head mode follows in LateUpdateActive.
					this.headTargetDir = targetPoint - this.headBone.position;
					this.headTargetDir.y = 0f;
					this.headTargetDir = this.headTargetDir.normalized;
					this.placedTargetInt++;
					this.stateTime = 0f;
				}
				// Moves on once placedTargetInt equals MaxTargetVisuals - 1; for example, with 4
				// slots it attacks after the third placement.
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && this.placedTargetInt == this.enemyTargets.MaxTargetVisuals - 1 && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.SetState(Tankwalker.TankwalkerState.TANKGUN_ATTACK);
					return;
				}
				break;
			}
			case Tankwalker.TankwalkerState.TANKGUN_ATTACK:
			{
				// After a 0.5 s pause, every frame turns the head toward the first slot that is
				// still on. It fires one shell at each lit slot while mortar.CanShoot holds, and
				// turns off each slot it fired at.
				bool headTurned = false;
				if (this.stateTime > 0.5f)
				{
					for (int l = 0; l < this.enemyTargets.MaxTargetVisuals; l++)
					{
						if (!this.enemyTargets.TargetVisuals[l].off)
						{
							if (!headTurned)
							{
								this.headTargetDir = this.enemyTargets.TargetVisuals[l].pos - this.headBone.position;
								this.headTargetDir.y = 0f;
								this.headTargetDir = this.headTargetDir.normalized;
								headTurned = true;
							}
							if (this.mortar.CanShoot)
							{
								this.mortar.Shoot(this.enemyTargets.TargetVisuals[l].pos, this.enemyTargets.TargetVisuals[l].tf.forward, 0f, null);
								this.animations.PlayAnim(this.tankwalkerMortarShootHash, true);
								this.enemyTargets.TargetVisuals[l].SetOff();
							}
						}
					}
				}
				// Returns to IDLE once the mortar reports that it is reloading.
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && this.mortar.Reloading && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.SetState(Tankwalker.TankwalkerState.IDLE);
					return;
				}
				break;
			}
			case Tankwalker.TankwalkerState.MACHINEGUN_PREPARE:
				// While the player rides the walker, it faces its current direction; otherwise it
				// turns toward the aim point.
				if (this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.navmeshMovement.LookAtCurrentDir(true);
				}
				else
				{
					this.navmeshMovement.LookAtPosition(this.aiming.GetTargetPos(), true);
				}
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm())
				{
					// After 5.8 s of preparing with no rider, the aim animation starts and the
					// state switches to MACHINEGUN_ATTACK in the same frame.
					if (this.stateTime > 5.8f && !this.enemyGrindLines.PlayerActiveOnEnemy)
					{
						this.animations.PlayAnim(this.aimMachinegunsHash);
					}
					if (this.stateTime > 5.8f && !this.enemyGrindLines.PlayerActiveOnEnemy)
					{
						this.SetState(Tankwalker.TankwalkerState.MACHINEGUN_ATTACK);
					}
				}
				break;
			case Tankwalker.TankwalkerState.MACHINEGUN_ATTACK:
				if (this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					// Remembers that the player rode the walker. When the player gets off,
					// stateTime is reset below, so the guns wait another 0.5 s before firing
					// again.
					this.playerWasOnMe = true;
					this.navmeshMovement.LookAtCurrentDir(true);
				}
				else
				{
					if (this.playerWasOnMe)
					{
						this.stateTime = 0f;
						this.playerWasOnMe = false;
					}
					if (this.stateTime <= 0.5f)
					{
						this.navmeshMovement.LookAtPosition(this.aiming.GetTargetPos(), false);
					}
					if (this.stateTime > 0.5f)
					{
						this.navmeshMovement.LookAtPosition(this.aiming.GetTargetPos(), false);
						// 900 is 30 squared, so the light shake plays only within 30 units while a
						// gun can fire.
						if ((this.leftMachineGun.CanShoot || this.rightMachineGun.CanShoot) && this.positioningInfo.SqrDistToPlayer < 900f)
						{
							GameplayCamera.StartScreenShake(ScreenShakeType.LIGHT, 0.15f, false);
						}
						if (this.leftMachineGun.CanShoot)
						{
							// Each gun fires from its own muzzle along the normalised direction to
							// the aim point.
							this.leftMachineGun.Shoot(this.leftMachineGun.Muzzle.position, (this.aiming.GetTargetPos() - this.leftMachineGun.Muzzle.position).normalized, 0f, null);
						}
						if (this.rightMachineGun.CanShoot)
						{
							this.rightMachineGun.Shoot(this.rightMachineGun.Muzzle.position, (this.aiming.GetTargetPos() - this.rightMachineGun.Muzzle.position).normalized, 0f, null);
						}
					}
				}
				// A pound can interrupt the attack. Otherwise the walker vents as soon as any
				// equipped gun is reloading, or goes back to IDLE if the player is behind it
				// (negative dot product) and not riding.
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && !this.CheckIfShouldPound())
				{
					if ((this.leftMachineGun.Equipped && this.leftMachineGun.Reloading) || (this.rightMachineGun.Equipped && this.rightMachineGun.Reloading))
					{
						this.SetState(Tankwalker.TankwalkerState.MACHINEGUN_VENT);
						return;
					}
					if (!this.enemyGrindLines.PlayerActiveOnEnemy && Vector3.Dot(this.positioningInfo.FlatDirToPlayer, this.tf.forward) < 0f)
					{
						this.SetState(Tankwalker.TankwalkerState.IDLE);
						return;
					}
				}
				break;
			case Tankwalker.TankwalkerState.MACHINEGUN_VENT:
				// Vent timeline: the ventStart animation plays from 2.833 s to 8.833 s, and the
				// hatches open after 5.333 s. After 8.833 s, or as soon as a spot is finished,
				// ventEnd plays and postReloadDelay counts up. Example: with no hit, IDLE comes at
				// about 8.833 + 1.5 = 10.333 s.
				if (this.stateTime > 2.833 && this.stateTime < 8.833f)
				{
					this.animations.PlayAnim(this.ventStartHash);
				}
				// If either hatch is not open, OpenExtension is called on both.
				if (this.stateTime > 5.333f && (this.leftArmData.armExtension.State != EnemyExtension.ExtensionState.OPEN || this.rightArmData.armExtension.State != EnemyExtension.ExtensionState.OPEN))
				{
					this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.HatchOpen, this.audioSource);
					this.leftArmData.armExtension.OpenExtension();
					this.rightArmData.armExtension.OpenExtension();
				}
				if (this.stateTime > 8.833f || this.hitWhileVenting)
				{
					this.animations.PlayAnim(this.ventEndHash);
					this.postReloadDelay += Core.dt;
				}
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && this.postReloadDelay > 1.5f && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.SetState(Tankwalker.TankwalkerState.IDLE);
					return;
				}
				break;
			case Tankwalker.TankwalkerState.POUND:
				// The impact effect turns on in the first frame the weapon is in its ATTACK phase.
				// The activeSelf test makes the heavy shake (only within 50 units, 2500 = 50²)
				// play once. ExitState hides the effect again.
				if (this.poundWeapon.State == EnemyMeleeWeapon.AttackState.ATTACK && !this.poundEffect.activeSelf)
				{
					if (this.positioningInfo.SqrDistToPlayer < 2500f)
					{
						GameplayCamera.StartScreenShake(ScreenShakeType.HEAVY, 0.3f, false);
					}
					this.poundEffect.SetActive(true);
				}
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && !this.poundWeapon.Attacking && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.SetState(Tankwalker.TankwalkerState.IDLE);
					return;
				}
				break;
			case Tankwalker.TankwalkerState.SLAP:
				// After 1.5 s, or while ridden, the walker stops tracking the player and keeps its
				// facing. It leaves only after at least 1 s and once the weapon has stopped
				// attacking.
				if (this.stateTime > 1.5f || this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.navmeshMovement.LookAtCurrentDir(true);
				}
				if (this.slapWeapon.State == EnemyMeleeWeapon.AttackState.ATTACK && !this.slapEffect.activeSelf)
				{
					if (this.positioningInfo.SqrDistToPlayer < 2500f)
					{
						GameplayCamera.StartScreenShake(ScreenShakeType.HEAVY, 0.3f, false);
					}
					this.slapEffect.SetActive(true);
				}
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && !this.slapWeapon.Attacking && this.stateTime > 1f && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.SetState(Tankwalker.TankwalkerState.IDLE);
					return;
				}
				break;
			case Tankwalker.TankwalkerState.HEADSTAB:
				if (this.stateTime > 1.5f || this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.navmeshMovement.LookAtCurrentDir(true);
				}
				if (this.headStabWeapon.State == EnemyMeleeWeapon.AttackState.ATTACK && !this.stabEffect.activeSelf)
				{
					if (this.positioningInfo.SqrDistToPlayer < 2500f)
					{
						GameplayCamera.StartScreenShake(ScreenShakeType.HEAVY, 0.3f, false);
					}
					this.stabEffect.SetActive(true);
				}
				if (!this.CheckIfDied() && !this.CheckIfShouldLoseArm() && !this.headStabWeapon.Attacking && this.stateTime > 1f && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					this.SetState(Tankwalker.TankwalkerState.IDLE);
					return;
				}
				break;
			case Tankwalker.TankwalkerState.LOSE_ARM:
				// At 4 s, needToLoseArm is cleared and each arm marked dead is detached once. Each
				// lost arm unequips its side's machine gun. When neither arm is left, slap is
				// unequipped and head stab is equipped.
				if (this.stateTime > 4f && this.needToLoseArm)
				{
					this.needToLoseArm = false;
					if (this.LoseArm(this.leftArmData))
					{
						this.leftMachineGun.Equip(false);
						if (!this.rightArmData.armAlive)
						{
							this.slapWeapon.Equip(false);
							this.headStabWeapon.Equip(true);
						}
						this.animations.PlayAnim(this.tankwalkerLoseLeftArmHash);
					}
					if (this.LoseArm(this.rightArmData))
					{
						this.rightMachineGun.Equip(false);
						if (!this.leftArmData.armAlive)
						{
							this.slapWeapon.Equip(false);
							this.headStabWeapon.Equip(true);
						}
						this.animations.PlayAnim(this.tankwalkerLoseRightArmHash);
					}
					GameplayCamera.StartScreenShake(ScreenShakeType.HEAVY, 0.5f, false);
				}
				// At 7 s, if both arms are gone and the cockpit is closed, the cockpit opens and
				// stateTime goes back by 3. The state then lasts 3 s more before IDLE; stateTime
				// restarts above 4 s, but needToLoseArm is already false, so no arm is detached
				// again.
				if (this.stateTime > 7f)
				{
					if (this.extensionCockpit.State != EnemyExtension.ExtensionState.OPEN && !this.leftArmData.armAlive && !this.rightArmData.armAlive)
					{
						this.extensionCockpit.OpenExtension();
						this.stateTime -= 3f;
						return;
					}
					this.SetState(Tankwalker.TankwalkerState.IDLE);
					return;
				}
				break;
			case Tankwalker.TankwalkerState.DIE:
				// The isStopped test makes this block run once. At 2 s, the overheat effect is
				// cleared, the explosion plays, the cockpit is optionally hidden and the death
				// animation starts.
				if (this.stateTime > 2f && !this.cockpitOverheat.isStopped)
				{
					this.audioManager.StopLoopingSfx(this.cockpitAudioSource);
					this.cockpitOverheat.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
					this.cockpitExplosion.Play();
					if (this.deactivateCockpitAfterExplosion)
					{
						this.extensionCockpit.gameObject.SetActive(false);
					}
					this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.MachineryExplosion, this.audioSource);
					this.animations.PlayAnim(this.tankwalkerDieHash, false);
				}
				// With the default durationBeforeDeath of 16, sinking at 1 unit per second starts
				// at 8 s. By the time the enemy turns UNACTIVE at 16 s, it has sunk about 8 units.
				if (this.stateTime > this.durationBeforeDeath / 2f && this.sinkAfterDeath)
				{
					this.navmeshMovement.Deactivate();
					this.tf.position -= Vector3.up * Core.dt;
				}
				if (this.stateTime > this.durationBeforeDeath)
				{
					base.SetBasicState(BasicEnemy.BasicEnemyState.UNACTIVE);
					return;
				}
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Acts only on an arm marked dead whose root is still active, and returns whether it
		/// acted. The root is deactivated at the end, so a second call for the same arm returns
		/// false, and callers use the result to unequip that side's gun only once.
		/// </summary>
		private bool LoseArm(Arm armData)
		{
			if (!armData.armAlive && armData.armRoot.gameObject.activeSelf)
			{
				// Builds a separate debris object at the arm root's pose from copies of the arm's
				// meshes, falling under physics.
				GameObject detachedArm = new GameObject();
				detachedArm.transform.position = armData.armRoot.position;
				detachedArm.transform.rotation = armData.armRoot.rotation;
				// Only active renderers are found, since the call does not include inactive ones.
				foreach (MeshRenderer meshRenderer in armData.armRoot.gameObject.GetComponentsInChildren<MeshRenderer>())
				{
					GameObject meshCopy = UnityEngine.Object.Instantiate<GameObject>(meshRenderer.gameObject);
					Transform[] allChildren = meshCopy.transform.GetAllChildren();
					if (allChildren.Length != 0)
					{
						// Children of each copy are destroyed in reverse order so the copy keeps
						// only its own mesh. Child renderers are copied by their own pass through
						// the loop, so nothing is duplicated.
						for (int j = allChildren.Length - 1; j > -1; j--)
						{
							UnityEngine.Object.Destroy(allChildren[j].gameObject);
						}
					}
					meshCopy.transform.position = meshRenderer.transform.position;
					meshCopy.transform.rotation = meshRenderer.transform.rotation;
					// Copies get unit local scale before being parented under the new root.
					meshCopy.transform.localScale = Vector3.one;
					meshCopy.transform.parent = detachedArm.transform;
					meshCopy.layer = 21;
				}
				UnityEngine.Object.Instantiate<GameObject>(armData.handStandIn, armData.handStandIn.transform.position, armData.handStandIn.transform.rotation, detachedArm.transform).SetActive(true);
				armData.hand.enabled = false;
				detachedArm.AddComponent<DestroyWhenOutOfView>();
				Rigidbody rigidbody = detachedArm.AddComponent<Rigidbody>();
				rigidbody.isKinematic = false;
				rigidbody.useGravity = true;
				// A velocity change of 3 units per second along the spot's forward pushes the
				// debris away regardless of its mass.
				rigidbody.GetComponent<Rigidbody>().AddForce(armData.armExtension.GSpot.transform.forward * 3f, ForceMode.VelocityChange);
				armData.DeactivateAllGrindLines();
				// The real arm is scaled to zero and deactivated. This is why the LOSE_ARM checks
				// skip it afterwards.
				armData.armRoot.localScale = Vector3.zero;
				armData.armRoot.gameObject.SetActive(false);
				armData.armExplosion.Play();
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.MachineryExplosion, this.audioSource);
				return true;
			}
			return false;
		}

		protected override void LateUpdateActive()
		{
			// Runs after animation has posed the bones, so the rotations written here replace this
			// frame's animated pose.
			base.LateUpdateActive();
			if (this.tankwalkerState == Tankwalker.TankwalkerState.MACHINEGUN_ATTACK)
			{
				Vector3 toAimPoint = (this.aiming.GetTargetPos() - this.spine1Bone.position).normalized;
				float spinePitch = Vector3.Angle(Vector3.forward, this.spine1Bone.InverseTransformDirection(Vector3.ProjectOnPlane(toAimPoint, -this.spine1Bone.right)));
				if (Vector3.Dot(this.positioningInfo.FlatDirToPlayer, this.spine1Bone.up) > 0f)
				{
					spinePitch *= -1f;
				}
				Vector3 toTwistPoint = (this.aiming.GetTargetPos() + 3.3f * Vector3.up - this.spine2Bone.position).normalized;
				// The twist is the signed angle to a point 3.3 units above the aim target, in
				// spine2's horizontal plane, clamped to ±20 degrees.
				float spineTwist = Mathf.Clamp(Vector3.SignedAngle(Vector3.forward, this.spine2Bone.InverseTransformDirection(Vector3.ProjectOnPlane(toTwistPoint, this.spine2Bone.up)), this.spine2Bone.forward), -20f, 20f);
				// Bones aim only while the player is not riding and is farther than 4 flat units
				// (16 = 4²). Otherwise the else branch holds the last stored pose.
				if (!this.enemyGrindLines.PlayerActiveOnEnemy && this.positioningInfo.SqrFlatDistToPlayer > 16f)
				{
					// During the first 0.5 s, the blend factor stateTime × 2 goes from 0 to 1; at
					// 0.25 s it is halfway. Each frame starts from the stored result of the last
					// frame, so the pose keeps easing toward the aim.
					if (this.stateTime < 0.5f)
					{
						this.currentSpineLocalRotation = this.spine1Bone.localRotation;
						this.spine1Bone.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane((this.aiming.GetTargetPos() - this.spine1Bone.position).normalized, Vector3.up));
						this.spine1Bone.Rotate(0f, 0f, -90f, Space.Self);
						this.spine1Bone.localRotation = Quaternion.Lerp(this.currentSpineLocalRotation, this.spine1Bone.localRotation, this.stateTime * 2f);
						this.currentSpineLocalRotation = this.spine1Bone.localRotation;
						this.currentSpine2LocalRotation = this.spine2Bone.localRotation;
						this.spine2Bone.Rotate(new Vector3(0f, -spineTwist, 0f), Space.Self);
						this.spine2Bone.localRotation = Quaternion.Lerp(this.currentSpine2LocalRotation, this.spine2Bone.localRotation, this.stateTime * 2f);
						this.currentSpine2LocalRotation = this.spine2Bone.localRotation;
						// Each shoulder aims at a point 2.83 units to its side and 4.6 up from the
						// target. The right shoulder uses down as its up vector and the left uses
						// up, and each then gets a 9 degree roll on z, in opposite directions.
						this.shRBone.rotation = Quaternion.Lerp(this.currentShRRotation, Quaternion.LookRotation((this.aiming.GetTargetPos() - this.tf.right * 2.83f + this.tf.up * 4.6f - this.shRBone.position).normalized, Vector3.down), this.stateTime * 2f);
						this.shLBone.rotation = Quaternion.Lerp(this.currentShLRotation, Quaternion.LookRotation((this.aiming.GetTargetPos() + this.tf.right * 2.83f + this.tf.up * 4.6f - this.shLBone.position).normalized, Vector3.up), this.stateTime * 2f);
						this.currentShRRotation = this.shRBone.rotation;
						this.currentShLRotation = this.shLBone.rotation;
						Vector3 leftShoulderEuler = this.shLBone.localRotation.eulerAngles;
						leftShoulderEuler.z -= Mathf.Lerp(0f, 9f, this.stateTime * 2f);
						this.shLBone.localRotation = Quaternion.Euler(leftShoulderEuler);
						Vector3 rightShoulderEuler = this.shRBone.localRotation.eulerAngles;
						rightShoulderEuler.z += Mathf.Lerp(0f, 9f, this.stateTime * 2f);
						this.shRBone.localRotation = Quaternion.Euler(rightShoulderEuler);
						this.currentShRLocalRotation = this.shRBone.localRotation;
						this.currentShLLocalRotation = this.shLBone.localRotation;
					}
					else
					{
						this.spine1Bone.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane((this.aiming.GetTargetPos() - this.spine1Bone.position).normalized, Vector3.up));
						this.spine1Bone.Rotate(0f, 0f, -90f, Space.Self);
						this.currentSpineLocalRotation = this.spine1Bone.localRotation;
						this.spine2Bone.Rotate(new Vector3(0f, -spineTwist, 0f), Space.Self);
						this.currentSpine2LocalRotation = this.spine2Bone.localRotation;
						this.shRBone.rotation = Quaternion.LookRotation((this.aiming.GetTargetPos() - this.tf.right * 2.83f + this.tf.up * 4.6f - this.shRBone.position).normalized, Vector3.down);
						this.shLBone.rotation = Quaternion.LookRotation((this.aiming.GetTargetPos() + this.tf.right * 2.83f + this.tf.up * 4.6f - this.shLBone.position).normalized, Vector3.up);
						Vector3 leftShoulderEuler = this.shLBone.localRotation.eulerAngles;
						leftShoulderEuler.z -= 9f;
						this.shLBone.localRotation = Quaternion.Euler(leftShoulderEuler);
						Vector3 rightShoulderEuler = this.shRBone.localRotation.eulerAngles;
						rightShoulderEuler.z += 9f;
						this.shRBone.localRotation = Quaternion.Euler(rightShoulderEuler);
						this.currentShRLocalRotation = this.shRBone.localRotation;
						this.currentShLLocalRotation = this.shLBone.localRotation;
					}
				}
				else
				{
					// Holds the last aimed local pose. The world rotations are re-saved so a later
					// blend starts from what is shown now.
					this.shRBone.localRotation = this.currentShRLocalRotation;
					this.shLBone.localRotation = this.currentShLLocalRotation;
					this.currentShRRotation = this.shRBone.rotation;
					this.currentShLRotation = this.shLBone.rotation;
					this.spine1Bone.localRotation = this.currentSpineLocalRotation;
					this.spine2Bone.localRotation = this.currentSpine2LocalRotation;
				}
			}
			// For 1 s after leaving MACHINEGUN_ATTACK, the saved aimed pose blends back to the
			// animated pose, using stateTime as the factor.
			if (this.lastTankwalkerState == Tankwalker.TankwalkerState.MACHINEGUN_ATTACK && this.tankwalkerState != Tankwalker.TankwalkerState.MACHINEGUN_ATTACK && this.stateTime < 1f)
			{
				this.spine1Bone.localRotation = Quaternion.Lerp(this.currentSpineLocalRotation, this.spine1Bone.localRotation, this.stateTime);
				this.spine2Bone.localRotation = Quaternion.Lerp(this.currentSpine2LocalRotation, this.spine2Bone.localRotation, this.stateTime);
				this.shRBone.localRotation = Quaternion.Lerp(this.currentShRLocalRotation, this.shRBone.localRotation, this.stateTime);
				this.shLBone.localRotation = Quaternion.Lerp(this.currentShLLocalRotation, this.shLBone.localRotation, this.stateTime);
			}
			// Head pitch target: DEFAULT is 0; CUSTOM points at headTargetDir, which the mortar
			// states set; PLAYER points at the player unless they are riding.
			float headAngle = 0f;
			switch (this.headTargetMode)
			{
			case Tankwalker.HeadTargetMode.DEFAULT:
				headAngle = 0f;
				break;
			case Tankwalker.HeadTargetMode.CUSTOM:
				if (this.headTargetDir.magnitude != 0f)
				{
					headAngle = Vector3.Angle(Vector3.forward, this.headBone.InverseTransformDirection(Vector3.ProjectOnPlane(this.headTargetDir, -this.headBone.right)));
				}
				break;
			case Tankwalker.HeadTargetMode.PLAYER:
				if (this.positioningInfo.FlatDirToPlayer != Vector3.zero && !this.enemyGrindLines.PlayerActiveOnEnemy)
				{
					headAngle = Vector3.Angle(Vector3.forward, this.headBone.InverseTransformDirection(Vector3.ProjectOnPlane(this.positioningInfo.FlatDirToPlayer, -this.headBone.right)));
				}
				break;
			}
			// The smoothing 1 - exp(-10·dt) closes about 15% of the gap per frame at 60 fps (dt ≈
			// 0.0167), and the speed is the same at any frame rate. The result is added on x on
			// top of the animated head.
			this.curHeadAngle = Mathf.Lerp(this.curHeadAngle, headAngle, 1f - Mathf.Exp(-10f * Core.dt));
			this.headBone.Rotate(new Vector3(this.curHeadAngle, 0f, 0f), Space.Self);
		}

		/// <summary>
		/// Cleans up the state being left, reading tankwalkerState before SetState replaces it.
		/// </summary>
		private void ExitState(Tankwalker.TankwalkerState targetState)
		{
			switch (this.tankwalkerState)
			{
			case Tankwalker.TankwalkerState.IDLE:
			case Tankwalker.TankwalkerState.MOVETOCIRCLE:
			case Tankwalker.TankwalkerState.ROTATEAROUND:
			case Tankwalker.TankwalkerState.TANKGUN_AIM:
			case Tankwalker.TankwalkerState.TANKGUN_ATTACK:
			case Tankwalker.TankwalkerState.TANKGUN_RELOAD:
			case Tankwalker.TankwalkerState.MACHINEGUN_PREPARE:
				break;
			case Tankwalker.TankwalkerState.MACHINEGUN_ATTACK:
				// Leaving the attack forces both guns to reload, brings back long grind lines on
				// surviving arms and clears the rider flag.
				this.rightMachineGun.ReloadManual();
				this.leftMachineGun.ReloadManual();
				if (this.rightArmData.armAlive)
				{
					this.rightArmData.SwitchToLongGrindLines();
				}
				if (this.leftArmData.armAlive)
				{
					this.leftArmData.SwitchToLongGrindLines();
				}
				this.playerWasOnMe = false;
				return;
			case Tankwalker.TankwalkerState.MACHINEGUN_VENT:
				// A hatch whose spot is finished stays open; any other hatch closes.
				this.postReloadDelay = 0f;
				if (this.leftArmData.armExtension.GSpot.state != GraffitiState.FINISHED)
				{
					this.leftArmData.armExtension.CloseExtension();
				}
				if (this.rightArmData.armExtension.GSpot.state != GraffitiState.FINISHED)
				{
					this.rightArmData.armExtension.CloseExtension();
					return;
				}
				break;
			case Tankwalker.TankwalkerState.POUND:
				this.poundEffect.SetActive(false);
				return;
			case Tankwalker.TankwalkerState.SLAP:
				this.slapEffect.SetActive(false);
				return;
			case Tankwalker.TankwalkerState.HEADSTAB:
				this.stabEffect.SetActive(false);
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Sets IDLE directly, without SetState, so no ExitState or entry work runs on
		/// deactivation.
		/// </summary>
		protected override void EnteringUnactiveState()
		{
			base.EnteringUnactiveState();
			this.enemyTargets.SetOffTargetVisuals();
			this.navmeshMovement.Deactivate();
			this.tankwalkerState = Tankwalker.TankwalkerState.IDLE;
		}

		/// <summary>
		/// Walk blend parameters ease toward the local move direction, x into MoveX and z into
		/// MoveY, with the same smoothing as the head. Idle plays when the velocity is zero.
		/// </summary>
		private void MovementAnimation()
		{
			if (this.navmeshMovement.GetVelocity().sqrMagnitude > 0f)
			{
				this.animations.PlayAnim(this.walkHash);
				Vector3 localMovementDirection = this.navmeshMovement.GetLocalMovementDirection();
				this.animations.SetFloatParameter(this.moveXHash, Mathf.Lerp(this.animations.GetFloatParameter(this.moveXHash), localMovementDirection.x, 1f - Mathf.Exp(-10f * Core.dt)));
				this.animations.SetFloatParameter(this.moveYHash, Mathf.Lerp(this.animations.GetFloatParameter(this.moveYHash), localMovementDirection.z, 1f - Mathf.Exp(-10f * Core.dt)));
				return;
			}
			this.animations.PlayAnim(this.idleHash);
		}

		/// <summary>
		/// START (painting begins): blocks combat for 5 and stops steam or smoke on the matching
		/// part. CANCEL: resumes them if that hatch is still open. FINISHED: bounces the player,
		/// ends the vent early and marks a finished arm as dead; a finished cockpit is handled in
		/// UpdateActive through HP.
		/// </summary>
		private void OnGSpotStateChanged(GraffitiSpotFinisher gSpot, GraffitiState result)
		{
			if (result == GraffitiState.START)
			{
				WorldHandler.instance.AddCombatBlocker(5f);
				if (this.rightArmData.armExtension.GSpot == gSpot && this.rightArmData.StopSteam())
				{
					this.audioManager.StopLoopingSfx(this.ventRightAudioSource);
				}
				if (this.leftArmData.armExtension.GSpot == gSpot && this.leftArmData.StopSteam())
				{
					this.audioManager.StopLoopingSfx(this.ventLeftAudioSource);
				}
				if (this.extensionCockpit.GSpot == gSpot && this.cockpitSmoke.isPlaying)
				{
					this.cockpitSmoke.Stop();
					this.audioManager.StopLoopingSfx(this.cockpitAudioSource);
					return;
				}
			}
			else if (result == GraffitiState.CANCEL)
			{
				WorldHandler.instance.AddCombatBlocker(5f);
				if (this.rightArmData.armExtension.GSpot == gSpot)
				{
					if (this.rightArmData.armExtension.State == EnemyExtension.ExtensionState.OPEN && this.rightArmData.PlaySteam())
					{
						this.audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, this.ventRightAudioSource, 0f, 0f);
					}
				}
				if (this.leftArmData.armExtension.GSpot == gSpot && this.leftArmData.armExtension.State == EnemyExtension.ExtensionState.OPEN && this.leftArmData.PlaySteam())
				{
					this.audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, this.ventLeftAudioSource, 0f, 0f);
				}
				if (this.extensionCockpit.State == EnemyExtension.ExtensionState.OPEN && this.extensionCockpit.GSpot == gSpot)
				{
					this.cockpitSmoke.Play();
					this.audioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.tankwalkerVent, this.cockpitAudioSource, 0f, 0f);
					return;
				}
			}
			else if (result == GraffitiState.FINISHED)
			{
				if (gSpot.lastPlayerToPaint == this.player)
				{
					this.player.SetPosAndRotHard(gSpot.GetGraffitiSpotPlayerPos(), Quaternion.LookRotation((gSpot.transform.position - gSpot.GetGraffitiSpotPlayerPos()).normalized));
					this.player.hitBounceAbility.FreeformBounce(HitBounceAbility.BounceType.PLAIN_BOUNCE);
				}
				this.hitWhileVenting = true;
				if (gSpot == this.leftArmData.armExtension.GSpot)
				{
					this.leftArmData.armAlive = false;
					this.needToLoseArm = true;
				}
				if (gSpot == this.rightArmData.armExtension.GSpot)
				{
					this.rightArmData.armAlive = false;
					this.needToLoseArm = true;
				}
			}
		}

		private bool CheckIfShouldPound()
		{
			// A pound needs the weapon ready and the player in flat range without a break for more
			// than 0.5 s; the timer resets whenever either fails. It also needs the player on the
			// ground and attack permission.
			bool attacking = this.poundWeapon.CanAttack && this.poundWeapon.IsInRangeFlat();
			if (attacking)
			{
				this.poundActivateTimer += Core.dt;
				if (this.poundActivateTimer > 0.5f && this.player.IsGrounded())
				{
					this.RequestAttack(6f);
					// receivedAttackPermission is read right after RequestAttack. Without
					// permission, the check reports false and the state does not change.
					if (this.receivedAttackPermission)
					{
						this.SetState(Tankwalker.TankwalkerState.POUND);
					}
					else
					{
						attacking = false;
					}
				}
				else
				{
					attacking = false;
				}
			}
			else
			{
				this.poundActivateTimer = 0f;
			}
			return attacking;
		}

		private bool CheckIfShouldSlap()
		{
			// A slap needs a player who is not riding, a ready weapon, flat range, and the player
			// less than 2 units above the walker.
			bool attacking = !this.enemyGrindLines.PlayerActiveOnEnemy && this.slapWeapon.CanAttack && this.slapWeapon.IsInRangeFlat() && this.positioningInfo.DiffToPlayer.y < 2f;
			if (attacking)
			{
				this.RequestAttack(6f);
				if (this.receivedAttackPermission)
				{
					this.SetState(Tankwalker.TankwalkerState.SLAP);
				}
				else
				{
					attacking = false;
				}
			}
			return attacking;
		}

		private bool CheckIfShouldHeadStab()
		{
			bool attacking = !this.enemyGrindLines.PlayerActiveOnEnemy && this.headStabWeapon.CanAttack && this.headStabWeapon.IsInRangeFlat() && this.positioningInfo.DiffToPlayer.y < 2f;
			if (attacking)
			{
				this.RequestAttack(6f);
				if (this.receivedAttackPermission)
				{
					this.SetState(Tankwalker.TankwalkerState.HEADSTAB);
				}
				else
				{
					attacking = false;
				}
			}
			return attacking;
		}

		private bool CheckIfShouldMachineGunAttack()
		{
			// The range check uses the left gun even when only the right one can shoot. The
			// permission request passes 11, more than the 6 and 4 used by the other attacks.
			bool attacking = !this.enemyGrindLines.PlayerActiveOnEnemy && (this.leftMachineGun.CanShoot || this.rightMachineGun.CanShoot) && this.leftMachineGun.IsInRangeFlat();
			if (attacking)
			{
				this.RequestAttack(11f);
				if (this.receivedAttackPermission)
				{
					this.SetState(Tankwalker.TankwalkerState.MACHINEGUN_PREPARE);
				}
				else
				{
					attacking = false;
				}
			}
			return attacking;
		}

		private bool CheckIfShouldMortarAttack()
		{
			// The mortar does not check whether the player is riding.
			bool attacking = this.mortar.CanShoot && this.mortar.IsInRangeFlat();
			if (attacking)
			{
				this.RequestAttack(4f);
				if (this.receivedAttackPermission)
				{
					this.SetState(Tankwalker.TankwalkerState.TANKGUN_AIM);
				}
				else
				{
					attacking = false;
				}
			}
			return attacking;
		}

		private bool CheckIfDied()
		{
			// HP at or below zero counts as dead and enters DIE.
			bool dead = this.HP <= 0;
			if (dead)
			{
				this.SetState(Tankwalker.TankwalkerState.DIE);
			}
			return dead;
		}

		private bool CheckIfShouldLoseArm()
		{
			// needToLoseArm stays set until LOSE_ARM clears it at 4 s. The LOSE_ARM case does not
			// call this check, so the state is not re-entered.
			bool losingArm = this.needToLoseArm;
			if (losingArm)
			{
				this.SetState(Tankwalker.TankwalkerState.LOSE_ARM);
			}
			return losingArm;
		}

		public override bool IsDead()
		{
			// Reports death only halfway through DIE, the same moment sinking starts.
			return this.tankwalkerState == Tankwalker.TankwalkerState.DIE && this.stateTime > this.durationBeforeDeath / 2f;
		}

		[SerializeField]
		private EnemyNavmeshMovement navmeshMovement;

		[SerializeField]
		private EnemyAnimations animations;

		[SerializeField]
		private EnemyMeleeWeapon poundWeapon;

		[SerializeField]
		private EnemyMeleeWeapon slapWeapon;

		[SerializeField]
		private EnemyMeleeWeapon headStabWeapon;

		[SerializeField]
		private EnemyFirearm leftMachineGun;

		[SerializeField]
		private EnemyFirearm rightMachineGun;

		[SerializeField]
		private EnemyTargetabilityAiming aiming;

		[SerializeField]
		private Transform aimReferenceTransform;

		[SerializeField]
		private EnemyGrindLines enemyGrindLines;

		[SerializeField]
		private EnemyTargets enemyTargets;

		[SerializeField]
		private EnemyFirearm mortar;

		[SerializeField]
		private EnemyExtension extensionCockpit;

		[SerializeField]
		private ParticleSystem cockpitSmoke;

		[SerializeField]
		private ParticleSystem cockpitOverheat;

		[SerializeField]
		private ParticleSystem cockpitExplosion;

		[SerializeField]
		private ParticleSystem groundImpact;

		/// <summary>
		/// When true, the cockpit object is hidden once its explosion plays.
		/// </summary>
		[SerializeField]
		private bool deactivateCockpitAfterExplosion = true;

		/// <summary>
		/// Total seconds in DIE before the enemy turns UNACTIVE. IsDead and sinking start at half
		/// this value.
		/// </summary>
		[SerializeField]
		private float durationBeforeDeath = 16f;

		/// <summary>
		/// When true, navigation stops and the body sinks during the second half of DIE.
		/// </summary>
		[SerializeField]
		private bool sinkAfterDeath = true;

		[SerializeField]
		private GameObject poundEffect;

		[SerializeField]
		private GameObject slapEffect;

		[SerializeField]
		private GameObject stabEffect;

		[SerializeField]
		private AudioSource audioSource;

		[SerializeField]
		private AudioSource ventLeftAudioSource;

		[SerializeField]
		private AudioSource ventRightAudioSource;

		[SerializeField]
		private AudioSource cockpitAudioSource;

		[SerializeField]
		private Transform headBone;

		[SerializeField]
		private Transform shLBone;

		[SerializeField]
		private Transform shRBone;

		[SerializeField]
		private Transform spine1Bone;

		[SerializeField]
		private Transform spine2Bone;

		[SerializeField]
		private GameObject[] turretGrindLines;

		[SerializeField]
		private EnemySpawnAdds addSpawner;

		[SerializeField]
		private Arm leftArmData;

		[SerializeField]
		private Arm rightArmData;

		[SerializeField]
		private EnemyAnimationEventRelay animationEventRelay;

		/// <summary>
		/// Animator state and parameter hashes are computed once per instance so PlayAnim does not
		/// hash strings every frame.
		/// </summary>
		private int idleHash = Animator.StringToHash("idle");

		private int walkHash = Animator.StringToHash("walk");

		private int aimMachinegunsHash = Animator.StringToHash("aimMachineguns");

		private int poundHash = Animator.StringToHash("pound");

		private int slapHashRight = Animator.StringToHash("slapRight");

		private int slapHashLeft = Animator.StringToHash("slapLeft");

		private int headStabHash = Animator.StringToHash("headStab");

		private int AimDistanceHash = Animator.StringToHash("AimDistance");

		private int AimAngleHash = Animator.StringToHash("AimAngle");

		private int prepareMachineGunsHash = Animator.StringToHash("prepareMachineguns");

		private int machineGunsEndHash = Animator.StringToHash("machinegunsEnd");

		private int ventStartHash = Animator.StringToHash("ventStart");

		private int aimMachineGunsHash = Animator.StringToHash("aimMachineguns");

		private int ventEndHash = Animator.StringToHash("ventEnd");

		private int tankwalkerDieHash = Animator.StringToHash("tankwalkerDie");

		private int tankwalkerLoseLeftArmHash = Animator.StringToHash("tankwalkerLoseLeftArm");

		private int tankwalkerLoseRightArmHash = Animator.StringToHash("tankwalkerLoseRightArm");

		private int moveXHash = Animator.StringToHash("MoveX");

		private int moveYHash = Animator.StringToHash("MoveY");

		private int tankwalkerMortarShootHash = Animator.StringToHash("tankwalkerMortarShoot");

		private bool leftArmAlive = true;

		private bool rightArmAlive = true;

		private Tankwalker.TankwalkerState tankwalkerState;

		private Tankwalker.TankwalkerState lastTankwalkerState;

		/// <summary>
		/// Seconds since the last SetState. LOSE_ARM moves it back by 3 to stretch the state, and
		/// MACHINEGUN_ATTACK resets it when the player gets off.
		/// </summary>
		private float stateTime;

		private AudioManager audioManager;

		/// <summary>
		/// World and local shoulder and spine rotations saved by LateUpdateActive, so the aimed
		/// pose can be held or blended out.
		/// </summary>
		private Quaternion currentShLRotation = Quaternion.identity;

		private Tankwalker.HeadTargetMode headTargetMode;

		/// <summary>
		/// Flattened, normalised direction used by the CUSTOM head mode. A zero vector leaves the
		/// head pitch target at 0.
		/// </summary>
		private Vector3 headTargetDir;

		/// <summary>
		/// Counts only after the vent ends. IDLE needs more than 1.5 s of it, and ExitState resets
		/// it.
		/// </summary>
		private float postReloadDelay;

		private bool hitWhileVenting;

		private bool needToLoseArm;

		/// <summary>
		/// Index of the next mortar target slot, reset on entering TANKGUN_AIM.
		/// </summary>
		private int placedTargetInt;

		/// <summary>
		/// Set while the player rides during MACHINEGUN_ATTACK, so their getting off restarts the
		/// 0.5 s aim delay.
		/// </summary>
		private bool playerWasOnMe;

		private Quaternion currentShLLocalRotation = Quaternion.identity;

		private Quaternion currentShRRotation;

		private Quaternion currentShRLocalRotation;

		private Quaternion currentSpineLocalRotation = Quaternion.identity;

		private Quaternion currentSpine2LocalRotation = Quaternion.identity;

		/// <summary>
		/// Smoothed head pitch in degrees, added to the head bone every late update.
		/// </summary>
		private float curHeadAngle;

		/// <summary>
		/// Seconds the pound conditions have held without a break.
		/// </summary>
		private float poundActivateTimer;

		/// <summary>
		/// Each value gets entry work in SetState, frame work in UpdateState and cleanup in
		/// ExitState, where these apply.
		/// </summary>
		public enum TankwalkerState
		{
			IDLE,
			MOVETOCIRCLE,
			ROTATEAROUND,
			TANKGUN_AIM,
			TANKGUN_ATTACK,
			TANKGUN_RELOAD,
			MACHINEGUN_PREPARE,
			MACHINEGUN_ATTACK,
			MACHINEGUN_VENT,
			POUND,
			SLAP,
			HEADSTAB,
			LOSE_ARM,
			DIE
		}

		/// <summary>
		/// Chooses what LateUpdateActive pitches the head toward.
		/// </summary>
		public enum HeadTargetMode
		{
			DEFAULT,
			PLAYER,
			CUSTOM
		}
	}
}
