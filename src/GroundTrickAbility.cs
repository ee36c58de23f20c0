/*
 * Runs a grounded trick as a timed ability. Starting it picks a trick number from input, plays
 * that trick's animation, and sets duration and speed by move style. Each fixed update then
 * handles trick scoring, hitbox timing, chaining into another trick, and hand-offs to slide or
 * jump. A boost trick can replace the plain trick either at start or within the first 0.1 s; it
 * plays the boost animation, lengthens the duration and spends boost charge. HitEnemy widens the
 * chaining window and caps speed.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public class GroundTrickAbility : Ability
	{
		public GroundTrickAbility(Player player) : base(player)
		{
		}

		/// <summary>
		/// Builds animator hashes for three plain and three boost tricks, with suffixes 0 to 2.
		/// curTrick indexes these arrays, so it has to stay within 0–2.
		/// </summary>
		public override void Init()
		{
			int tricksPerStyle = 3;
			this.groundTrickHashes = new int[tricksPerStyle];
			for (int i = 0; i < tricksPerStyle; i++)
			{
				string trickNumber = i.ToString();
				this.groundTrickHashes[i] = Animator.StringToHash("groundTrick" + trickNumber);
			}
			this.groundBoostTrickHashes = new int[tricksPerStyle];
			for (int j = 0; j < tricksPerStyle; j++)
			{
				string trickNumber = j.ToString();
				this.groundBoostTrickHashes[j] = Animator.StringToHash("groundBoostTrick" + trickNumber);
			}
		}

		public override void OnStartAbility()
		{
			this.hitEnemy = false;
			// The default of 0.75 s covers on-foot and any style not listed; skateboard gets
			// 0.8431 s and BMX 0.862 s. DoBoostTrick later multiplies whichever value was picked
			// here.
			this.duration = 0.75f;
			if (this.p.moveStyle == MoveStyle.SKATEBOARD || this.p.moveStyle == MoveStyle.SPECIAL_SKATEBOARD)
			{
				this.duration = 0.8431f;
			}
			else if (this.p.moveStyle == MoveStyle.BMX)
			{
				this.duration = 0.862f;
			}
			else if (this.p.moveStyle == MoveStyle.INLINE)
			{
				this.duration = 0.75f;
			}
			// The trick starts at no less than 62% of max speed: a slower player is pushed up to
			// it, and a faster one keeps their speed.
			this.defaultSpeed = this.p.maxMoveSpeed * 0.62f;
			this.curTrick = this.p.InputToTrickNumber();
			this.curTrickDir = this.trickingHitDir[this.curTrick];
			this.targetSpeed = this.defaultSpeed;
			this.rotateSpeed = 3f;
			this.acc = 35f;
			this.decc = this.p.stats.groundDecc / 2.5f;
			this.trickCount = 1;
			if (this.p.GetForwardSpeed() < this.defaultSpeed)
			{
				this.p.SetForwardSpeed(this.defaultSpeed);
			}
			// Clears the end-of-trick stop choice and the early-press flag left over from a
			// previous trick.
			this.wantToStop = (this.stopDecided = (this.reTrickFail = false));
			if (!this.p.IsComboing())
			{
				this.p.RefillComboTimeOut();
			}
			this.boostTrick = false;
			// AI players never take the boost branch, either here or in the 0.1 s window of
			// FixedUpdateAbility.
			if (!this.p.isAI && this.p.CheckBoostTrick())
			{
				this.DoBoostTrick();
			}
			else
			{
				this.p.PlayAnim(this.groundTrickHashes[this.curTrick], true, false, 0f);
			}
			this.p.hitboxLeftLeg.SetActive(false);
			this.p.hitboxRightLeg.SetActive(false);
			this.p.hitboxUpperBody.SetActive(false);
			if (!this.p.isAI)
			{
				this.p.StartClosestCheckEnemyForAutoAim();
			}
		}

		/// <summary>
		/// Swaps in the boost animation for the same trick number and stretches duration by 1.8;
		/// skateboard, for example, goes from 0.8431 to about 1.518 s. When called from
		/// FixedUpdateAbility, it replaces the plain animation already playing.
		/// </summary>
		public void DoBoostTrick()
		{
			this.p.PlayAnim(this.groundBoostTrickHashes[this.curTrick], true, false, 0f);
			this.boostTrick = true;
			this.p.ringParticles.Emit(1);
			this.duration *= 1.8f;
			if (!this.p.isAI)
			{
				this.p.SetForwardSpeed(this.p.boostSpeed);
			}
			this.p.DoTrick(Player.TrickType.GROUND_BOOST, this.GetTrickName(this.curTrick, true), this.curTrick);
			this.p.PlayVoice(AudioClipID.VoiceBoostTrick, VoicePriority.BOOST_TRICK, true);
			this.p.AddBoostCharge(-this.p.boostTrickCost);
		}

		/// <summary>
		/// Each name table lists the three plain names followed by the three boost names, so a
		/// boost adds 3; curTrick 2 boosted reads index 5. Any style other than on-foot, BMX or
		/// inline, including special skateboard, uses the skateboard names.
		/// </summary>
		public string GetTrickName(int num, bool boostTrick)
		{
			num = (boostTrick ? (num + 3) : num);
			if (this.p.moveStyle == MoveStyle.ON_FOOT)
			{
				return this.trickingTrickNames[num];
			}
			if (this.p.moveStyle == MoveStyle.BMX)
			{
				return this.bmxTrickNames[num];
			}
			if (this.p.moveStyle == MoveStyle.INLINE)
			{
				return this.inlineSkatesTrickNames[num];
			}
			return this.skateboardTrickNames[num];
		}

		/// <summary>
		/// Marks a hit. This opens the chaining window 0.06 s earlier and allows a chain even after
		/// an early press. It also drops target speed to 35% of max and clamps current speed if it
		/// is above that.
		/// </summary>
		public void HitEnemy()
		{
			this.hitEnemy = true;
			if (this.p.usingEquippedMovestyle)
			{
				this.p.SwitchToEquippedMovestyle(false, false, true, true);
			}
			float cappedSpeed = this.p.maxMoveSpeed * 0.35f;
			this.targetSpeed = cappedSpeed;
			if (this.p.GetForwardSpeed() > cappedSpeed)
			{
				this.p.SetForwardSpeed(cappedSpeed);
			}
		}

		public override void FixedUpdateAbility()
		{
			this.p.OrientVisualToSurfaceInAbility(18f);
			if (this.p.IsComboing())
			{
				this.p.DoComboTimeOut(Core.dt / 4f);
			}
			// When the vert ability activates, it takes over and the rest of this update is
			// skipped.
			if (this.p.vertAbility.CheckActivation())
			{
				return;
			}
			// Boost, late boost and plain-trick scoring form one chain. A human player gets 0.1 s
			// to boost before the plain trick is recorded, while an AI records the plain trick at
			// once. The plain trick is passed to DoTrick on each update until didAbilityTrick is
			// set.
			if (this.boostTrick)
			{
				// The controller rumbles during the first 0.35 s of a boost trick.
				if (this.p.abilityTimer < 0.35f && !this.p.isAI)
				{
					Core.Instance.GameInput.SetVibrationOnCurrentController(0.19f, 0.19f, 0.1f, 0);
				}
			}
			else if (!this.p.isAI && this.p.abilityTimer < 0.1f)
			{
				if (this.p.CheckBoostTrick())
				{
					this.DoBoostTrick();
				}
			}
			else if (!this.p.didAbilityTrick)
			{
				this.p.DoTrick(Player.TrickType.GROUND, this.GetTrickName(this.curTrick, false), this.curTrick);
			}
			if (this.p.IsGrounded())
			{
				if (this.p.abilityTimer > this.duration)
				{
					this.p.StopCurrentAbility();
				}
				else
				{
					// Before duration − 0.325 s (0.06 s earlier after a hit), a trick press only
					// sets reTrickFail. After that point, a press chains unless reTrickFail was
					// set and there was no hit. For example, inline's 0.75 s opens the window at
					// 0.425 s, or at 0.365 s after a hit.
					if (this.p.abilityTimer < this.duration - this.reTrickMargin - (this.hitEnemy ? 0.06f : 0f))
					{
						if (this.p.AnyTrickInput())
						{
							this.reTrickFail = true;
						}
					}
					else
					{
						if (!this.reTrickFail || this.hitEnemy)
						{
							if (this.p.AnyTrickInput())
							{
								this.DoGroundTrick();
								return;
							}
						}
						// Slide is activated without returning, so the jump check below still runs
						// in the same update.
						if (this.p.slideButtonHeld && !this.p.slideAbility.locked)
						{
							this.p.ActivateAbility(this.p.slideAbility, false);
						}
						if (this.p.jumpButtonNew)
						{
							// On foot, jump goes to the special air ability when it is unlocked
							// and the player is not on a launcher; otherwise it does a normal jump
							// into air tricks. Both paths burn 0.125 of combo time.
							if (!this.p.specialAirAbility.locked && !this.p.onLauncher && this.p.moveStyle == MoveStyle.ON_FOOT)
							{
								this.p.ActivateAbility(this.p.specialAirAbility, false);
							}
							else
							{
								this.p.Jump(false);
								this.p.ActivateAbility(this.p.airTrickAbility, false);
							}
							this.p.DoComboTimeOut(0.125f);
							return;
						}
					}
					// Only the non-on-foot styles drive the general hitbox, live from 0.15 s to
					// 0.38 s; on foot it is left as it is.
					if (this.p.abilityTimer > 0.15f && this.p.abilityTimer < 0.38f && this.p.moveStyle != MoveStyle.ON_FOOT)
					{
						this.p.hitbox.SetActive(true);
					}
					else if (this.p.moveStyle != MoveStyle.ON_FOOT)
					{
						this.p.hitbox.SetActive(false);
					}
					// In the last 0.25 s, stick input is read once. Under half deflection chooses
					// stopping (target 0 and the stopRun animation); otherwise the player runs on
					// at max speed. Inline, for example, decides at 0.5 s.
					if (this.p.abilityTimer > this.duration - 0.25f)
					{
						if (!this.stopDecided)
						{
							this.wantToStop = (this.p.moveInput.magnitude < 0.5f);
							this.stopDecided = true;
						}
						if (!this.wantToStop)
						{
							this.targetSpeed = this.p.maxMoveSpeed;
							this.rotateSpeed = this.p.stats.rotSpeedAtMaxSpeed;
						}
						else
						{
							this.targetSpeed = 0f;
							this.p.PlayAnim(this.stopRunHash, false, false, -1f);
						}
					}
				}
			}
			else if (this.p.abilityTimer > 0.5f)
			{
				// Off the ground, the trick ends after 0.5 s whatever its duration.
				this.p.StopCurrentAbility();
			}
			// For the first 0.4 s, a human player turns toward the closest enemy, with the
			// flattened enemy direction weighted 1.9 against move input. A rotateSpeed of 6 marks
			// that this steering set it, so it is reset to −1 afterwards only in that case.
			if (!this.p.isAI && this.p.closestEnemy != null && this.p.abilityTimer < 0.4f)
			{
				Vector3 vector = (this.p.closestEnemy.position - this.p.tf.position).normalized;
				vector.y = 0f;
				vector.Normalize();
				this.customTargetRot = (this.p.moveInput + vector * 1.9f).normalized;
				this.rotateSpeed = 6f;
			}
			else
			{
				if (this.rotateSpeed == 6f)
				{
					this.rotateSpeed = -1f;
				}
				this.customTargetRot = Vector3.zero;
			}
			if (this.p.usingEquippedMovestyle && this.p.inWalkZone)
			{
				this.p.StopCurrentAbility();
			}
		}

		/// <summary>
		/// OnStartAbility sets trickCount to 1, so the old count is saved before reactivating and
		/// written back plus one, capped at 3; counts run 1, 2, 3, 3.
		/// </summary>
		public void DoGroundTrick()
		{
			int previousTrickCount = this.trickCount;
			this.p.ActivateAbility(this, false);
			this.trickCount = previousTrickCount + 1;
			this.trickCount = ((this.trickCount > 3) ? 3 : this.trickCount);
		}

		/// <summary>
		/// Starts a ground trick on any trick input while the player is grounded and the ability is
		/// unlocked.
		/// </summary>
		public override bool CheckActivation()
		{
			if (this.p.AnyTrickInput() && this.p.IsGrounded() && !this.locked)
			{
				this.p.ActivateAbility(this, false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Turns off every hitbox this class can enable, and turns off the auto-aim check for human
		/// players.
		/// </summary>
		public override void OnStopAbility()
		{
			base.OnStopAbility();
			this.p.hitbox.SetActive(false);
			this.p.hitboxLeftLeg.SetActive(false);
			this.p.hitboxRightLeg.SetActive(false);
			this.p.hitboxUpperBody.SetActive(false);
			if (!this.p.isAI)
			{
				this.p.autoAimCheck.SetActive(false);
			}
		}

		public HitDir CurTrickDir
		{
			get
			{
				return this.curTrickDir;
			}
		}

		public bool IsCurrentTrickSpecialKick
		{
			get
			{
				return this.curTrick == 1;
			}
		}

		public int curTrick = 1;

		public HitDir curTrickDir = HitDir.forward;

		private bool boostTrick;

		private bool stopDecided;

		private bool wantToStop;

		public float defaultSpeed;

		private int trickCount;

		private bool hitEnemy;

		private float duration;

		private float cancelBeforeEnd;

		/// <summary>
		/// Seconds before the end of duration at which chaining opens.
		/// </summary>
		private float reTrickMargin = 0.325f;

		private bool reTrickFail;

		private const float inlineTrickDuration = 0.75f;

		private const float trickingTrickDuration = 0.75f;

		private const float skateboardTrickDuration = 0.8431f;

		private const float bmxTrickDuration = 0.862f;

		private int stopRunHash = Animator.StringToHash("stopRun");

		private int[] groundTrickHashes;

		private int[] groundBoostTrickHashes;

		private string[] trickingTrickNames = new string[]
		{
			"Hook kick",
			"Cartwheel",
			"Back Sweep",
			"Coin Drop",
			"Coin Drop",
			"Coin Drop"
		};

		private string[] skateboardTrickNames = new string[]
		{
			"Kickflip",
			"Backside 360 Powerspin",
			"360 Flip",
			"Handstand Flip",
			"Handstand Flip",
			"Handstand Flip"
		};

		private string[] inlineSkatesTrickNames = new string[]
		{
			"Unity Spin Cess Slide",
			"Duckwalk Fakie",
			"Back Closed Tree",
			"Bio",
			"Bio",
			"Bio"
		};

		private string[] bmxTrickNames = new string[]
		{
			"Cyclone",
			"Knoll Spin",
			"Stubble duck",
			"Around The World",
			"Around The World",
			"Around The World"
		};

		/// <summary>
		/// Hit direction for each trick number, read once at start using curTrick.
		/// </summary>
		private HitDir[] trickingHitDir = new HitDir[]
		{
			HitDir.left,
			HitDir.down,
			HitDir.left,
			HitDir.left,
			HitDir.left,
			HitDir.left
		};

		private const int SPECIAL_KICK_TRICK_ID = 1;
	}
}
