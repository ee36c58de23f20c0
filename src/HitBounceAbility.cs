/*
 * Snaps the player against something they hit, holds them in a short hit pause, then launches them
 * away with a velocity chosen by the bounce type. The Trigger overloads and the three wrappers
 * place and rotate the player beside an object, a box collider or a point, in most cases after a
 * capsule clearance check, then activate the ability and record bounceType. Once active,
 * FixedUpdateAbility moves from BOUNCE_IN to BOUNCE_OUT after hitpauseDuration, and SetState
 * applies the launch velocity at that point. Each bounce type then has its own timers for
 * regaining air control, allowing an air dash or air trick, and stopping, and landing ends any of
 * them.
 */
using System;
using UnityEngine;

namespace Reptile;

public class HitBounceAbility : Ability
{
	public enum BounceType
	{
		PLAIN_BOUNCE,
		FAIL_BOUNCE,
		TURRET_BOUNCE_FROM_AIR_GRAF,
		TURRET_BOUNCE_FROM_GROUND_GRAF,
		TURRET_BOUNCE_FROM_AIR,
		TURRET_BOUNCE_FROM_GROUND,
		SNAKEBOSS_BOUNCE,
		TURRET_CLAW_BOUNCE,
		COPTER_BOUNCE_FROM_BELOW,
		COPTER_BOUNCE_FROM_FRONT
	}

	public enum State
	{
		BOUNCE_IN,
		BOUNCE_OUT
	}

	/// <summary>
	/// Set once the HIT_BOUNCE trick has been scored during BOUNCE_OUT, so it is awarded at most
	/// once per activation; OnStartAbility clears it.
	/// </summary>
	private bool didTrick;

	private string trickingTrickName = "Webster";

	private string skateboardTrickName = "Boneless Frontflip";

	private string inlineTrickName = "Flatspin Safety Grab";

	private string BMXTrickName = "Barrel 90";

	/// <summary>
	/// Chosen in OnStartAbility from the move style; the tricking name is kept for any style not
	/// matched there.
	/// </summary>
	private string trickName;

	/// <summary>
	/// Seconds of abilityTimer spent frozen in BOUNCE_IN before the launch.
	/// </summary>
	public float hitpauseDuration = 0.17f;

	public HitBounceAbility.BounceType bounceType;

	public HitBounceAbility.State state;

	private int hitBounceHash = Animator.StringToHash("hitBounce");

	public HitBounceAbility(Player player)
		: base(player)
	{
	}

	public override void Init()
	{
		normalMovement = true;
		decc = p.stats.airDecc;
		customGravity = 0f;
		treatPlayerAsSortaGrounded = true;
	}

	/// <summary>
	/// Entry points onto the GameObject overload: a null object skips all placement and just
	/// activates, and a fail bounce passes wallAxis so the new facing stays perpendicular to that
	/// axis.
	/// </summary>
	public void FreeformBounce(HitBounceAbility.BounceType bounceType = HitBounceAbility.BounceType.PLAIN_BOUNCE)
	{
		Trigger(null, null, Vector3.zero, bounceType);
	}

	public void TurretBounce(GameObject ob, Collider collider, HitBounceAbility.BounceType bounceType = HitBounceAbility.BounceType.PLAIN_BOUNCE)
	{
		Trigger(ob, collider, Vector3.zero, bounceType);
	}

	public void FailBounce(GameObject ob, Vector3 wallAxis)
	{
		Trigger(ob, null, wallAxis, HitBounceAbility.BounceType.FAIL_BOUNCE);
	}

