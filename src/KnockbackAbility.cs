/*
 * Throws the player back from a hit and holds them in a hit reaction until it times out or they
 * land out of it. SetKnockback is meant to be called before activation, because it stores the
 * type, flat direction and duration that the other methods read. OnStartAbility plays the type's
 * animation, shake and launch velocity. FixedUpdateAbility ends the ability on timeout, on falling
 * 0.3 units below the start height, or once grounded while no hit animation plays.
 */
using UnityEngine;

namespace Reptile;

public class KnockbackAbility : Ability
{
	public enum KnockbackType
	{
		STATIONARY,
		FAR,
		BIG,
		SHIELDBASH,
		FALL,
		NO_KNOCKBACK
	}

	/// <summary>
	/// Player height at activation; falling more than 0.3 below it ends the knockback with a fall
	/// animation.
	/// </summary>
	private float startHeight;

	private Vector3 knockBackDir;

	public KnockbackAbility.KnockbackType knockbackType;

	private int knockBackFarHash = Animator.StringToHash("getHitFar");

	private int knockBackBigHash = Animator.StringToHash("getHitBig");

	private int getHitHash = Animator.StringToHash("getHit");

	private int knockBackShieldBashHash = Animator.StringToHash("getHitShieldBash");

	private float duration;

	public KnockbackAbility(Player player)
		: base(player)
	{
	}

	public override void Init()
	{
		acc = 0f;
		rotateSpeed = 0f;
		targetSpeed = 0f;
		canStartGrind = false;
		canStartWallrun = false;
	}

	public override void OnStartAbility()
	{
		p.SwitchToEquippedMovestyle(onlyChangeInAir: false, useSwitchFX: false, toggle: true, skipLandCheck: false);
		// Launch velocity is built from knockBackDir: FAR gives 14 flat and 2.5 up, BIG 8 flat and
		// 9.5 up, SHIELDBASH 4 flat and 2.5 up. Other types keep the unscaled flat direction.
		// Example: FAR with fromDir (0,0,1) launches at (0,2.5,−14).
		Vector3 vector = knockBackDir;
		startHeight = p.transform.position.y;
		if (knockbackType == KnockbackAbility.KnockbackType.FAR)
		{
			p.ForceUnground(moveToGround: true);
			p.SetRotHard(knockBackDir);
			p.SetVisualRot(Quaternion.LookRotation(-knockBackDir, Vector3.up));
			p.PlayAnim(knockBackFarHash, loop: true, full: true, 0f);
			p.StartScreenShake(ScreenShakeType.MEDIUM, 0.2f);
			vector *= 14f;
			vector.y = 2.5f;
		}
		else if (knockbackType == KnockbackAbility.KnockbackType.BIG)
		{
			p.ForceUnground(moveToGround: true);
			p.SetRotHard(knockBackDir);
			p.SetVisualRot(Quaternion.LookRotation(-knockBackDir, Vector3.up));
			p.PlayAnim(knockBackBigHash, loop: true, full: true, 0f);
			p.StartScreenShake(ScreenShakeType.HEAVY, 0.2f);
			vector *= 8f;
			vector.y = 9.5f;
		}
		else if (knockbackType == KnockbackAbility.KnockbackType.STATIONARY)
		{
			p.PlayAnim(getHitHash, loop: false);
			p.StartScreenShake(ScreenShakeType.LIGHT, 0.15f);
		}
		else if (knockbackType == KnockbackAbility.KnockbackType.SHIELDBASH)
		{
			p.ForceUnground(moveToGround: true);
			p.SetRotHard(knockBackDir);
			p.SetVisualRot(Quaternion.LookRotation(-knockBackDir, Vector3.up));
			p.PlayAnim(knockBackShieldBashHash, loop: true, full: true, 0f);
			p.StartScreenShake(ScreenShakeType.HEAVY, 0.2f);
			vector *= 4f;
			vector.y = 2.5f;
		}
		p.SetVelocity(vector);
	}

	public override void FixedUpdateAbility()
	{
		if (p.IsGrounded())
		{
			decc = 15f;
		}
		else
		{
			decc = p.stats.airDecc;
		}
		if (!p.IsGrounded() && p.GetVelocity().y < 0f && p.transform.position.y < startHeight - 0.3f)
		{
			p.StopCurrentAbility();
			p.PlayAnim(Animator.StringToHash("fall"));
		}
		// Ends at the type's duration, or earlier once the player is grounded and the animation is
		// no longer one of the four hit animations; horizontal speed is zeroed first.
		if (p.abilityTimer > duration || (p.curAnim != knockBackFarHash && p.curAnim != knockBackBigHash && p.curAnim != knockBackShieldBashHash && p.curAnim != getHitHash && p.IsGrounded()))
		{
			p.SetSpeedFlat(0f);
			p.StopCurrentAbility();
		}
	}

	/// <summary>
	/// The push direction is the reverse of fromDir with its vertical part removed. Durations: FAR
	/// 2 s, BIG 3 s, STATIONARY 1 s, SHIELDBASH 1.75 s.
	/// </summary>
	public void SetKnockback(Vector3 fromDir, KnockbackAbility.KnockbackType type)
	{
		knockbackType = type;
		knockBackDir = -fromDir;
		knockBackDir.y = 0f;
		if (knockbackType == KnockbackAbility.KnockbackType.FAR)
		{
			duration = 2f;
		}
		else if (knockbackType == KnockbackAbility.KnockbackType.BIG)
		{
			duration = 3f;
		}
		else if (knockbackType == KnockbackAbility.KnockbackType.STATIONARY)
		{
			duration = 1f;
		}
		else if (knockbackType == KnockbackAbility.KnockbackType.SHIELDBASH)
		{
			duration = 1.75f;
		}
	}

	/// <summary>
	/// Moving knockbacks turned the player to face along the push, so this turns them back around
	/// and resets their visual rotation.
	/// </summary>
	public override void OnStopAbility()
	{
		if (knockbackType != KnockbackAbility.KnockbackType.STATIONARY)
		{
			p.SetRotHard(-p.dir);
			p.ResetVisualRot();
		}
		base.OnStopAbility();
	}
}
