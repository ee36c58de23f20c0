/*
 * Pole flip out into the air. On start it plays the flip and scores a trick whose name depends on
 * the move style. Each physics step lets slide, air dash (only after 0.25 s) or ledge climb take
 * over. It keeps the hitbox active for the first 0.4 s and ends on landing or once duration has
 * passed.
 */
using UnityEngine;


namespace Reptile
{
	public class FlipOutJumpAbility : Ability
	{
		public float duration = 0.5f;

		private int poleFlipHash = Animator.StringToHash("poleFlip");

		private string skateboardTrickName = "Body Varial 540";

		private string bmxTrickName = "Flair-Whip";

		private string inlineTrickName = " Varial 540";


		public FlipOutJumpAbility(Player player)
			: base(player)
		{
		}


		public override void Init()
		{
			normalRotation = false;
			decc = p.stats.airDecc;
			acc = 0f;
			targetSpeed = 0f;
			allowNormalJump = true;
			keepJumping = true;
		}


		public override void OnStartAbility()
		{
			p.SetDustEmission(0);
			p.PlayAnim(poleFlipHash, false, false, -1f);
			string text = "";
			if (p.moveStyle == MoveStyle.SKATEBOARD)
			{
				text = skateboardTrickName;
			}
			else if (p.moveStyle == MoveStyle.BMX)
			{
				text = bmxTrickName;
			}
			else
			{
				text = inlineTrickName;
			}
			p.DoTrick(Player.TrickType.POLE_FLIP, text, 0);
		}


		public override void FixedUpdateAbility()
		{
			p.targetMovement = Player.MovementType.NONE;
			if (p.slideAbility.CheckActivation())
			{
				return;
			}
			if (p.abilityTimer > 0.25f && p.airDashAbility.CheckActivation())
			{
				return;
			}
			if (p.ledgeClimbAbility.CheckActivation())
			{
				return;
			}
			if (p.abilityTimer < 0.4f)
			{
				p.hitbox.SetActive(true);
			}
			else
			{
				p.hitbox.SetActive(false);
			}
			// With the default duration of 0.5 s, the ability ends half a second in unless the
			// player lands sooner.
			if (p.IsGrounded() || p.abilityTimer > duration)
			{
				p.StopCurrentAbility();
				return;
			}
		}


		public override void OnStopAbility()
		{
			p.hitbox.SetActive(false);
		}
	}
}
