/*
 * Lets an airborne player who is moving or steering forward step onto a ledge just ahead.
 * CheckActivation probes downward in front of the player for a walkable surface within 1.1 units
 * of the feet and checks that a player capsule fits there; OnStartAbility then teleports the
 * player onto it. A low ledge only aligns briefly, while a higher one plays a vault prep and then
 * moves or stands. The ledge collider is hidden from the camera until the vault proceeds or the
 * ability stops.
 */
using UnityEngine;

namespace Reptile;

public class LedgeClimbAbility : Ability
{
	public enum State
	{
		ONLY_ALIGN_POS,
		PREP,
		VAULT_MOVE,
		VAULT_STAND
	}

	/// <summary>
	/// Height above the feet where the ledge probe starts, and also how far it reaches down.
	/// </summary>
	private float climbableHeightFromPos = 1.1f;

	private Collider groundCollider;

	private Vector3 targetLedgeClimbPoint;

	private Vector3 setVel;

	public LedgeClimbAbility.State state;

	private int landRunHash = Animator.StringToHash("landRun");

	private int vaultSlideHash = Animator.StringToHash("vaultSlide");

	public LedgeClimbAbility(Player player)
		: base(player)
	{
	}

	public override void Init()
	{
		rotateSpeed = 3f;
		treatPlayerAsSortaGrounded = true;
	}

	public override void OnStartAbility()
	{
		p.skipLanding = true;
		allowNormalJump = false;
		p.motor.SetPositionTeleport(targetLedgeClimbPoint);
		// A ledge more than 0.3 above the transform height gets the vault prep; otherwise the
		// player only aligns.
		if (targetLedgeClimbPoint.y > p.tf.position.y + 0.3f)
		{
			SetState(LedgeClimbAbility.State.PREP);
		}
		else
		{
			SetState(LedgeClimbAbility.State.ONLY_ALIGN_POS);
		}
	}

	public override bool CheckActivation()
	{
		if (p.IsGrounded() || locked)
		{
			return false;
		}
		// Needs input within about 60° of the facing direction, or horizontal speed above 0.4.
		bool inputTowardFacing = p.moveInput != Vector3.zero && Vector3.Dot(p.moveInput.normalized, p.dir) > 0.5f;
		bool movingFlat = Vector3.ProjectOnPlane(p.GetVelocity(), Vector3.up).magnitude > 0.4f;
		if (!inputTowardFacing && !movingFlat)
		{
			return false;
		}
		int layerMask = 1;
		float height = p.motor.GetCapsule().height;
		// The probe starts 1.3 capsule radii ahead of the player and 1.1 units up.
		Ray ray = new Ray(p.tf.position + p.motor.GetCapsule().radius * p.dir * 1.3f + climbableHeightFromPos * Vector3.up, Vector3.down);
		if (Physics.Raycast(ray, out var hitInfo, climbableHeightFromPos, layerMask))
		{
			targetLedgeClimbPoint = hitInfo.point;
			Vector3 position = targetLedgeClimbPoint + p.motor.GetCapsule().radius * Vector3.up + Vector3.up * 0.01f;
			Vector3 point = position + Vector3.up * (height - p.motor.GetCapsule().radius * 2f);
			int fitMask = layerMask | 0x410 | 0x800000 | 0x200000 | 0x10;
			if (!Physics.CheckCapsule(position, point, p.motor.GetCapsule().radius, fitMask) && Vector3.Angle(hitInfo.normal, Vector3.up) < p.motor.groundDetection.groundLimit)
			{
				RaycastHit groundHit;
				bool groundBelow = Physics.Raycast(p.tf.position + Vector3.up * 0.001f, Vector3.down, out groundHit, height + 0.001f, layerMask);
				// The ledge must also be more than one capsule height above the ground below, or
				// have no ground within that range, unless the player is air dashing.
				if (p.ability == p.airDashAbility || !groundBelow || targetLedgeClimbPoint.y - groundHit.point.y > height)
				{
					if (!p.isAI)
					{
						groundCollider = hitInfo.collider;
						p.cam.IgnoredColliders.Add(groundCollider);
					}
					p.ActivateAbility(this);
					return true;
				}
			}
		}
		return false;
	}

	public override void FixedUpdateAbility()
	{
		if (state == LedgeClimbAbility.State.ONLY_ALIGN_POS)
		{
			if (p.abilityTimer > 0.15f)
			{
				p.skipLanding = true;
				p.StopCurrentAbility();
			}
		}
		else if (state == LedgeClimbAbility.State.PREP)
		{
			// After 0.28 s of prep, forward input below 0.3 makes the player stand still;
			// otherwise the vault continues at maxMoveSpeed.
			if (p.abilityTimer > 0.28f)
			{
				if (p.forwardInput < 0.3f)
				{
					SetState(LedgeClimbAbility.State.VAULT_STAND);
				}
				else
				{
					SetState(LedgeClimbAbility.State.VAULT_MOVE);
				}
			}
		}
		else if (state == LedgeClimbAbility.State.VAULT_MOVE && p.moveStyle == MoveStyle.ON_FOOT)
		{
			p.PlayAnim(Animator.StringToHash("run"));
		}
		// Outside prep, leaving the ground ends the climb. Steering after 0.5 s ends it, and
		// holding slide after 0.4 s hands off to the slide.
		if (state != LedgeClimbAbility.State.PREP && !p.IsGrounded())
		{
			p.StopCurrentAbility();
			return;
		}
		if (p.moveInput != Vector3.zero && p.abilityTimer > 0.5f)
		{
			p.StopCurrentAbility();
		}
		else if (p.abilityTimer > 0.4f && p.slideButtonHeld && !p.slideAbility.locked)
		{
			p.ActivateAbility(p.slideAbility);
			return;
		}
		if (p.curAnim != vaultSlideHash)
		{
			p.StopCurrentAbility();
		}
		p.SetVisualRotLocal0();
	}

	public void SetState(LedgeClimbAbility.State setState)
	{
		state = setState;
		switch (state)
		{
		case LedgeClimbAbility.State.ONLY_ALIGN_POS:
			p.PlayAnim(landRunHash);
			setVel = p.preVelocity;
			setVel.y = -1f;
			p.SetVelocity(setVel);
			break;
		case LedgeClimbAbility.State.PREP:
			p.PlayAnim(vaultSlideHash);
			targetSpeed = 1.5f;
			setVel = p.dir * targetSpeed;
			setVel.y = -1f;
			p.SetVelocity(setVel);
			break;
		case LedgeClimbAbility.State.VAULT_MOVE:
			RemoveIgnoredCollider();
			allowNormalJump = true;
			targetSpeed = p.maxMoveSpeed;
			setVel = p.dir * targetSpeed;
			setVel.y = -1f;
			p.SetVelocity(setVel);
			break;
		case LedgeClimbAbility.State.VAULT_STAND:
			RemoveIgnoredCollider();
			allowNormalJump = true;
			targetSpeed = 0f;
			break;
		}
	}

	public override void OnJump()
	{
		p.StopCurrentAbility();
	}

	public override void OnStopAbility()
	{
		RemoveIgnoredCollider();
		base.OnStopAbility();
	}

	/// <summary>
	/// AI players never add a collider to the camera's ignore list, so they skip the removal.
	/// </summary>
	private void RemoveIgnoredCollider()
	{
		if (!p.isAI)
		{
			p.cam.IgnoredColliders.Remove(groundCollider);
		}
	}
}
