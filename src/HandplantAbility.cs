/*
 * Holds the player on a pole as an ability. SetToPole teleports the player onto the pole point,
 * turns off collision and records a handplant trick; one overload also binds a screw pole. While
 * planted, each fixed update keeps a short hitbox active. In screw-pole mode, trick presses become
 * climbing speed that moves the pole until its max point is reached. A jump, or any update for an
 * AI, after 0.12 s launches the player off and stops the ability. OnStopAbility restores collision
 * and starts a 0.5 s cooldown that PassiveUpdate counts down.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Reptile
{
	public class HandplantAbility : Ability
	{
		public HandplantAbility(Player player) : base(player)
		{
		}

		/// <summary>
		/// Movement, rotation and gravity are taken over by this ability, and grinding, wallrunning
		/// and spraycan use are blocked while planted.
		/// </summary>
		public override void Init()
		{
			this.normalMovement = false;
			this.normalRotation = false;
			this.rotateSpeed = this.p.stats.rotSpeedAtMaxSpeed;
			this.customGravity = 0f;
			this.canStartGrind = false;
			this.canStartWallrun = false;
			this.treatPlayerAsSortaGrounded = true;
			this.canUseSpraycan = false;
			this.customCameraMode = new CameraModeHandplant(this);
		}

		/// <summary>
		/// Screw-pole variant: same placement as the plain overload, plus resetting the spin timer,
		/// clearing the pole's reset flag until OnStopAbility sets it again, and playing the screw
		/// spin animation. Skateboard scores the screw-pole name; any style other than BMX and
		/// skateboard scores the inline name.
		/// </summary>
		public void SetToPole(Vector3 polePoint, SkateboardScrewPole setScrewPole)
		{
			this.p.ActivateAbility(this, false);
			this.p.motor.HaveCollision(false);
			this.p.SetVelocity(Vector3.zero);
			this.p.SetRotation(this.p.tf.up * -1f, Vector3.up);
			this.p.motor.SetPositionTeleport(polePoint + Vector3.up * 0.03f);
			// The position is set now and again once the current frame ends, through
			// WaitUntilFrameIsDone, with the same 0.03 offset above the point.
			this.p.StartCoroutine(this.WaitUntilFrameIsDone(polePoint));
			this.screwPole = setScrewPole;
			this.screwPole.reset = false;
			this.screwPoleMode = true;
			this.screwSpinTimer = 0f;
			this.customVelocity = Vector3.zero;
			this.p.SetRotation(Quaternion.identity);
			this.p.RegainAirMobility();
			this.p.PlayAnim(this.poleFreezeHash, false, false, -1f);
			this.p.PlayAnim(this.screwSpinHash, false, false, -1f);
			this.p.AudioManager.PlaySfxGameplay(this.p.moveStyle, AudioClipID.handplant, this.p.playerOneShotAudioSource, 0f);
			if (this.p.moveStyle == MoveStyle.BMX)
			{
				this.p.DoTrick(Player.TrickType.HANDPLANT, this.bmxTrickName, 0);
				return;
			}
			if (this.p.moveStyle == MoveStyle.SKATEBOARD)
			{
				this.p.DoTrick(Player.TrickType.HANDPLANT, this.skateboardTrickNameScrewPole, 0);
				return;
			}
			this.p.DoTrick(Player.TrickType.HANDPLANT, this.inlineTrickName, 0);
		}

		/// <summary>
		/// Plain pole: screw mode is turned off, and skateboard scores the regular invert name.
		/// </summary>
		public void SetToPole(Vector3 polePoint)
		{
			this.p.ActivateAbility(this, false);
			this.p.motor.HaveCollision(false);
			this.p.SetVelocity(Vector3.zero);
			this.p.SetRotation(this.p.tf.up * -1f, Vector3.up);
			this.p.motor.SetPositionTeleport(polePoint + Vector3.up * 0.03f);
			this.p.StartCoroutine(this.WaitUntilFrameIsDone(polePoint));
			this.screwPoleMode = false;
			this.customVelocity = Vector3.zero;
			this.p.RegainAirMobility();
			this.p.AudioManager.PlaySfxGameplay(this.p.moveStyle, AudioClipID.handplant, this.p.playerOneShotAudioSource, 0f);
			this.p.PlayAnim(this.poleFreezeHash, false, false, -1f);
			if (this.p.moveStyle == MoveStyle.BMX)
			{
				this.p.DoTrick(Player.TrickType.HANDPLANT, this.bmxTrickName, 0);
				return;
			}
			if (this.p.moveStyle == MoveStyle.SKATEBOARD)
			{
				this.p.DoTrick(Player.TrickType.HANDPLANT, this.skateboardTrickName, 0);
				return;
			}
			this.p.DoTrick(Player.TrickType.HANDPLANT, this.inlineTrickName, 0);
		}

		public void PassiveUpdate()
		{
			if (this.cooldownTimer > 0f)
			{
				this.cooldownTimer -= Core.dt;
			}
		}

		public IEnumerator WaitUntilFrameIsDone(Vector3 point)
		{
			yield return new WaitForEndOfFrame();
			this.p.motor.SetPositionTeleport(point + Vector3.up * 0.03f);
			yield break;
		}

		public override void FixedUpdateAbility()
		{
			// The hitbox is live for the first 0.35 s of the plant.
			if (this.p.abilityTimer < 0.35f)
			{
				this.p.hitbox.SetActive(true);
			}
			else
			{
				this.p.hitbox.SetActive(false);
			}
			if (this.screwPoleMode)
			{
				float fastSpinBonus = 0f;
				// Input counts only below the pole's max point. A press refills the spin timer to
				// 0.5 s when it is under 0.25 s. Presses less than 0.25 s apart add to a count (a
				// slower press resets it to 0), and more than 6 add 1 to the speed cap. Between
				// presses the bonus fades as the fast timer runs down: with 0.125 s left it is 1 ×
				// 0.125 × 4 = 0.5.
				if (this.p.transform.position.y + Mathf.Epsilon < this.screwPole.maxPoint.position.y)
				{
					int fastPressThreshold = 6;
					float maxFastSpinBonus = 1f;
					if (this.p.AnyTrickInput())
					{
						if ((double)this.screwSpinTimer < 0.25)
						{
							this.screwSpinTimer = 0.5f;
						}
						if (this.screwFastSpinTimer > 0f)
						{
							this.screwFastPressCount++;
							fastSpinBonus = ((this.screwFastPressCount > fastPressThreshold) ? maxFastSpinBonus : 0f);
						}
						else
						{
							this.screwFastPressCount = 0;
						}
						this.screwFastSpinTimer = 0.25f;
					}
					else if (this.screwFastSpinTimer > 0f)
					{
						this.screwFastSpinTimer -= Core.dt;
						fastSpinBonus = Mathf.Lerp(0f, maxFastSpinBonus, (float)Convert.ToInt32(this.screwFastPressCount > fastPressThreshold) * this.screwFastSpinTimer * 4f);
					}
				}
				float climbSpeed;
				// While the spin timer runs, climb speed rises by 2 per second up to 1.5 plus the
				// bonus; once it runs out, speed falls by 1 per second to 0. From rest, reaching
				// 1.5 takes 0.75 s of spin time.
				if (this.screwSpinTimer > 0f)
				{
					this.screwSpinTimer -= Core.dt;
					climbSpeed = Mathf.Min(this.customVelocity.y + this.screwAcc * Core.dt, this.maxScrewSpeed + fastSpinBonus);
				}
				else
				{
					climbSpeed = Mathf.Max(this.customVelocity.y - this.screwDecc * Core.dt, 0f);
				}
				if (this.p.transform.position.y + Mathf.Epsilon < this.screwPole.maxPoint.position.y)
				{
					this.customVelocity.y = climbSpeed;
					this.screwPole.Move(climbSpeed);
					this.p.rotLean = Mathf.Min(climbSpeed, this.screwSpinTimer * 2f);
				}
				else
				{
					// customVelocity.y is nonzero only on the first update at the top, so the
					// climb sound stops and the plant sound plays just once.
					if (this.customVelocity.y != 0f)
					{
						this.screwPole.StopPlayingSound();
						this.p.AudioManager.PlaySfxGameplay(this.p.moveStyle, AudioClipID.ScrewPolePlant, this.p.playerOneShotAudioSource, 0f);
					}
					this.customVelocity.y = 0f;
					this.p.rotLean = this.screwSpinTimer * 2f;
				}
			}
			if (this.p.abilityTimer > 0.12f)
			{
				// AI players leave as soon as 0.12 s have passed; humans need a fresh jump press.
				// Horizontal speed is max speed, halved on a screw pole.
				if (this.p.jumpButtonNew || this.p.isAI)
				{
					float horizontalSpeed = this.p.maxMoveSpeed;
					if (this.screwPoleMode)
					{
						horizontalSpeed = this.p.maxMoveSpeed / 2f;
					}
					Vector3 jumpVelocity;
					if (this.p.isAI)
					{
						this.p.AI.HandplantJump();
						if (this.p.AI.nextWaypoint != null)
						{
							jumpVelocity = this.p.AI.dirToWaypoint;
							jumpVelocity.y = 0f;
							jumpVelocity = jumpVelocity.normalized;
							this.p.SetRotHard(Vector3.ProjectOnPlane(jumpVelocity, Vector3.up));
							jumpVelocity *= horizontalSpeed;
						}
						else
						{
							jumpVelocity = this.p.dir * horizontalSpeed;
						}
					}
					else
					{
						// Humans launch along the camera's forward direction flattened onto the
						// ground plane, and the player is turned to face it.
						jumpVelocity = this.p.cam.realTf.forward;
						jumpVelocity.y = 0f;
						jumpVelocity = jumpVelocity.normalized;
						this.p.SetRotHard(Vector3.ProjectOnPlane(jumpVelocity, Vector3.up));
						jumpVelocity *= horizontalSpeed;
					}
					this.p.AudioManager.PlayVoice(ref this.p.currentVoicePriority, this.p.character, AudioClipID.VoiceJump, this.p.playerGameplayVoicesAudioSource, VoicePriority.MOVEMENT);
					// Vertical speed is set after the horizontal part is scaled, so it is not
					// halved on a screw pole.
					jumpVelocity.y = this.p.jumpSpeed + this.p.bonusJumpSpeedHandplantJump;
					this.p.SetVelocity(jumpVelocity);
					this.p.CreateHighJumpDustEffect(Vector3.up);
					this.p.PlayAnim(Animator.StringToHash("jump"), false, false, -1f);
					this.p.StopCurrentAbility();
				}
			}
		}

		public override void OnStopAbility()
		{
			if (this.screwPole)
			{
				this.screwPole.reset = true;
			}
			this.cooldownTimer = 0.5f;
			this.p.motor.HaveCollision(true);
			this.p.hitbox.SetActive(false);
		}

		internal float screwSpinTimer;

		private float screwFastSpinTimer;

		private int screwFastPressCount;

		internal bool screwPoleMode;

		private SkateboardScrewPole screwPole;

		public float cooldownTimer;

		private float screwAcc = 2f;

		private float screwDecc = 1f;

		private float maxScrewSpeed = 1.5f;

		private string inlineTrickName = "Invert";

		private string bmxTrickName = "Can Can Footplant";

		private string skateboardTrickName = "Andrecht Invert";

		private string skateboardTrickNameScrewPole = "Natas Spin";

		private int poleFreezeHash = Animator.StringToHash("poleFreeze");

		private int screwSpinHash = Animator.StringToHash("screwSpin");
	}
}
