/*
 * Runs a headspin whose direction is fixed at start from the sign of rotLean, playing the left or
 * right start animation. Once 1.5 s have passed, the player has to keep circling the stick in that
 * direction. 0.35 s of not doing so, or a jump press, moves to SPIN_END, which plays the stop
 * animation and ends the ability once that animation is no longer current. CheckActivation never
 * activates it, so it runs only when activated directly.
 */
using UnityEngine;

namespace Reptile
{
	public class HeadspinAbility : Ability
	{
		public HeadspinAbility(Player player) : base(player)
		{
		}

		public override void Init()
		{
			// Normal movement runs with target speed 0 and double ground deceleration, so the
			// player slows to a stop while spinning.
			this.normalMovement = true;
			this.normalRotation = false;
			this.canStartGrind = false;
			this.canStartWallrun = false;
			this.decc = this.p.stats.groundDecc * 2f;
			this.targetSpeed = 0f;
		}

		public override void OnStartAbility()
		{
			this.spinLeft = ((double)this.p.rotLean < 0.0);
			this.SetState(HeadspinAbility.State.SPIN);
		}

		/// <summary>
		/// Entering SPIN resets holdTimer and plays the start clip; entering SPIN_END plays the
		/// stop clip for the same side.
		/// </summary>
		public void SetState(HeadspinAbility.State setState)
		{
			this.state = setState;
			if (this.state != HeadspinAbility.State.SPIN)
			{
				if (this.state == HeadspinAbility.State.SPIN_END)
				{
					if (this.spinLeft)
					{
						this.p.PlayAnim(this.headSpinLStopHash, false, false, -1f);
					}
					else
					{
						this.p.PlayAnim(this.headSpinRStopHash, false, false, -1f);
					}
				}
			}
			else
			{
				this.holdTimer = 0f;
				if (this.spinLeft)
				{
					this.p.PlayAnim(this.headSpinLStartHash, false, false, -1f);
					return;
				}
				this.p.PlayAnim(this.headSpinRStartHash, false, false, -1f);
				return;
			}
		}

		private void UpdateSpin()
		{
			float inputDeltaX = this.p.moveInputPlain.x - this.p.preMoveInputPlain.x;
			float inputDeltaY = this.p.moveInputPlain.y - this.p.preMoveInputPlain.y;
			if (Mathf.Abs(inputDeltaX) < this.MinRotSpd && Mathf.Abs(inputDeltaY) < this.MinRotSpd)
			{
				this.rotatecount = 0;
				this.inputdirect = this.p.moveInputPlain;
			}
			if (Mathf.Abs(inputDeltaX) >= this.MinRotSpd || Mathf.Abs(inputDeltaY) >= this.MinRotSpd)
			{
				this.inputdirect = this.p.moveInputPlain;
				if (this.p.moveInputPlain.x == this.inputdirect.x && this.p.moveInputPlain.y == this.inputdirect.y)
				{
					this.rotatecount++;
				}
			}
		}

		public override void FixedUpdateAbility()
		{
			switch (this.state)
			{
			case HeadspinAbility.State.SPIN:
				// Circling is checked only after 1.5 s. turnAmount is clamped to [-1, 1]. Spinning left
				// keeps the timer at zero only while turnAmount ≤ -0.2, and spinning right only while turnAmount
				// ≥ 0.2.
				if (this.p.abilityTimer > 1.5f)
				{
					// Example: previous input (0, 1) gives a cross product of (1, 0, 0), and
					// current input (1, 0) then gives a dot of 1 before rotLeanFactor scales it.
					float turnAmount = Mathf.Clamp(Vector3.Dot(new Vector3(this.p.moveInputPlain.x, 0f, this.p.moveInputPlain.y).normalized, Vector3.Cross(Vector3.up, new Vector3(this.p.preMoveInputPlain.x, 0f, this.p.preMoveInputPlain.y).normalized)) * this.p.rotLeanFactor, -1f, 1f);
					// Input that is not circling the spin's way, including a released stick whose
					// normalized vector is zero, adds to holdTimer; circling the right way resets
					// it.
					if ((this.spinLeft && turnAmount > -0.2f) || (!this.spinLeft && turnAmount < 0.2f))
					{
						this.holdTimer += Core.dt;
					}
					else
					{
						this.holdTimer = 0f;
					}
				}
				if (this.holdTimer > 0.35f || this.p.jumpButtonNew)
				{
					this.SetState(HeadspinAbility.State.SPIN_END);
					return;
				}
				break;
			case HeadspinAbility.State.SPIN_END:
				// Stays in SPIN_END while either stop clip is the current animation, and stops the
				// ability once neither is.
				if (this.p.curAnim == this.headSpinLStopHash || this.p.curAnim == this.headSpinRStopHash)
				{
					break;
				}
				this.p.StopCurrentAbility();
				break;
			default:
				return;
			}
		}

		public override void OnStopAbility()
		{
			base.OnStopAbility();
		}

		public override bool CheckActivation()
		{
			return false;
		}

		public int rotatecount;

		public float MinRotSpd;

		private Vector2 inputdirect;

		private float holdTimer;

		private bool spinLeft;

		public HeadspinAbility.State state;

		private int headSpinLStopHash = Animator.StringToHash("headSpinLStop");

		private int headSpinRStopHash = Animator.StringToHash("headSpinRStop");

		private int headSpinLStartHash = Animator.StringToHash("headSpinLStart");

		private int headSpinRStartHash = Animator.StringToHash("headSpinRStart");

		public enum State
		{
			SPIN,
			SPIN_END
		}
	}
}
