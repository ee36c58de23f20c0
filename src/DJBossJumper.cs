/*
 * Drives a boss vehicle that hops between nodes of a scene route, throws vinyl at the player from
 * each stop, and can be stunned by its own vinyl and then kicked to lose health. UpdateActive runs
 * the per-frame state machine in UpdateState, and SetState does each DJState's one-time entry work
 * after calling ExitState. Movement goes through EnemyNavmeshMovement: JUMPAWAY advances
 * nextRouteNode and heads there, and arriving within 10 units starts a new VINYLATTACK. Hits
 * arrive as flags: hitByVinyl, which each state entry clears, and wasHit, cleared at the end of
 * every UpdateActive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile;

public class DJBossJumper : BasicEnemy
{
	public enum DJState
	{
		IDLE,
		JUMPAWAY,
		VINYLATTACK,
		VINYLIMPACT,
		KICKIMPACT,
		DIE
	}

	[SerializeField]
	private EnemyTargetabilityAiming aiming;

	[SerializeField]
	private EnemyFirearm vinylShooter;

	[SerializeField]
	private EnemyFirearm spiderShooter;

	[SerializeField]
	private LayerMask layerMask;

	[SerializeField]
	private LayerMask ceilignCheckLayerMask;

	[SerializeField]
	private EnemyNavmeshMovement navmeshMovement;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private EnemyAnimations animations;

	[SerializeField]
	private EnemyAnimationEventRelay animationEventRelay;

	[SerializeField]
	private GameObject[] dustClouds;

	[SerializeField]
	private AudioSource moveLoopAudioSource;

	/// <summary>
	/// Route node transforms, filled in Setup. Indexes into it wrap in both directions, so the
	/// route is treated as a loop.
	/// </summary>
	private List<Transform> route = new List<Transform>();

	private DJState djState;

	private float stateTime;

	private AudioSource oneShotAudioSource;

	/// <summary>
	/// baseOffset is written to the agent at the start of each UpdateState, so a value set during a
	/// frame takes effect on the next one.
	/// </summary>
	private float baseOffset;

	/// <summary>
	/// Height of the surface above the agent's ground point, as measured by
	/// AdjustRequiredBaseOffset; 0 means nothing was found overhead.
	/// </summary>
	private float targetBaseOffset;

	private int nextRouteNode;

	/// <summary>
	/// movingForward holds the player's travel direction around the route, and escapeDirForward
	/// holds the direction away from the player; both start as forward.
	/// </summary>
	private bool movingForward = true;

	private bool escapeDirForward = true;

	private bool threwWithLeft;

	/// <summary>
	/// closestNode is the route index nearest the player, and lastClosestNode is the previous
	/// result; the two are compared to set movingForward.
	/// </summary>
	private int lastClosestNode;

	private int closestNode;

	/// <summary>
	/// Seconds left before the move animation may replace jumpLand after the boss leaves a nav mesh
	/// link.
	/// </summary>
	private float landTime;

	private bool hitByVinyl;

	private bool wasHit;

	private int closedIdleHash = Animator.StringToHash("closedIdle");

	private int moveHash = Animator.StringToHash("move");

	private int moveUpsideDownHash = Animator.StringToHash("moveUpsideDown");

	private int openIdleHash = Animator.StringToHash("openIdle");

	private int openIdleUpsideDownHash = Animator.StringToHash("openIdlepsideDown");

	private int vinylImpactHash = Animator.StringToHash("vinylImpact");

	private int vinylImpactDropDownHash = Animator.StringToHash("vinylImpactDropDown");

	private int kickImpactHash = Animator.StringToHash("kickImpact");

	private int vinylThrowAHash = Animator.StringToHash("vinylThrowA");

	private int vinylThrowBHash = Animator.StringToHash("vinylThrowB");

	private int vinylThrowUpsideDownHash = Animator.StringToHash("vinylThrowUpsideDown");

	private int jumpLandHash = Animator.StringToHash("jumpLand");

	private int jumpHash = Animator.StringToHash("jump");

	private int jumpDirectionHash = Animator.StringToHash("jumpDirection");

	private int movementSpeedHash = Animator.StringToHash("movementSpeed");

	/// <summary>
	/// Initializes the helper components, then collects the route. It requires an object named
	/// PathDJJumperVehicle. GetComponentsInChildren also returns that parent's own transform, which
	/// the loop skips so route holds only the nodes.
	/// </summary>
	protected override void Setup()
	{
		base.Setup();
		aiming.Init(this, player);
		vinylShooter.Init(this, positioningInfo);
		spiderShooter.Init(this, positioningInfo);
		navmeshMovement.Init(this, positioningInfo, player);
		animations.Init(this);
		animations.SetFloatParameter(movementSpeedHash, 9f);
		animationEventRelay.Init();
		oneShotAudioSource = animationEventRelay.oneShotAudioSource;
		GameObject routeObject = GameObject.Find("PathDJJumperVehicle");
		Transform[] routeTransforms = routeObject.GetComponentsInChildren<Transform>();
		for (int i = 0; i < routeTransforms.Length; i++)
		{
			if (routeTransforms[i] != routeObject.transform)
			{
				route.Add(routeTransforms[i]);
			}
		}
	}

	protected override void EnterSpawningState()
	{
		base.EnterSpawningState();
	}

	/// <summary>
	/// Spawning finishes at once: the first update switches to ACTIVE.
	/// </summary>
	protected override void UpdateSpawning()
	{
		SetBasicState(BasicEnemy.BasicEnemyState.ACTIVE);
	}

	/// <summary>
	/// HP is refilled and VINYLATTACK entered before the move to route[0], so the knockback started
	/// by that entry uses the facing held before the move.
	/// </summary>
	protected override void EnteringActiveState()
	{
		base.EnteringActiveState();
		HP = fullHP;
		SetState(DJState.VINYLATTACK);
		tf.position = route[0].position;
		tf.rotation = route[0].rotation;
		navmeshMovement.SetRotationSpeed(3f);
		navmeshMovement.Activate();
	}

	/// <summary>
	/// Every handled case clears hitByVinyl, so a vinyl hit registered before a switch is dropped.
	/// DIE has no entry actions here.
	/// </summary>
	private void SetState(DJState targetState)
	{
		ExitState(djState);
		stateTime = 0f;
		djState = targetState;
		switch (djState)
		{
		case DJState.IDLE:
			hitByVinyl = false;
			navmeshMovement.SetMovementSpeed(11f);
			navmeshMovement.LookAtMoveDir();
			animations.PlayAnim(closedIdleHash);
			DJBoss.PlayDrivingLoopSound(moveLoopAudioSource);
			break;
		case DJState.VINYLATTACK:
			hitByVinyl = false;
			navmeshMovement.LookAtCurrentDir();
			navmeshMovement.DoKnockBack(tf.forward, 10f, 0f, 1f);
			targetBaseOffset = 0f;
			for (int j = 0; j < dustClouds.Length; j++)
			{
				dustClouds[j].SetActive(value: true);
			}
			DJBoss.StopDrivingLoopSound(moveLoopAudioSource);
			break;
		case DJState.JUMPAWAY:
			// UpdateNodes runs before the move order, so each JUMPAWAY targets the node after the
			// one used last time.
			UpdateNodes();
			hitByVinyl = false;
			navmeshMovement.SetMovementSpeed(20f);
			navmeshMovement.MoveToStaticTarget(route[nextRouteNode].position, stopAtEnd: true);
			navmeshMovement.LookAtMoveDir();
			DJBoss.StopDrivingLoopSound(moveLoopAudioSource);
			break;
		case DJState.VINYLIMPACT:
			animations.PlayAnim(vinylImpactHash);
			navmeshMovement.LookAtCurrentDir();
			navmeshMovement.DoKnockBack(-positioningInfo.FlatDirToPlayer, 4f, 0f, 1f);
			hitByVinyl = false;
			targetBaseOffset = 0f;
			DJBoss.StopDrivingLoopSound(moveLoopAudioSource);
			break;
		case DJState.KICKIMPACT:
			// A kick costs exactly one HP. The player is bounced from just above the vinyl
			// shooter's muzzle, and the boss pauses 0.1 longer than the bounce's hit pause.
			HP--;
			hitByVinyl = false;
			animations.PlayAnim(kickImpactHash);
			navmeshMovement.LookAtCurrentDir();
			navmeshMovement.DoKnockBack(-positioningInfo.FlatDirToPlayer, 5f, 0f, 0.5f);
			player.hitBounceAbility.Trigger(vinylShooter.Muzzle.position + Vector3.up * 0.5f, 0.5f, HitBounceAbility.BounceType.PLAIN_BOUNCE);
			DoHitPause(player.hitBounceAbility.hitpauseDuration + 0.1f);
			targetBaseOffset = 0f;
			DJBoss.StopDrivingLoopSound(moveLoopAudioSource);
			break;
		}
	}

	/// <summary>
	/// wasHit is cleared right after the state update. A trigger hit therefore counts only if the
	/// current state checks it on the next update; hits outside those windows are lost.
	/// </summary>
	protected override void UpdateActive()
	{
		base.UpdateActive();
		UpdateState();
		wasHit = false;
	}

	private void UpdateState()
	{
		navmeshMovement.Agent.baseOffset = baseOffset;
		stateTime += Core.dt;
		switch (djState)
		{
		case DJState.IDLE:
			AdjustRequiredBaseOffset();
			// Mathf.Lerp clamps t, so stateTime * 2 brings the offset to 0 within half a second of
			// entering IDLE. MoveAwayOnGround then leaves for JUMPAWAY once nothing is overhead.
			baseOffset = Mathf.Lerp(navmeshMovement.Agent.baseOffset, 0f, stateTime * 2f);
			MoveAwayOnGround();
			break;
		case DJState.VINYLATTACK:
			// For the first second only the open idle plays; throwing starts after that.
			if (stateTime < 1f)
			{
				animations.PlayAnim(openIdleHash);
			}
			if (stateTime > 1f)
			{
				for (int j = 0; j < dustClouds.Length; j++)
				{
					dustClouds[j].SetActive(value: false);
				}
				navmeshMovement.LookAtPlayer();
				// The throw animation starts near the beginning of each fire interval, and the
				// shot fires in the interval's second half. With a FireInterval of 2, the
				// animation starts for stateTime 2 to 2.1, and the shot fires after 3 once
				// CanShoot allows it.
				if (stateTime % vinylShooter.FireInterval < 0.1f)
				{
					if (threwWithLeft)
					{
						animations.PlayAnim(vinylThrowAHash, fade: false);
					}
					if (!threwWithLeft)
					{
						animations.PlayAnim(vinylThrowBHash, fade: false);
					}
				}
				if (stateTime % vinylShooter.FireInterval > vinylShooter.FireInterval / 2f && vinylShooter.CanShoot)
				{
					// Beyond 10 units (SqrDistToPlayer over 100), the aim point starts 30% of the
					// way from the boss to the player's chest height and slides to the player over
					// (stateTime - 1) / 3, reaching the player 4 seconds into the state. Closer
					// players are aimed at directly. threwWithLeft flips after each shot to
					// alternate the throw animations.
					vinylShooter.Shoot(vinylShooter.Muzzle.position, ((positioningInfo.SqrDistToPlayer > 100f) ? Vector3.Lerp(Vector3.Lerp(tf.position, player.tf.position + 1.5f * Vector3.up, 0.3f), player.tf.position + 1.5f * Vector3.up, (stateTime - 1f) / 3f) : (player.tf.position + 1.5f * Vector3.up)) - vinylShooter.Muzzle.position, aiming.TargetAbility);
					threwWithLeft = !threwWithLeft;
				}
			}
			// Closeness is checked before hitByVinyl, so after 2 seconds a player within 10 units
			// sends the boss away even if a vinyl hit it in the same frame.
			if (positioningInfo.DistToPlayer < 10f && stateTime > 2f)
			{
				SetState(DJState.JUMPAWAY);
			}
			else if (hitByVinyl)
			{
				SetState(DJState.VINYLIMPACT);
			}
			break;
		case DJState.JUMPAWAY:
			MovementAnimation();
			navmeshMovement.MoveToStaticTarget(route[nextRouteNode].position, stopAtEnd: true);
			if (navmeshMovement.IsOnNavMeshLink())
			{
				navmeshMovement.LookAtPosition(route[nextRouteNode].position);
			}
			// Arrival is ignored while on a nav mesh link. Within 10 units of the target node the
			// boss attacks again, and wasHit interrupts only after the first second of the jump.
			if (!navmeshMovement.IsOnNavMeshLink() && Vector3.Distance(tf.position, route[nextRouteNode].position) < 10f)
			{
				SetState(DJState.VINYLATTACK);
			}
			else if (hitByVinyl || (wasHit && stateTime > 1f))
			{
				SetState(DJState.VINYLIMPACT);
			}
			break;
		case DJState.VINYLIMPACT:
			baseOffset = 0f;
			if (stateTime > 4f)
			{
				navmeshMovement.LookAtPosition(route[nextRouteNode].position);
			}
			// A kick counts only after 0.5 seconds of the stun. Otherwise the boss faces its next
			// node from 4 seconds and jumps away at 4.5.
			if (wasHit && stateTime > 0.5f)
			{
				SetState(DJState.KICKIMPACT);
			}
			else if (stateTime > 4.5f)
			{
				SetState(DJState.JUMPAWAY);
			}
			break;
		case DJState.KICKIMPACT:
			baseOffset = 0f;
			AdjustRequiredBaseOffset();
			if (stateTime > 1.5f)
			{
				SetState(DJState.JUMPAWAY);
			}
			break;
		// DIE has no per-frame behaviour here.
		default:
			return;
		}
	}

	/// <summary>
	/// Only leaving VINYLATTACK needs cleanup, which turns its dust clouds off. The check reads
	/// djState, which still holds the old state when SetState calls this.
	/// </summary>
	private void ExitState(DJState state)
	{
		if (djState == DJState.VINYLATTACK)
		{
			for (int i = 0; i < dustClouds.Length; i++)
			{
				dustClouds[i].SetActive(value: false);
			}
		}
	}

	protected override void EnteringUnactiveState()
	{
		base.EnteringUnactiveState();
	}

	/// <summary>
	/// Finds the route node nearest the player. An index increase, or a wrap from the last node to
	/// 0, marks the player as moving forward. A decrease marks backward, and an unchanged index
	/// keeps the previous direction.
	/// </summary>
	private void CalcPlayerDirection()
	{
		lastClosestNode = closestNode;
		float closestDistance = float.MaxValue;
		for (int i = 0; i < route.Count; i++)
		{
			float distance = Vector3.Distance(player.tf.position, route[i].position);
			if (distance < closestDistance)
			{
				closestNode = i;
				closestDistance = distance;
			}
		}
		if (closestNode > lastClosestNode || (lastClosestNode == route.Count - 1 && closestNode == 0))
		{
			movingForward = true;
		}
		else if (closestNode < lastClosestNode || (closestNode == route.Count - 1 && lastClosestNode == 0))
		{
			movingForward = false;
		}
	}

	/// <summary>
	/// Counts steps around the route loop from the player's nearest node to nextRouteNode, once in
	/// the player's direction and once against it. If the way against is shorter, escapeDirForward
	/// is set opposite to movingForward. With 6 nodes, closestNode 1, nextRouteNode 5 and
	/// movingForward: 4 steps with, 2 against, so escapeDirForward becomes false. Equal counts
	/// leave it unchanged.
	/// </summary>
	private void CalcForwardDist()
	{
		int stepsWithPlayer = 0;
		int stepsAgainstPlayer = 0;
		if (movingForward)
		{
			int i = closestNode;
			// Each loop ends only on reaching nextRouteNode, so that must be a valid index into
			// route.
			while (i != nextRouteNode)
			{
				i++;
				if (i == route.Count)
				{
					i = 0;
				}
				stepsWithPlayer++;
			}
			i = closestNode;
			while (i != nextRouteNode)
			{
				i--;
				if (i == -1)
				{
					i = route.Count - 1;
				}
				stepsAgainstPlayer++;
			}
			if (stepsAgainstPlayer < stepsWithPlayer)
			{
				escapeDirForward = false;
			}
			return;
		}
		int j = closestNode;
		while (j != nextRouteNode)
		{
			j--;
			if (j == -1)
			{
				j = route.Count - 1;
			}
			stepsWithPlayer++;
		}
		j = closestNode;
		while (j != nextRouteNode)
		{
			j++;
			if (j == route.Count)
			{
				j = 0;
			}
			stepsAgainstPlayer++;
		}
		if (stepsAgainstPlayer < stepsWithPlayer)
		{
			escapeDirForward = true;
		}
	}

	/// <summary>
	/// Advances nextRouteNode by one with wrap-around; with 4 nodes, 3 becomes 0. The second check
	/// maps an index below zero to the last node.
	/// </summary>
	private void UpdateNodes()
	{
		nextRouteNode++;
		if (nextRouteNode >= route.Count)
		{
			nextRouteNode = 0;
		}
		if (nextRouteNode < 0)
		{
			nextRouteNode = route.Count - 1;
		}
	}

	/// <summary>
	/// While on a link, landing plays jumpLand and holds landTime at 0.25; otherwise jumpDirection
	/// follows link progress from 0.25 to 0.75. Off the link, the landing animation keeps playing
	/// until landTime counts down to 0, and then the move animation takes over.
	/// </summary>
	private void MovementAnimation()
	{
		if (navmeshMovement.IsOnNavMeshLink())
		{
			if (navmeshMovement.Landed)
			{
				landTime = 0.25f;
				animations.PlayAnim(jumpLandHash, fade: false);
				animations.SetFloatParameter(jumpDirectionHash, 0.75f);
			}
			else
			{
				animations.PlayAnim(jumpHash, fade: false);
				animations.SetFloatParameter(jumpDirectionHash, Mathf.Lerp(0.25f, 0.75f, navmeshMovement.MoveAcrossVaultProgress));
			}
		}
		else if (landTime <= 0f)
		{
			animations.PlayAnim(moveHash);
			animations.SetFloatParameter(jumpDirectionHash, 0f);
		}
		else
		{
			landTime -= Core.dt;
		}
	}

	/// <summary>
	/// Casts up to 10 units upward from the agent's ground point (position minus current
	/// baseOffset). A hit sets targetBaseOffset to that surface's height above the ground point:
	/// ground at y 2 and a hit at y 7 gives 5. No hit gives 0.
	/// </summary>
	private void AdjustRequiredBaseOffset()
	{
		if (Physics.Raycast(tf.position - navmeshMovement.Agent.baseOffset * Vector3.up, Vector3.up, out var hitInfo, 10f, ceilignCheckLayerMask, QueryTriggerInteraction.Ignore))
		{
			targetBaseOffset = hitInfo.point.y - (tf.position.y - navmeshMovement.Agent.baseOffset);
		}
		else
		{
			targetBaseOffset = 0f;
		}
	}

	/// <summary>
	/// Returns true only when it switched to JUMPAWAY, which happens only when targetBaseOffset is
	/// exactly 0.
	/// </summary>
	private bool MoveAwayOnGround()
	{
		bool result = false;
		if (targetBaseOffset == 0f)
		{
			SetState(DJState.JUMPAWAY);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Vinyl hits during a nav mesh link are ignored.
	/// </summary>
	public void HitByVinyl()
	{
		if (!navmeshMovement.IsOnNavMeshLink())
		{
			hitByVinyl = true;
		}
	}

	public override bool IsDead()
	{
		return HP <= 0;
	}

	/// <summary>
	/// Only colliders on layer 18 set wasHit, and not while the boss is on a nav mesh link.
	/// </summary>
	public override void OnTriggerEnter(Collider other)
	{
		base.OnTriggerEnter(other);
		if (other.gameObject.layer == 18 && !navmeshMovement.IsOnNavMeshLink())
		{
			wasHit = true;
		}
	}

	/// <summary>
	/// Stops the driving loop so it does not keep playing after the boss is destroyed.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		DJBoss.StopDrivingLoopSound(moveLoopAudioSource);
	}
}