	/// <summary>
	/// Casts a ray of up to 5 units from the player toward the box centre; hitObjectPosition is
	/// added to collider.center, so it acts as the box's world origin. The player is placed 0.7
	/// units out from the hit point along the flattened normal and turned to face the surface.
	/// Returns true only if the hit is on a side face and a player-sized capsule fits there;
	/// otherwise the player is left where they were.
	/// </summary>
	public bool Trigger(Vector3 hitObjectPosition, BoxCollider hitCollider, HitBounceAbility.BounceType bounceType = HitBounceAbility.BounceType.PLAIN_BOUNCE)
	{
		bool result = false;
		Vector3 position = p.transform.position;
		Vector3 toBox = (hitObjectPosition + hitCollider.center - position).normalized;
		Ray ray = new Ray(position, toBox);
		if (hitCollider.Raycast(ray, out var hitInfo, 5f))
		{
			Vector3 normal = hitInfo.normal;
			// Rejects hits on the top or bottom face of the box, so only its side faces can bounce
			// the player.
			if (!(normal == hitInfo.transform.up) && !(normal == -hitInfo.transform.up))
			{
				// Horizontal push-out only: a normal of (1,0,0) puts the player 0.7 units to the
				// +x side of the hit point, at the hit point's height.
				Vector3 faceOffset = normal * 0.7f;
				faceOffset.y = 0f;
				Vector3 bouncePos = hitInfo.point + faceOffset;
				int layerMask = 8389649;
				// Capsule matching the player's, standing at bouncePos and lifted 0.01 so it does
				// not touch the floor beneath; any overlap with the masked layers cancels the
				// bounce.
				Vector3 lowerSphere = bouncePos + p.motor.GetCapsule().radius * Vector3.up + Vector3.up * 0.01f;
				Vector3 upperSphere = lowerSphere + Vector3.up * (p.motor.GetCapsule().height - p.motor.GetCapsule().radius * 2f);
				if (!Physics.CheckCapsule(lowerSphere, upperSphere, p.motor.GetCapsule().radius, layerMask))
				{
					p.transform.position = bouncePos;
					p.SetRotHard(Quaternion.LookRotation(-normal));
					p.ActivateAbility(this);
					this.bounceType = bounceType;
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// With an object, casts a flat forward ray from 1.1 units above the player's feet against its
	/// collider, which is looked up on ob when none is passed. If the ray misses within 5 units, it
	/// falls back to the closest point on the collider's bounds. The player is then moved
	/// horizontally to 0.7 units short of that contact and turned toward the object's centre. A
	/// null ob skips placement entirely and always succeeds.
	/// </summary>
	public bool Trigger(GameObject ob, Collider collider, Vector3 wallAxis, HitBounceAbility.BounceType bounceType = HitBounceAbility.BounceType.PLAIN_BOUNCE)
	{
		bool result = false;
		if (ob != null)
		{
			Vector3 position = p.transform.position + Vector3.up * 1.1f;
			Vector3 forward = p.transform.forward;
			forward.y = 0f;
			if (collider == null)
			{
				collider = ob.GetComponent<Collider>();
			}
			Vector3 contactPoint;
			if (collider.Raycast(new Ray(position, forward), out var hitInfo, 5f))
			{
				contactPoint = hitInfo.point;
			}
			else
			{
				contactPoint = collider.ClosestPointOnBounds(position);
			}
			int layerMask = 8389649;
			// The clearance capsule is tested from half a unit below the contact point, which was
			// found 1.1 units above the feet.
			Vector3 loweredContact = contactPoint - Vector3.up * 0.5f;
			Vector3 lowerSphere = loweredContact + p.motor.GetCapsule().radius * Vector3.up + Vector3.up * 0.01f;
			Vector3 upperSphere = lowerSphere + Vector3.up * (p.motor.GetCapsule().height - p.motor.GetCapsule().radius * 2f);
			// Turret bounce types skip the clearance check, so with an object given they always
			// succeed; every other type needs the capsule to be free.
			if (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR || bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR_GRAF || bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND || bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND_GRAF || !Physics.CheckCapsule(lowerSphere, upperSphere, p.motor.GetCapsule().radius, layerMask))
			{
				// Only the horizontal part of the move is applied, so the player's height does not
				// change.
				Vector3 flatOffset = loweredContact - position;
				flatOffset.y = 0f;
				Vector3 towardObject = ob.transform.position - contactPoint;
				towardObject.y = 0f;
				if (wallAxis != Vector3.zero)
				{
					// For a fail bounce, the facing direction loses its component along wallAxis
					// before it is normalized.
					towardObject = Vector3.ProjectOnPlane(towardObject, wallAxis);
				}
				towardObject.Normalize();
				// Example: with the contact 2 units straight ahead and towardObject pointing the
				// same way, the player moves 2 − 0.7 = 1.3 units forward.
				flatOffset -= towardObject * 0.7f;
				p.transform.position += flatOffset;
				p.SetRotHard(Quaternion.LookRotation(towardObject));
				result = true;
				p.ActivateAbility(this);
				this.bounceType = bounceType;
			}
		}
		else
		{
			result = true;
			p.ActivateAbility(this);
			this.bounceType = bounceType;
		}
		return result;
	}

	/// <summary>
	/// The normal points from targetPos toward the player, so the player ends up on the near side
	/// of the target.
	/// </summary>
	public void Trigger(Vector3 targetPos, float radius = 0.5f, HitBounceAbility.BounceType bounceType = HitBounceAbility.BounceType.PLAIN_BOUNCE)
	{
		Vector3 normal = (p.transform.position - targetPos).normalized;
		Trigger(targetPos, radius, normal, bounceType);
	}

	/// <summary>
	/// Tests the capsule standing at targetPos itself, not at the final position. On success, the
	/// player moves horizontally to radius + 0.7 units from targetPos along normal and faces back
	/// toward it. Example: radius 0.5 and normal (0,0,1) place the player 1.2 units along +z from
	/// targetPos, at their current height.
	/// </summary>
	public bool Trigger(Vector3 targetPos, float radius, Vector3 normal, HitBounceAbility.BounceType bounceType = HitBounceAbility.BounceType.PLAIN_BOUNCE)
	{
		bool result = false;
		int layerMask = 8389649;
		Vector3 position = targetPos + p.motor.GetCapsule().radius * Vector3.up + Vector3.up * 0.01f;
		Vector3 point = position + Vector3.up * (p.motor.GetCapsule().height - p.motor.GetCapsule().radius * 2f);
		if (!Physics.CheckCapsule(position, point, p.motor.GetCapsule().radius, layerMask))
		{
			Vector3 flatOffset = targetPos + normal * (radius + 0.7f) - p.transform.position;
			flatOffset.y = 0f;
			p.transform.position += flatOffset;
			p.SetRotHard(Quaternion.LookRotation(-normal));
			p.ActivateAbility(this);
			this.bounceType = bounceType;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Resets per-activation state: the player stops accelerating and turning, regains air
	/// mobility, and enters BOUNCE_IN. bounceType returns to PLAIN_BOUNCE here, and each Trigger
	/// sets its own type only after ActivateAbility.
	/// </summary>
	public override void OnStartAbility()
	{
		acc = 0f;
		targetSpeed = 0f;
		normalRotation = false;
		p.RegainAirMobility();
		bounceType = HitBounceAbility.BounceType.PLAIN_BOUNCE;
		didTrick = false;
		SetState(HitBounceAbility.State.BOUNCE_IN);
		trickName = trickingTrickName;
		if (p.moveStyle == MoveStyle.SKATEBOARD)
		{
			trickName = skateboardTrickName;
		}
		else if (p.moveStyle == MoveStyle.INLINE)
		{
			trickName = inlineTrickName;
		}
		else if (p.moveStyle == MoveStyle.BMX)
		{
			trickName = BMXTrickName;
		}
	}

	/// <summary>
	/// BOUNCE_IN freezes the player and plays the hit-bounce animation; BOUNCE_OUT lifts them off
	/// the ground and sets the launch velocity for the current bounceType.
	/// </summary>
	public void SetState(HitBounceAbility.State setState)
	{
		state = setState;
		switch (state)
		{
		case HitBounceAbility.State.BOUNCE_IN:
			p.SetVelocity(Vector3.zero);
			p.PlayAnim(hitBounceHash, loop: false, full: false);
			break;
		case HitBounceAbility.State.BOUNCE_OUT:
			BounceOut();
			if (bounceType == HitBounceAbility.BounceType.PLAIN_BOUNCE || bounceType == HitBounceAbility.BounceType.FAIL_BOUNCE)
			{
				// Plain and fail bounces push 2.75 against the facing direction and 6.5 up. The
				// turret types launch straight up, with GRAF variants 0.5 lower than their
				// counterparts and ground launches 1 higher than air ones.
				p.SetVelocity(p.dir * -2.75f + Vector3.up * 6.5f);
			}
			else if (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR_GRAF)
			{
				p.SetVelocity(Vector3.up * 11.35f);
			}
			else if (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND_GRAF)
			{
				p.SetVelocity(Vector3.up * 12.35f);
			}
			else if (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR)
			{
				p.SetVelocity(Vector3.up * 11.85f);
			}
			else if (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND)
			{
				p.SetVelocity(Vector3.up * 12.85f);
			}
			else if (bounceType == HitBounceAbility.BounceType.SNAKEBOSS_BOUNCE)
			{
				// Snake boss and claw bounces carry a fraction of maxMoveSpeed along p.dir; only
				// the claw bounce adds lift.
				p.SetVelocity(p.dir * p.maxMoveSpeed * 0.5f);
			}
			else if (bounceType == HitBounceAbility.BounceType.TURRET_CLAW_BOUNCE)
			{
				p.SetVelocity(p.dir * p.maxMoveSpeed * 0.4f + Vector3.up * 6.5f);
			}
			else if (bounceType == HitBounceAbility.BounceType.COPTER_BOUNCE_FROM_BELOW)
			{
				p.SetVelocity(Vector3.up * 10f);
			}
			else if (bounceType == HitBounceAbility.BounceType.COPTER_BOUNCE_FROM_FRONT)
			{
				p.SetVelocity(Vector3.up * 3.5f);
			}
			break;
		}
	}

	/// <summary>
	/// Plays the impact feedback. If the player is still grounded, it marks a jump as just taken
	/// and consumed and forces them off the ground, so the grounded check in BOUNCE_OUT does not
	/// end the ability at once.
	/// </summary>
	public void BounceOut()
	{
		p.StartScreenShake(ScreenShakeType.LIGHT, 0.2f);
		p.ringParticles.Emit(1);
		if (p.IsGrounded())
		{
			p.jumpedThisFrame = true;
			p.isJumping = true;
			p.maintainSpeedJump = false;
			p.jumpConsumed = true;
			p.jumpRequested = false;
			p.jumpedThisFrame = true;
			p.timeSinceLastJump = 0f;
			p.ForceUnground(moveToGround: true);
		}
	}

	/// <summary>
	/// In BOUNCE_OUT, landing ends the ability. Otherwise the trick is scored once after 0.25 s,
	/// and each bounce type follows its own abilityTimer schedule.
	/// </summary>
	public override void FixedUpdateAbility()
	{
		p.SetVisualRotLocal0();
		switch (state)
		{
		case HitBounceAbility.State.BOUNCE_IN:
			if (p.abilityTimer > hitpauseDuration)
			{
				SetState(HitBounceAbility.State.BOUNCE_OUT);
			}
			break;
		case HitBounceAbility.State.BOUNCE_OUT:
		{
			if (p.IsGrounded())
			{
				p.StopCurrentAbility();
				break;
			}
			if (p.abilityTimer > 0.25f && !didTrick)
			{
				p.DoTrick(Player.TrickType.HIT_BOUNCE, trickName);
				didTrick = true;
			}
			if (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR_GRAF || bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND_GRAF || bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR || bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND || bounceType == HitBounceAbility.BounceType.COPTER_BOUNCE_FROM_BELOW || bounceType == HitBounceAbility.BounceType.COPTER_BOUNCE_FROM_FRONT)
			{
				// Turret air bounces regain steering at once and ground ones after 0.3 s, with
				// extra air acceleration and a target just above walk speed; copter bounces never
				// regain steering here.
				if (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_AIR || (bounceType == HitBounceAbility.BounceType.TURRET_BOUNCE_FROM_GROUND && p.abilityTimer > 0.3f))
				{
					acc = p.stats.airAcc + 10f;
					normalRotation = true;
					targetSpeed = p.stats.walkSpeed + 1f;
				}
				// After 0.5 s an air dash or air trick may take over; otherwise the ability stops
				// after 1 s.
				if (p.abilityTimer > 0.5f && (p.airDashAbility.CheckActivation() || p.airTrickAbility.CheckActivation()))
				{
					break;
				}
				if (!(p.abilityTimer > 1f))
				{
					break;
				}
				p.StopCurrentAbility();
			}
			else if (bounceType == HitBounceAbility.BounceType.PLAIN_BOUNCE)
			{
				// Plain bounce: steering and the air dash or trick escape open after 0.6 s, and
				// the ability stops at 0.8 s.
				if (p.abilityTimer > 0.6f)
				{
					acc = p.stats.airAcc;
					normalRotation = true;
					if (p.airDashAbility.CheckActivation() || p.airTrickAbility.CheckActivation())
					{
						break;
					}
				}
				if (!(p.abilityTimer > 0.8f))
				{
					break;
				}
				p.StopCurrentAbility();
			}
			else if (bounceType == HitBounceAbility.BounceType.FAIL_BOUNCE)
			{
				// A fail bounce gives no control or escape and lasts 1.2 s unless the player lands
				// first.
				if (!(p.abilityTimer > 1.2f))
				{
					break;
				}
				p.StopCurrentAbility();
			}
			else if (bounceType == HitBounceAbility.BounceType.SNAKEBOSS_BOUNCE)
			{
				// Same 0.6 s control window as the plain bounce, but it stops at 1.2 s.
				if (p.abilityTimer > 0.6f)
				{
					acc = p.stats.airAcc;
					normalRotation = true;
					if (p.airDashAbility.CheckActivation() || p.airTrickAbility.CheckActivation())
					{
						break;
					}
				}
				else if (bounceType == HitBounceAbility.BounceType.TURRET_CLAW_BOUNCE && p.abilityTimer > 1.2f)
				{
					p.StopCurrentAbility();
				}
				if (p.abilityTimer > 1.2f)
				{
					p.StopCurrentAbility();
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Turns off all four player hitboxes whenever the bounce ends.
	/// </summary>
	public override void OnStopAbility()
	{
		base.OnStopAbility();
		p.hitbox.SetActive(false);
		p.hitboxLeftLeg.SetActive(false);
		p.hitboxRightLeg.SetActive(false);
		p.hitboxUpperBody.SetActive(false);
	}
}
