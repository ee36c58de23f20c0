/*
 * Turns contacts from this enemy's player, a tank walker's collider and the player's spray hitbox
 * into one pending hit, then runs a timed hit-reaction state machine. OnTriggerStay or
 * ManualDamage fills the incoming* fields and raises hitToRespondTo. A caller then invokes
 * RespondToHit, which applies damage, copies incoming* into current* and enters KNOCKBACK or
 * KNOCKDOWN through SetState. UpdateHitResponse is attached to the enemy's OnUpdateActive by Init,
 * so Init must run first. It expires unclaimed hits and moves states forward on stateTime, handing
 * motion to EnemyNavmeshMovement and clips to EnemyAnimations.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	/// <summary>
	/// Reactions follow NONE → KNOCKBACK → NONE, or KNOCKDOWN → LYINGDOWN → GETUP → NONE; a
	/// knockback that lands while lying down goes to GETUP instead.
	/// </summary>
	public class EnemyHitResponse : MonoBehaviour
	{
		public enum HitResponseState
		{
			NONE = 0,
			KNOCKBACK = 1,
			KNOCKDOWN = 2,
			LYINGDOWN = 3,
			GETUP = 4,
			SLIDEDOWN = 5
		}

		public enum HitType
		{
			PLAYER_GROUNDTRICK = 0,
			PLAYER_BOOST = 1,
			PLAYER_SPECIALAIR = 2,
			PLAYER_AIRTRICK = 3,
			PLAYER_SLIDE = 4,
			EXPLOSION = 5,
			SPRAY = 6,
			NONE = 7
		}

		/// <summary>
		/// When CurHP is 0 or less, the enemy stays in LYINGDOWN if this or singleStayDown is true;
		/// if both are false it gets up even when dead.
		/// </summary>
		[SerializeField]
		private bool stayDownOnDeath = true;

		[SerializeField]
		private bool canBeSprayed = true;

		[SerializeField]
		private float airTrickHitDuration = 1.5f;

		[SerializeField]
		private float airTrickHitHeight = 3f;

		[SerializeField]
		private int airTrickHitDamage = 1;

		[SerializeField]
		private float specialAirHitDuration = 2f;

		[SerializeField]
		private float specialAirHitHeight = 6f;

		[SerializeField]
		private int specialAirHitDamage = 1;

		/// <summary>
		/// Knockback duration for spray hits, which use a near-zero distance and no damage.
		/// </summary>
		[SerializeField]
		private float sprayedHitDuration = 3f;

		/// <summary>
		/// The three death values are lower bounds on a knockdown's duration, height and distance
		/// once CurHP is 0 or less.
		/// </summary>
		[SerializeField]
		private float deathHitDuration = 0.5f;

		[SerializeField]
		private float deathHitHeight = 1f;

		[SerializeField]
		private float deathHitDist = 5f;

		[SerializeField]
		private float getUpDuration = 1.5f;

		[SerializeField]
		private AudioSource audioSource;

		[SerializeField]
		[AudioClipFilter("collectionID")]
		protected AudioClipID getHitClipID = AudioClipID.NONE;

		[SerializeField]
		[AudioClipFilter("collectionID")]
		protected AudioClipID bodyDropClipID = AudioClipID.NONE;

		protected const SfxCollectionID collectionID = SfxCollectionID.CombatSfx;

		private BasicEnemy enemy;

		private Player player;

		private EnemyPositioningInfo positioningInfo;

		private EnemyNavmeshMovement navmeshMovement;

		private EnemyAnimations animations;

		private bool activated;

		/// <summary>
		/// A pending hit lasts across one UpdateHitResponse: that update marks it stale, and the
		/// next one cancels it unless a new contact or ManualDamage re-arms it first.
		/// </summary>
		private bool hitToRespondTo;

		private bool hitIsStale;

		/// <summary>
		/// Lets RespondToHit accept a hit while a reaction is still running. It also lets
		/// OnTriggerStay re-register the same hit type; otherwise repeat contacts during a reaction
		/// are ignored.
		/// </summary>
		private bool hitCooldownFinished = true;

		private bool hasBeenSprayed;

		private Collider lastHitCollider;

		private EnemyHitResponse.HitType lastHitType = EnemyHitResponse.HitType.NONE;

		/// <summary>
		/// The incoming* fields are staged by contacts and may be overwritten many times per hit.
		/// The current* fields are the snapshot RespondToHit commits, and the running state reads
		/// only that snapshot.
		/// </summary>
		private Vector3 incomingHitPosition = Vector3.zero;

		private Vector3 incomingHitDirection = Vector3.zero;

		private float incomingHitDist;

		private float incomingHitDuration;

		private float incomingHitHeight;

		private int incomingHitDamage;

		private EnemyHitResponse.HitType incomingHitType = EnemyHitResponse.HitType.NONE;

		private HitDir incomingHitDir = HitDir.forward;

		private Vector3 currentHitPosition = Vector3.zero;

		private Vector3 currentHitDirection = Vector3.zero;

		private float currentHitDist;

		private float currentHitDuration;

		private float currentHitHeight;

		private int currentHitDamage;

		private EnemyHitResponse.HitType currentHitType = EnemyHitResponse.HitType.NONE;

		private HitDir currentHitDir = HitDir.forward;

		/// <summary>
		/// Gets one entry each time a player contact becomes a pending hit.
		/// </summary>
		private List<EnemyHitResponse.HitType> hitHistory = new List<EnemyHitResponse.HitType>();

		private EnemyHitResponse.HitResponseState responseState;

		/// <summary>
		/// Seconds spent in responseState. SetState resets it to 0, and UpdateHitResponse adds
		/// Core.dt after its checks.
		/// </summary>
		private float stateTime;

		/// <summary>
		/// Set 0.2 s into LYINGDOWN and cleared 0.3 s into GETUP. While it is set, OnTriggerStay
		/// ignores every contact, and a slide hit causes knockback instead of knockdown.
		/// </summary>
		private bool lyingDown;

		private bool singleStayDown;

		private int getHitAHash = Animator.StringToHash("getHitA");

		private int getHitBHash = Animator.StringToHash("getHitB");

		private int getHitSprayHash = Animator.StringToHash("getHitSpray");

		private int getHitFlyBackHash = Animator.StringToHash("getHitFlyBack");

		private int getHitJuggleHash = Animator.StringToHash("getHitJuggle");

		private int getHitLyingDownHash = Animator.StringToHash("getHitLyingDown");

		private int landHash = Animator.StringToHash("land");

		private int lieDownHash = Animator.StringToHash("lieDown");

		private int fallAngleHash = Animator.StringToHash("fallAngle");

		private int getUpHash = Animator.StringToHash("getUp");

		/// <summary>
		/// -1 means no trick recorded yet.
		/// </summary>
		private int lastAirTrick = -1;

		private int lastGroundTrick = -1;

		public EnemyHitResponse.HitResponseState State
		{
			get
			{
				return this.responseState;
			}
		}

		public EnemyHitResponse.HitType IncomingHitType
		{
			get
			{
				return this.incomingHitType;
			}
		}

		public bool HitToRespondTo
		{
			get
			{
				return this.hitToRespondTo;
			}
		}

		/// <summary>
		/// Each call adds another listener to OnUpdateActive, so calling it twice would run
		/// UpdateHitResponse twice per update.
		/// </summary>
		public void Init(BasicEnemy targetEnemy, Player currentPlayer, EnemyPositioningInfo enemyPositioningInfo, EnemyNavmeshMovement movement, EnemyAnimations animations)
		{
			this.enemy = targetEnemy;
			this.player = currentPlayer;
			this.positioningInfo = enemyPositioningInfo;
			this.navmeshMovement = movement;
			this.animations = animations;
			this.activated = true;
			this.enemy.OnUpdateActive.AddListener(new UnityAction(this.UpdateHitResponse));
		}

		/// <summary>
		/// Clears pending-hit and per-life flags, including the one-spray limit. responseState and
		/// the current* snapshot are left unchanged.
		/// </summary>
		public void Activate()
		{
			this.activated = true;
			this.hitCooldownFinished = true;
			this.lastHitCollider = null;
			this.hitToRespondTo = false;
			this.hitIsStale = false;
			this.lyingDown = false;
			this.hasBeenSprayed = false;
		}

		/// <summary>
		/// Only stops OnTriggerStay from staging hits; the update listener keeps running states.
		/// </summary>
		public void Deactivate()
		{
			this.activated = false;
		}

		/// <summary>
		/// Accepts a hit only when idle or when the cooldown is finished. The pending flags are
		/// cleared at the end either way, so a refused hit is dropped rather than queued. Returns
		/// true when a hit was applied.
		/// </summary>
		public bool RespondToHit()
		{
			bool result = false;
			if (this.responseState == EnemyHitResponse.HitResponseState.NONE || this.hitCooldownFinished)
			{
				if (this.hitToRespondTo)
				{
					// Damage is applied before the state choice, so the CurHP test below sees this
					// hit; a killing ground-trick hit therefore knocks the enemy down instead of
					// back.
					this.enemy.ReceiveDamage(this.incomingHitDamage);
					if (this.lastHitType != EnemyHitResponse.HitType.EXPLOSION)
					{
						if (this.lastHitType == EnemyHitResponse.HitType.PLAYER_GROUNDTRICK || this.lastHitType == EnemyHitResponse.HitType.PLAYER_AIRTRICK)
						{
							this.player.DoHitEffectPosition(this.incomingHitPosition);
						}
						else if (this.IncomingHitType != EnemyHitResponse.HitType.SPRAY)
						{
							this.player.DoHitEffect(base.transform);
						}
					}
					// Copying to current* lets new contacts overwrite incoming* during the
					// reaction without changing it.
					this.currentHitDamage = this.incomingHitDamage;
					this.currentHitDir = incomingHitDir;
					this.currentHitDirection = this.incomingHitDirection;
					this.currentHitDist = this.incomingHitDist;
					this.currentHitDuration = this.incomingHitDuration;
					this.currentHitHeight = this.incomingHitHeight;
					this.currentHitPosition = this.incomingHitPosition;
					this.currentHitType = this.incomingHitType;
					if (this.currentHitType == EnemyHitResponse.HitType.PLAYER_AIRTRICK)
					{
						this.player.airTrickAbility.HitEnemy();
					}
					// Knockback happens in these cases: a grounded enemy hit by a ground trick,
					// spray or air trick; or a lying enemy hit by a slide. The enemy must also
					// still have HP, which spray skips. Every other non-spray hit, such as a
					// boost, is a knockdown. A spray on an airborne enemy changes no state but
					// still returns true.
					if (((!this.navmeshMovement.AirBorne() && (this.currentHitType == EnemyHitResponse.HitType.PLAYER_GROUNDTRICK || this.currentHitType == EnemyHitResponse.HitType.SPRAY)) || (this.currentHitType == EnemyHitResponse.HitType.PLAYER_SLIDE && this.lyingDown) || (this.currentHitType == EnemyHitResponse.HitType.PLAYER_AIRTRICK && !this.navmeshMovement.AirBorne())) && (this.enemy.CurHP > 0 || this.currentHitType == EnemyHitResponse.HitType.SPRAY))
					{
						this.SetState(EnemyHitResponse.HitResponseState.KNOCKBACK);
						if (this.currentHitType == EnemyHitResponse.HitType.SPRAY)
						{
							this.hasBeenSprayed = true;
						}
					}
					else if (this.currentHitType != EnemyHitResponse.HitType.SPRAY)
					{
						this.SetState(EnemyHitResponse.HitResponseState.KNOCKDOWN);
					}
					result = true;
				}
			}
			this.hitToRespondTo = false;
			this.hitIsStale = false;
			return result;
		}

		public void CancelHit()
		{
			this.hitToRespondTo = false;
			this.hitIsStale = false;
		}

		public void SetStayDownOnDeathThisTime(bool value)
		{
			this.singleStayDown = value;
		}

		/// <summary>
		/// The old state's exit runs before entry actions, so movement knockback is resumed before
		/// a new one is started.
		/// </summary>
		private void SetState(EnemyHitResponse.HitResponseState targetState)
		{
			this.ExitState(this.responseState);
			this.responseState = targetState;
			this.stateTime = 0f;
			EnemyHitResponse.HitResponseState hitResponseState = this.responseState;
			switch (hitResponseState)
			{
			case EnemyHitResponse.HitResponseState.NONE:
				this.hitCooldownFinished = true;
				this.lyingDown = false;
				break;
			case EnemyHitResponse.HitResponseState.KNOCKBACK:
				this.hitCooldownFinished = false;
				this.enemy.DoHitPause(0.06f, false);
				// Hit while lying down: height is zeroed so the body is pushed along the ground.
				if (this.lyingDown)
				{
					this.animations.PlayAnim(this.getHitLyingDownHash, true);
					this.currentHitHeight = 0f;
				}
				else if (this.currentHitType == EnemyHitResponse.HitType.SPRAY)
				{
					this.animations.PlayAnim(this.getHitSprayHash, true);
				}
				else
				{
					// A forward hit plays getHitA; every other direction plays getHitB.
					switch (this.incomingHitDir)
					{
					case HitDir.forward:
						this.animations.PlayAnim(this.getHitAHash, true);
						break;
					case HitDir.left:
					case HitDir.back:
					case HitDir.right:
					case HitDir.any:
						this.animations.PlayAnim(this.getHitBHash, true);
						break;
					}
					if (this.audioSource != null && this.getHitClipID != AudioClipID.NONE)
					{
						Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.getHitClipID, this.audioSource, 0.05f);
					}
				}
				this.navmeshMovement.DoKnockBack(this.currentHitDirection, this.currentHitDist, this.currentHitDuration, false);
				break;
			case EnemyHitResponse.HitResponseState.KNOCKDOWN:
				this.lyingDown = false;
				this.hitCooldownFinished = false;
				this.enemy.DoHitPause(0.06f, false);
				if (this.navmeshMovement.AirBorne())
				{
					this.animations.PlayAnim(this.getHitJuggleHash, true);
				}
				else
				{
					this.animations.PlayAnim(this.getHitFlyBackHash, true);
				}
				if (this.audioSource != null && this.getHitClipID != AudioClipID.NONE)
				{
					Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.getHitClipID, this.audioSource, 0.05f);
				}
				// Example at CurHP 0 with a slide hit (distance 2, height 0.5, duration 0.4): the
				// knockback gets distance 5, height 1 and duration 0.5. The next line then stores
				// max(0.4, 0.75) = 0.75, so the state ends 0.25 s after the movement.
				this.navmeshMovement.DoKnockBack(this.currentHitDirection, (this.enemy.CurHP > 0) ? this.currentHitDist : Mathf.Max(this.currentHitDist, this.deathHitDist), (this.enemy.CurHP > 0) ? this.currentHitHeight : Mathf.Max(this.currentHitHeight, this.deathHitHeight), (this.enemy.CurHP > 0) ? this.currentHitDuration : Mathf.Max(this.currentHitDuration, this.deathHitDuration), true, false);
				this.currentHitDuration = ((this.enemy.CurHP > 0) ? this.currentHitDuration : Mathf.Max(this.currentHitDuration, this.deathHitDuration + 0.25f));
				break;
			case EnemyHitResponse.HitResponseState.LYINGDOWN:
				this.hitCooldownFinished = true;
				// Slides back 1.5 units over 0.5 s. Obstacle avoidance stays off until GETUP
				// restarts it.
				this.navmeshMovement.DoKnockBack(-base.transform.forward, 1.5f, 0.5f, false);
				this.navmeshMovement.StopObstacleAvoidance();
				// landHash is played after a fall; lieDownHash is played when lyingDown is already
				// set.
				if (!this.lyingDown)
				{
					this.animations.PlayAnim(this.landHash);
				}
				else
				{
					this.animations.PlayAnim(this.lieDownHash);
				}
				if (this.audioSource != null && this.bodyDropClipID != AudioClipID.NONE)
				{
					Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.bodyDropClipID, this.audioSource, 0.05f);
				}
				break;
			case EnemyHitResponse.HitResponseState.GETUP:
				this.navmeshMovement.StartObstacleAvoidance();
				this.hitCooldownFinished = true;
				this.animations.PlayAnim(this.getUpHash);
				break;
			}
		}

		public void UpdateHitResponse()
		{
			// The stale check runs before marking, so a hit staged before this update survives it
			// and is dropped on the next one.
			if (this.hitIsStale)
			{
				this.CancelHit();
			}
			if (this.hitToRespondTo && !this.hitIsStale)
			{
				this.hitIsStale = true;
			}
			switch (this.responseState)
			{
			case EnemyHitResponse.HitResponseState.KNOCKBACK:
				// After 0.35 s further hits may interrupt. When the duration ends, a standing
				// enemy returns to NONE, and a lying one waits 0.5 s more and then gets up.
				if (this.stateTime > 0.35f)
				{
					this.hitCooldownFinished = true;
				}
				if (this.stateTime > this.currentHitDuration)
				{
					if (this.lyingDown && this.stateTime > this.currentHitDuration + 0.5f)
					{
						this.SetState(EnemyHitResponse.HitResponseState.GETUP);
						return;
					}
					if (!this.lyingDown)
					{
						this.SetState(EnemyHitResponse.HitResponseState.NONE);
					}
				}
				break;
			case EnemyHitResponse.HitResponseState.KNOCKDOWN:
				// The fall angle is refreshed every update. The state ends when its duration
				// passes or when the navmesh movement stops responding to the hit, whichever comes
				// first.
				this.FallAnimation();
				if (this.stateTime > 1f)
				{
					this.hitCooldownFinished = true;
				}
				if (this.stateTime > this.currentHitDuration || !this.navmeshMovement.RespondingToHit())
				{
					this.SetState(EnemyHitResponse.HitResponseState.LYINGDOWN);
				}
				break;
			case EnemyHitResponse.HitResponseState.LYINGDOWN:
				if (this.stateTime > 0.2f)
				{
					this.lyingDown = true;
				}
				if (this.stateTime > 0.5f)
				{
					// Example: CurHP 0 with stayDownOnDeath true never reaches GETUP, so the enemy
					// stays in LYINGDOWN with lyingDown set.
					if ((!this.stayDownOnDeath && !this.singleStayDown) || this.enemy.CurHP > 0)
					{
						this.SetState(EnemyHitResponse.HitResponseState.GETUP);
					}
				}
				break;
			case EnemyHitResponse.HitResponseState.GETUP:
				// Contacts are accepted again after 0.3 s, before the get-up clip ends at
				// getUpDuration.
				if (this.stateTime > 0.3f)
				{
					this.lyingDown = false;
				}
				if (this.stateTime > this.getUpDuration)
				{
					this.SetState(EnemyHitResponse.HitResponseState.NONE);
				}
				break;
			}
			this.stateTime += Core.dt;
		}

		/// <summary>
		/// Leaving KNOCKBACK or KNOCKDOWN, even to start another one, resumes movement knockback
		/// and ends the cooldown.
		/// </summary>
		private void ExitState(EnemyHitResponse.HitResponseState exitingState)
		{
			EnemyHitResponse.HitResponseState hitResponseState = exitingState;
			if (hitResponseState == EnemyHitResponse.HitResponseState.KNOCKBACK || hitResponseState == EnemyHitResponse.HitResponseState.KNOCKDOWN)
			{
				this.navmeshMovement.ResumeKnockBack();
				this.hitCooldownFinished = true;
			}
		}

		private void FallAnimation()
		{
			this.animations.SetFloatParameter(this.fallAngleHash, this.navmeshMovement.GetFallAngle());
		}

		/// <summary>
		/// Stages a hit from code without a collider. incomingHitPosition and incomingHitDir keep
		/// their values from the last contact.
		/// </summary>
		public void ManualDamage(EnemyHitResponse.HitType type, Vector3 dir, float dist, float dur, float height, int damage)
		{
			this.incomingHitDirection = dir;
			this.incomingHitDist = dist;
			this.incomingHitHeight = height;
			this.incomingHitDuration = dur;
			this.incomingHitDamage = damage;
			this.incomingHitType = type;
			this.hitToRespondTo = true;
			this.hitIsStale = false;
		}

		/// <summary>
		/// Runs on every physics step while overlapping, so a held contact keeps restaging its hit.
		/// The type and cooldown test at the end limits how often it registers.
		/// </summary>
		public void OnTriggerStay(Collider other)
		{
			if (!this.activated || this.lyingDown)
			{
				return;
			}
			// Layer 18 contacts count only if they belong to this enemy's player.
			if (other.gameObject.layer == 18)
			{
				if (other.gameObject.GetComponentInParent<Player>() != this.player)
				{
					return;
				}
				this.lastHitCollider = other;
				// |sideOnFactor| is the sine of the angle between the player's facing and -DirToPlayer, so
				// 0 when head-on and 1 when perpendicular.
				float sideOnFactor = Vector3.Dot(Vector3.Cross(this.player.tf.forward, -this.positioningInfo.DirToPlayer.normalized), Vector3.up);
				Vector3 playerToEnemy = this.enemy.tf.position - this.player.tf.position;
				playerToEnemy.y = 0f;
				Vector3 playerVelocity = this.player.GetPracticalVelocity();
				playerVelocity.y = 0f;
				// The push follows the player's flat velocity and bends toward the player-to-enemy
				// line by at most 25%: fully side-on gives Lerp(velocity, line, 0.25).
				this.incomingHitDirection = Vector3.Lerp(playerVelocity.normalized, playerToEnemy.normalized, Mathf.Abs(sideOnFactor) * 0.25f);
				this.incomingHitDist = 0f;
				this.incomingHitPosition = other.transform.position - other.transform.right * 0.5f;
				// Defaults apply when no ability branch below matches.
				this.incomingHitType = EnemyHitResponse.HitType.NONE;
				this.incomingHitDamage = 1;
				// Ground tricks, grinds, and air tricks or air dashes against a grounded enemy all
				// count as ground-trick hits.
				if (this.player.ability == this.player.groundTrickAbility || this.player.ability == this.player.grindAbility || ((this.player.ability == this.player.airTrickAbility || this.player.ability == this.player.airDashAbility) && !this.navmeshMovement.AirBorne()))
				{
					if (this.player.ability == this.player.groundTrickAbility)
					{
						this.incomingHitDir = this.player.groundTrickAbility.CurTrickDir;
						this.player.groundTrickAbility.HitEnemy();
					}
					// The duration is 1 s if the enemy is already flying back or dropping,
					// otherwise 0.6 s. Distance is player speed times duration, so 10 units/s
					// gives 6.
					this.incomingHitDuration = ((this.navmeshMovement.CurrentMovementState != EnemyNavmeshMovement.MovementState.FLY_BACK && this.navmeshMovement.CurrentMovementState != EnemyNavmeshMovement.MovementState.DROP_DOWN) ? 0.6f : 1f);
					this.incomingHitDist = this.player.GetPracticalVelocity().magnitude * this.incomingHitDuration;
					this.incomingHitHeight = 0f;
					this.incomingHitType = EnemyHitResponse.HitType.PLAYER_GROUNDTRICK;
					this.incomingHitDamage = 1;
				}
				if ((this.player.ability == this.player.airTrickAbility || this.player.ability == this.player.airDashAbility) && this.navmeshMovement.AirBorne())
				{
					this.incomingHitDuration = this.airTrickHitDuration;
					this.incomingHitHeight = this.positioningInfo.DiffToPlayer.y + this.airTrickHitHeight;
					// Example: maxMoveSpeed 10 and duration 1.5 give 15. A -DiffToPlayer
					// projection of 3 on the player's forward takes off 3 − 1 = 2, leaving 13.
					this.incomingHitDist = this.player.maxMoveSpeed * 1f * this.incomingHitDuration - Mathf.Max(Vector3.Dot(-this.positioningInfo.DiffToPlayer, this.player.forward) - 1f, 0f);
					this.incomingHitType = EnemyHitResponse.HitType.PLAYER_AIRTRICK;
					this.incomingHitDamage = this.airTrickHitDamage;
				}
				else if (this.player.ability == this.player.specialAirAbility)
				{
					this.incomingHitType = EnemyHitResponse.HitType.PLAYER_SPECIALAIR;
					this.player.specialAirAbility.HitEnemy();
					this.incomingHitDuration = this.specialAirHitDuration;
					this.incomingHitHeight = this.specialAirHitHeight;
					this.incomingHitDamage = this.specialAirHitDamage;
					// The clamp adds 1 − distance only when the enemy is closer than 1 unit, for
					// example +0.6 at 0.4.
					this.incomingHitDist = Vector3.ProjectOnPlane(this.player.GetPracticalVelocity(), Vector3.up).magnitude * this.incomingHitDuration + Mathf.Clamp(1f - playerToEnemy.magnitude, 0f, 3.40282347E+38f);
				}
				else if (this.player.boosting)
				{
					// Boost hits use fixed height 3.5, duration 0.9 and damage 3.
					this.incomingHitType = EnemyHitResponse.HitType.PLAYER_BOOST;
					this.incomingHitHeight = 3.5f;
					this.incomingHitDuration = 0.9f;
					this.incomingHitDist = this.player.GetPracticalVelocity().magnitude * 1f * this.incomingHitDuration + Mathf.Clamp(1f - playerToEnemy.magnitude, 0f, 3.40282347E+38f);
					this.incomingHitDamage = 3;
				}
				else if (this.player.ability == this.player.slideAbility && !this.navmeshMovement.AirBorne())
				{
					this.incomingHitType = EnemyHitResponse.HitType.PLAYER_SLIDE;
					this.incomingHitDamage = 1;
					// Height is 0 only during an airborne knockdown that isn't lying yet;
					// otherwise it is 0.5.
					this.incomingHitHeight = ((this.responseState != EnemyHitResponse.HitResponseState.KNOCKDOWN || this.lyingDown) ? 0.5f : 0f);
					this.incomingHitDuration = 0.4f;
					this.incomingHitDist = this.player.GetPracticalVelocity().magnitude * 1.3f * this.incomingHitDuration + Mathf.Clamp(1f - playerToEnemy.magnitude, 0f, 3.40282347E+38f);
					this.incomingHitDamage = 1;
				}
				// Adds 2 − distance when within 2 units, so an enemy 0.5 away gains 1.5. This
				// stacks with the under-1-unit term above.
				float closeRangeBonus = Mathf.Abs(Mathf.Clamp(playerToEnemy.magnitude - 2f, -100f, 0f));
				this.incomingHitDist += closeRangeBonus;
				// Re-registers only when the type differs from the committed hit, when a different
				// air trick is running, or when the cooldown is over. This stops a held contact
				// from hitting every step.
				if (this.currentHitType != this.incomingHitType || (this.currentHitType == EnemyHitResponse.HitType.PLAYER_AIRTRICK && this.player.airTrickAbility.curTrick != this.lastAirTrick) || this.hitCooldownFinished)
				{
					this.hitToRespondTo = true;
					this.hitIsStale = false;
					if (this.currentHitType == EnemyHitResponse.HitType.PLAYER_AIRTRICK)
					{
						this.lastAirTrick = this.player.airTrickAbility.curTrick;
					}
					if (this.currentHitType == EnemyHitResponse.HitType.PLAYER_GROUNDTRICK)
					{
						this.lastGroundTrick = this.player.groundTrickAbility.curTrick;
					}
					this.hitHistory.Add(this.incomingHitType);
				}
			}
			else if (other.gameObject.layer == 20)
			{
				// Layer 20 contacts count only from a tank walker. They push the enemy away from
				// that collider with fixed values and the EXPLOSION type, which skips the player
				// hit effect in RespondToHit.
				BasicEnemy contactEnemy = other.transform.parent.GetComponent<BasicEnemy>();
				if (contactEnemy != null && contactEnemy.EnemyType == EnemyType.TANKWALKER)
				{
					this.lastHitCollider = other;
					Vector3 pushDirection = this.enemy.tf.position - other.transform.position;
					pushDirection.y = 0f;
					this.incomingHitDirection = pushDirection;
					this.incomingHitDist = 5f;
					this.incomingHitHeight = 3f;
					this.incomingHitDuration = 2f;
					this.incomingHitDamage = 1;
					this.incomingHitType = EnemyHitResponse.HitType.EXPLOSION;
					this.hitToRespondTo = true;
					this.hitIsStale = false;
				}
			}
			else if (other.gameObject.layer == 30)
			{
				// Spray applies once per Activate and only from this player's spray hitbox. The
				// return stops the same contact from also triggering the auto-aim check.
				if (this.canBeSprayed && !this.hasBeenSprayed && this.player.sprayHitbox == other.gameObject && (this.currentHitType != EnemyHitResponse.HitType.SPRAY || this.hitCooldownFinished))
				{
					this.lastHitCollider = other;
					Vector3 pushDirection = this.enemy.tf.position - other.transform.position;
					pushDirection.y = 0f;
					this.incomingHitDirection = pushDirection;
					this.incomingHitDist = 0.001f;
					this.incomingHitHeight = 0f;
					this.incomingHitDuration = this.sprayedHitDuration;
					this.incomingHitDamage = 0;
					this.incomingHitType = EnemyHitResponse.HitType.SPRAY;
					this.hitToRespondTo = true;
					this.hitIsStale = false;
					return;
				}
				// Any other layer-30 contact that is the player's autoAimCheck object only
				// triggers CheckAutoAim.
				if (this.player.autoAimCheck == other.gameObject)
				{
					this.enemy.CheckAutoAim();
					return;
				}
			}
		}
	}
}
