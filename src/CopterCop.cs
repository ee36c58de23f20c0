/*
 * Drives a helicopter enemy that flies straight to a spawn point, then runs its own state machine
 * inside BasicEnemy's active state, once per frame through UpdateActive. SetState runs the old
 * state's exit step, resets the shared stateTime and sets up movement for the new state;
 * UpdateState then checks each frame what to switch to next. A hit on the extension sets
 * ReceivedHit, which moves it into UNDER_ATTACK with the extension open. Finishing graffiti on the
 * extension's spot deals 1 damage. When HP is gone it falls, explodes and goes UNACTIVE.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Reptile;

public class CopterCop : BasicEnemy
{
	public enum CopterCopState
	{
		IDLE,
		MOVETORANGE,
		BACKOFTORANGE,
		HANGATRANGE,
		ATTACK,
		RELOAD,
		UNDER_ATTACK,
		DIE
	}

	public UnityEvent OnDeath;

	[SerializeField]
	private EnemyNavmeshMovement navmeshMovement;

	[SerializeField]
	private EnemyTargetabilityAiming aiming;

	[SerializeField]
	private EnemyFirearm firearm;

	[SerializeField]
	private EnemyExtension extension;

	[SerializeField]
	private EnemyAnimations animations;

	[SerializeField]
	private GameObject deathExplosionPrefab;

	[SerializeField]
	private LayerMask environmentLayerMask;

	[SerializeField]
	private Transform visualTransform;

	[SerializeField]
	private ParticleSystem groundDust;

	[SerializeField]
	private EnemySpawnAdds addSpawner;

	[SerializeField]
	private AudioSource audioSourceSingleShot;

	[SerializeField]
	private AudioSource audioSourceEngine;

	private int MovementXHash = Animator.StringToHash("MovementX");

	private int MovementYHash = Animator.StringToHash("MovementY");

	private int CopterSpinOutHash = Animator.StringToHash("CopterSpinOut");

	private int CopterMovementHash = Animator.StringToHash("CopterMovement");

	/// <summary>
	/// Rate for the exponential gun smoothing in LateUpdateActive; set to 1 on entering and leaving
	/// ATTACK, and eased toward 100 during the first second of ATTACK.
	/// </summary>
	private float machineGunRotationSpeed = 100f;

	private PoolableObjectToName deathExplosion;

	private CopterCopState copterCopState;

	/// <summary>
	/// Seconds since the last SetState; advanced by Core.dt in UpdateState and read as the timer
	/// for the ATTACK, UNDER_ATTACK and DIE states.
	/// </summary>
	private float stateTime;

	private Quaternion machineGunDefaultRotation;

	private Vector3 spawnDestination;

	/// <summary>
	/// Records that PauseImpl stopped the engine loop, so UnPauseImpl only restarts a loop that
	/// PauseImpl stopped.
	/// </summary>
	private bool audioPaused;

	protected override void Setup()
	{
		base.Setup();
		deathExplosion = new PoolableObjectToName(deathExplosionPrefab, deathExplosionPrefab.name);
		animations.Init(this);
		navmeshMovement.Init(this, positioningInfo, player);
		aiming.Init(this, player);
		firearm.Init(this, positioningInfo);
		extension.Init(this, player);
		// A FINISHED graffiti result on the extension reaches OnGSpotStateChanged and costs 1 HP.
		extension.onGSpotStateChanged.AddListener(OnGSpotStateChanged);
		// Taken before any aiming; LateUpdateActive eases the gun back to this rotation outside
		// ATTACK.
		machineGunDefaultRotation = firearm.VisualRoot.transform.localRotation;
		if (addSpawner != null)
		{
			addSpawner.Init(this);
		}
	}

	/// <summary>
	/// UpdateSpawning flies toward this point; until it is set, the field holds Vector3.zero or an
	/// earlier value.
	/// </summary>
	public void SetSpawnDestination(Vector3 position)
	{
		spawnDestination = position;
	}

	protected override void EnterSpawningState()
	{
		base.EnterSpawningState();
		// While spawning, UpdateSpawning moves tf directly; EnteringActiveState turns navmesh
		// movement back on.
		navmeshMovement.Deactivate();
		extension.ResetGraffitiSpots();
		extension.CloseExtension();
		Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.CopterBlades, audioSourceEngine);
	}

	protected override void UpdateSpawning()
	{
		Vector3 toDestination = spawnDestination - tf.position;
		// A squared distance of 0.25 means the copter is within 0.5 units of the destination.
		if (toDestination.sqrMagnitude > 0.25f)
		{
			// Speed is 10 - clamp(5 - d², 0, 10). At d²=25 it is 10, at d²=4 it is 9, and at the
			// arrival limit d²=0.25 it is 5.25, so it slows only within about 2.24 units.
			tf.position += toDestination.normalized * Core.dt * (10f - Mathf.Clamp(5f - toDestination.sqrMagnitude, 0f, 10f));
			tf.forward = positioningInfo.FlatDirToPlayer;
			animations.PlayAnim(CopterMovementHash);
			Vector3 localMoveDir = tf.InverseTransformDirection(toDestination.normalized);
			// Lerp with t = Core.dt eases the blend parameters toward the move direction instead
			// of snapping.
			animations.SetFloatParameter(MovementXHash, Mathf.Lerp(animations.GetFloatParameter(MovementXHash), localMoveDir.x, Core.dt));
			animations.SetFloatParameter(MovementYHash, Mathf.Lerp(animations.GetFloatParameter(MovementYHash), localMoveDir.z, Core.dt));
		}
		// Uses the distance measured before this frame's step, so arrival is seen the frame after
		// the copter gets within 0.5 units.
		if (!(toDestination.sqrMagnitude > 0.25f))
		{
			SetBasicState(BasicEnemyState.ACTIVE);
		}
		UpdateGroundDust();
	}

	protected override void EnteringActiveState()
	{
		base.EnteringActiveState();
		navmeshMovement.Activate();
		// HP is refilled each time the copter becomes active.
		HP = fullHP;
		SetState(CopterCopState.IDLE);
	}

	private void SetState(CopterCopState targetState)
	{
		// The old state's exit step runs first, even when a state is re-entered.
		ExitState(copterCopState);
		stateTime = 0f;
		copterCopState = targetState;
		switch (copterCopState)
		{
		case CopterCopState.MOVETORANGE:
			// Heads toward MinAttackRange, but UpdateState switches to HANGATRANGE as soon as the
			// flat distance drops below DesiredAttackRange.
			navmeshMovement.MoveToPlayer(firearm.MinAttackRange);
			navmeshMovement.SetMovementSpeed(10f);
			navmeshMovement.LookAtMoveDir(flat: false);
			navmeshMovement.SetRotationSpeed(1f);
			break;
		case CopterCopState.BACKOFTORANGE:
			// Backs off slowly toward DesiredAttackRange + 5; UpdateState switches to HANGATRANGE
			// once the copter is beyond DesiredAttackRange.
			navmeshMovement.MoveToPlayer(firearm.DesiredAttackRange + 5f);
			navmeshMovement.SetMovementSpeed(2f);
			navmeshMovement.LookAtPlayer();
			navmeshMovement.SetRotationSpeed(1f);
			break;
		case CopterCopState.HANGATRANGE:
			navmeshMovement.SetMovementSpeed(4f);
			navmeshMovement.CirclePlayer(2f, 5f, firearm.DesiredAttackRange, 5f, 10f, 40f, 0.5f);
			navmeshMovement.LookAtPlayer();
			navmeshMovement.SetRotationSpeed(1f);
			break;
		case CopterCopState.ATTACK:
			navmeshMovement.MoveToStaticTarget(tf.position, flat: false);
			navmeshMovement.LookAtPlayer();
			navmeshMovement.SetRotationSpeed(1f);
			// The gun starts slow; UpdateState ramps it up during the one-second wind-up.
			machineGunRotationSpeed = 1f;
			break;
		case CopterCopState.RELOAD:
			navmeshMovement.MoveToStaticTarget(tf.position, flat: false);
			navmeshMovement.LookAtCurrentDir(flat: false);
			navmeshMovement.SetRotationSpeed(1f);
			break;
		case CopterCopState.UNDER_ATTACK:
			// ExitState turns obstacle avoidance back on when this state ends.
			navmeshMovement.StopObstacleAvoidance();
			animations.SetFloatParameter(MovementXHash, 0f);
			animations.SetFloatParameter(MovementYHash, 0f);
			navmeshMovement.LookAtCurrentDir(flat: true);
			navmeshMovement.SetRotationSpeed(1f);
			navmeshMovement.StopMoving();
			extension.OpenExtension();
			Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.CockpitGetHit, audioSourceSingleShot);
			DoHitPause();
			player.hitBounceAbility.Trigger(extension.transform.position, 1.3f, tf.forward, HitBounceAbility.BounceType.PLAIN_BOUNCE);
			// Set after Trigger; the copter bounce chosen depends on how far the player is above
			// the copter.
			if (positioningInfo.DiffToPlayer.y < 1f)
			{
				player.hitBounceAbility.bounceType = HitBounceAbility.BounceType.COPTER_BOUNCE_FROM_BELOW;
			}
			else
			{
				player.hitBounceAbility.bounceType = HitBounceAbility.BounceType.COPTER_BOUNCE_FROM_FRONT;
			}
			break;
		case CopterCopState.DIE:
			// Only a kill by this player's graffiti blocks combat, reports the crime, and launches
			// the player backward. The launch is jumpSpeed up plus maxMoveSpeed along the
			// flattened backward direction.
			if (extension.GSpot.lastPlayerToPaint == player)
			{
				WorldHandler.instance.AddCombatBlocker();
				WantedManager.instance.CrimePerpetrated(WantedManager.Crime.OFFICER_DOWN);
				player.tf.position = extension.GSpot.GetGraffitiSpotPlayerPos();
				Vector3 backward = -player.tf.forward;
				player.DoJumpEffects(backward);
				Vector3 flatBackward = Vector3.ProjectOnPlane(backward, Vector3.up).normalized;
				player.SetRotHard(Quaternion.LookRotation(flatBackward));
				float y = player.jumpSpeed * 1f;
				float awaySpeed = player.maxMoveSpeed * 1f;
				player.SetVelocity(y * Vector3.up + flatBackward * awaySpeed);
				player.ActivateAbility(player.flipOutJumpAbility);
			}
			navmeshMovement.Deactivate();
			animations.PlayAnim(CopterSpinOutHash);
			Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.CopterBladesCrash, audioSourceEngine);
			break;
		case CopterCopState.IDLE:
			break;
		}
	}

	protected override void PauseImpl()
	{
		base.PauseImpl();
		// The engine loop is stopped only while active, not dying, and the player is busy with a
		// sequence.
		if (!audioPaused && BasicState == BasicEnemyState.ACTIVE && copterCopState != CopterCopState.DIE && player.IsBusyWithSequence())
		{
			audioPaused = true;
			Core.Instance.AudioManager.StopLoopingSfx(audioSourceEngine);
		}
	}

	protected override void UnPauseImpl()
	{
		base.UnPauseImpl();
		if (audioPaused && BasicState == BasicEnemyState.ACTIVE && copterCopState != CopterCopState.DIE)
		{
			audioPaused = false;
			Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.CopterBlades, audioSourceEngine);
		}
	}

	protected override void UpdateActive()
	{
		base.UpdateActive();
		UpdateGroundDust();
		UpdateState();
	}

	private void UpdateGroundDust()
	{
		// Casts down up to 15 units; with no ground in reach, the dust stops.
		if (Physics.Raycast(tf.position, -Vector3.up, out var hitInfo, 15f, environmentLayerMask, QueryTriggerInteraction.Ignore))
		{
			ParticleSystem.MinMaxGradient startColor = groundDust.main.startColor;
			// Alpha fades with height h: min 0.8 - h/15, max 1 - h/15. At h=3 this gives 0.6 and
			// 0.8; at h=15 the max reaches 0.
			startColor.colorMin = new Vector4(startColor.colorMin.r, startColor.colorMin.g, startColor.colorMin.b, 0.8f - (tf.position.y - hitInfo.point.y) / 15f);
			startColor.colorMax = new Vector4(startColor.colorMax.r, startColor.colorMax.g, startColor.colorMax.b, 1f - (tf.position.y - hitInfo.point.y) / 15f);
			ParticleSystem.MainModule main = groundDust.main;
			// Assigning through the MainModule applies the color to the particle system.
			main.startColor = startColor;
			groundDust.transform.position = hitInfo.point;
			if (!groundDust.isPlaying)
			{
				groundDust.Play();
			}
		}
		else if (groundDust.isPlaying)
		{
			groundDust.Stop();
		}
	}

	private void UpdateState()
	{
		stateTime += Core.dt;
		switch (copterCopState)
		{
		// IDLE lasts a single update before moving on to MOVETORANGE.
		case CopterCopState.IDLE:
			HoverMovement();
			SetState(CopterCopState.MOVETORANGE);
			break;
		case CopterCopState.MOVETORANGE:
			HoverMovement();
			MovementAnimation();
			// Compares squared flat distances. For example, DesiredAttackRange 20 gives 400.
			if (positioningInfo.SqrFlatDistToPlayer < firearm.DesiredAttackRange * firearm.DesiredAttackRange)
			{
				SetState(CopterCopState.HANGATRANGE);
				return;
			}
			HaltIfUnderAttack();
			break;
		case CopterCopState.BACKOFTORANGE:
			HoverMovement();
			MovementAnimation();
			if (positioningInfo.SqrFlatDistToPlayer > firearm.DesiredAttackRange * firearm.DesiredAttackRange)
			{
				SetState(CopterCopState.HANGATRANGE);
				return;
			}
			HaltIfUnderAttack();
			break;
		case CopterCopState.HANGATRANGE:
			HoverMovement();
			MovementAnimation();
			// The short-circuit order sets priority: hit reaction, then attack, then approach,
			// then back off. The first check that succeeds changes state.
			if (HaltIfUnderAttack() || AttackIfInRangeAndAble() || MoveCloserIfNecessary() || MoveBackIfNecessary())
			{
				return;
			}
			break;
		case CopterCopState.ATTACK:
			if (stateTime <= 1f)
			{
				// stateTime serves as the lerp t, so rotation speed goes from 1 to 10 over the
				// first second.
				navmeshMovement.SetRotationSpeed(Mathf.Lerp(1f, 10f, stateTime));
				// Lerps from the current value each frame, so the approach to 100 compounds, and
				// speeds up as stateTime grows.
				machineGunRotationSpeed = Mathf.Lerp(machineGunRotationSpeed, 100f, stateTime);
			}
			HoverMovement();
			MovementAnimation();
			// Keeps chasing while beyond DesiredAttackRange; otherwise it holds its position.
			if (positioningInfo.SqrFlatDistToPlayer > firearm.DesiredAttackRange * firearm.DesiredAttackRange)
			{
				navmeshMovement.MoveToPlayer(firearm.MinAttackRange);
			}
			else
			{
				navmeshMovement.MoveToStaticTarget(tf.position, flat: false);
			}
			if (stateTime > 1f)
			{
				// Fires only after the one-second wind-up. Projecting onto the plane normal to
				// tf.right removes any sideways component from the shot direction.
				firearm.Shoot(Vector3.ProjectOnPlane(aiming.GetTargetPos() - firearm.VisualRoot.transform.position, tf.right), aiming.TargetAbility);
			}
			if (HaltIfUnderAttack() || MoveBackIfNecessary() || ReloadIfNecessary())
			{
				return;
			}
			// After 6 seconds of attacking without another exit, it returns to hanging at range.
			if (stateTime > 6f)
			{
				SetState(CopterCopState.HANGATRANGE);
				return;
			}
			break;
		case CopterCopState.RELOAD:
			HoverMovement();
			MovementAnimation();
			// Waits until the firearm stops reloading; a hit takes priority.
			if (!HaltIfUnderAttack() && !firearm.Reloading)
			{
				SetState(CopterCopState.MOVETORANGE);
			}
			break;
		case CopterCopState.UNDER_ATTACK:
			// The hit reaction lasts 3 seconds. DieIfDead is called only here in this class, so
			// this state is where HP at or below 0 leads to DIE.
			if (stateTime > 3f)
			{
				extension.CloseExtension();
				SetState(CopterCopState.IDLE);
				return;
			}
			if (DieIfDead())
			{
				return;
			}
			break;
		case CopterCopState.DIE:
			// Falls 5 units per second. The sphere cast looks ahead by this frame's drop plus 0.5,
			// and the copter explodes on contact or after 5 seconds.
			base.transform.position -= Vector3.up * 5f * Core.dt;
			if (stateTime > 5f || Physics.SphereCast(tf.position, 1.5f, Vector3.down, out var _, 5f * Core.dt + 0.5f, environmentLayerMask, QueryTriggerInteraction.Ignore))
			{
				GetPoolableFromPoolOrInstantiate(deathExplosion).InitPoolable(tf.position, tf.rotation);
				OnDeath.Invoke();
				SetBasicState(BasicEnemyState.UNACTIVE);
				Core.Instance.AudioManager.StopLoopingSfx(audioSourceEngine);
			}
			break;
		}
		// ReceivedHit is cleared every frame, so a hit during a state that does not check it
		// (IDLE, UNDER_ATTACK, DIE) is dropped.
		extension.ReceivedHit = false;
	}

	protected override void LateUpdateActive()
	{
		base.LateUpdateActive();
		// In ATTACK, the target looks at the aim point within the plane normal to
		// visualTransform.right. Multiplying by the inverse parent rotation turns it into local
		// space.
		Quaternion b = ((copterCopState != CopterCopState.ATTACK) ? machineGunDefaultRotation : (Quaternion.Inverse(firearm.VisualRoot.transform.parent.rotation) * Quaternion.LookRotation(Vector3.ProjectOnPlane(aiming.GetTargetPos() - firearm.VisualRoot.transform.position, visualTransform.right), visualTransform.up)));
		// 1 - exp(-speed·dt) keeps smoothing frame-rate independent. At speed 100 and dt 0.016,
		// about 80% of the gap closes per frame; at speed 1, about 1.6%.
		firearm.VisualRoot.transform.localRotation = Quaternion.Lerp(firearm.VisualRoot.transform.localRotation, b, 1f - Mathf.Exp((0f - machineGunRotationSpeed) * Core.dt));
	}

	private void ExitState(CopterCopState state)
	{
		switch (state)
		{
		case CopterCopState.ATTACK:
			// The gun then returns slowly to its default rotation.
			machineGunRotationSpeed = 1f;
			break;
		case CopterCopState.UNDER_ATTACK:
			navmeshMovement.StartObstacleAvoidance();
			break;
		}
	}

	protected override void EnteringUnactiveState()
	{
		base.EnteringUnactiveState();
		navmeshMovement.Deactivate();
	}

	private void MovementAnimation()
	{
		animations.PlayAnim(CopterMovementHash);
		Vector3 localMovementDirection = navmeshMovement.GetLocalMovementDirection();
		animations.SetFloatParameter(MovementXHash, Mathf.Lerp(animations.GetFloatParameter(MovementXHash), localMovementDirection.x, Core.dt));
		animations.SetFloatParameter(MovementYHash, Mathf.Lerp(animations.GetFloatParameter(MovementYHash), localMovementDirection.z, Core.dt));
	}

	private void HoverMovement()
	{
		// Ascends when DiffToPlayer.y is above -1 and descends below -4; in between, height is
		// left alone.
		if (positioningInfo.DiffToPlayer.y > -1f)
		{
			navmeshMovement.ResumeHover(3f);
			navmeshMovement.Ascend();
		}
		else if (positioningInfo.DiffToPlayer.y < -4f)
		{
			navmeshMovement.Descend();
		}
	}

	public bool LineOfSight(Transform gunTf, Vector3 dir, float length)
	{
		int layerMask = 2106897;
		// True only when the first collider hit within length is on layer 9; a ray that hits
		// nothing returns false.
		return Physics.Raycast(gunTf.position, dir, out var hitInfo, length, layerMask) && hitInfo.collider.gameObject.layer == 9;
	}

	private void OnGSpotStateChanged(GraffitiSpotFinisher gSpot, GraffitiState result)
	{
		if (result == GraffitiState.FINISHED)
		{
			ReceiveDamage(1);
		}
	}

	private bool HaltIfUnderAttack()
	{
		if (extension.ReceivedHit)
		{
			player.DoHitEffect(extension.transform);
			SetState(CopterCopState.UNDER_ATTACK);
			// Cleared so the same hit is not handled twice.
			extension.ReceivedHit = false;
			return true;
		}
		return false;
	}

	private bool DieIfDead()
	{
		bool dead = HP <= 0;
		if (dead)
		{
			SetState(CopterCopState.DIE);
		}
		return dead;
	}

	private bool AttackIfInRangeAndAble()
	{
		// Attacking needs range, CanShoot, granted permission and line of sight. It returns true
		// only when ATTACK is entered.
		bool attacking = firearm.IsInRangeFlat() && firearm.CanShoot;
		if (attacking)
		{
			RequestAttack(6f);
			if (receivedAttackPermission)
			{
				if (LineOfSight(tf, positioningInfo.DirToPlayer, positioningInfo.DistToPlayer + 1f))
				{
					SetState(CopterCopState.ATTACK);
				}
				else
				{
					// The granted permission is given back when line of sight fails.
					ReleaseAttack();
					attacking = false;
				}
			}
			else
			{
				attacking = false;
			}
		}
		return attacking;
	}

	private bool ReloadIfNecessary()
	{
		bool reloading = firearm.Reloading;
		if (reloading)
		{
			SetState(CopterCopState.RELOAD);
		}
		return reloading;
	}

	private bool MoveCloserIfNecessary()
	{
		bool tooFar = positioningInfo.SqrFlatDistToPlayer > firearm.MaxAttackRange * firearm.MaxAttackRange;
		if (tooFar)
		{
			SetState(CopterCopState.MOVETORANGE);
		}
		return tooFar;
	}

	private bool MoveBackIfNecessary()
	{
		bool tooClose = positioningInfo.SqrFlatDistToPlayer < firearm.MinAttackRange * firearm.MinAttackRange;
		if (tooClose)
		{
			SetState(CopterCopState.BACKOFTORANGE);
		}
		return tooClose;
	}
}
