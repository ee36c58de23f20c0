/*
 * Runs an enemy's melee attack as a timed state machine that moves from NONE through PRE_ATTACK,
 * ATTACK and RECOVER and back to NONE. Init hides the hitboxes, stores the positioning data and
 * subscribes UpdateWeapon to the enemy's OnUpdateActive event, so it must run before the weapon
 * can tick. Attack starts a windup only when CanAttack holds, and each UpdateWeapon call counts
 * the current phase's timer down by Core.dt and advances the phase. Hitboxes are on only during
 * ATTACK, and CancelAttack and SetHitLanded can switch them off early.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Reptile
{
	public class EnemyMeleeWeapon : MonoBehaviour
	{
		public EnemyMeleeWeapon.AttackState State
		{
			get
			{
				return this.state;
			}
		}

		public bool CanAttack
		{
			get
			{
				// All three conditions are needed: the weapon is idle, the cooldown started on
				// entering NONE has run out, and the weapon is equipped.
				return this.state == EnemyMeleeWeapon.AttackState.NONE && this.timebetweenAttacks <= 0f && this.equipped;
			}
		}

		public bool Attacking
		{
			get
			{
				return this.state == EnemyMeleeWeapon.AttackState.PRE_ATTACK || this.state == EnemyMeleeWeapon.AttackState.ATTACK || this.state == EnemyMeleeWeapon.AttackState.RECOVER;
			}
		}

		public bool HitLanded
		{
			get
			{
				return this.hitLanded;
			}
		}

		public bool Equipped
		{
			get
			{
				return this.equipped;
			}
		}

		public float MaxAttackRange
		{
			get
			{
				return this.maxAttackRange;
			}
		}

		public float MinAttackRange
		{
			get
			{
				return this.minAttackRange;
			}
		}

		public float DesiredAttackRange
		{
			get
			{
				// The midpoint of the attack band; for example, min 2 and max 4 give 3.
				return (this.minAttackRange + this.maxAttackRange) / 2f;
			}
		}

		public GameObject VisualRoot
		{
			get
			{
				return this.visualRoot;
			}
		}

		public void Init(BasicEnemy enemy, EnemyPositioningInfo positioning)
		{
			this.audioManager = Core.Instance.AudioManager;
			// The main hitbox must be assigned, but null entries in additionalHitBoxes are skipped
			// here and in the other hitbox loops.
			this.hitbox.SetActive(false);
			for (int i = 0; i < this.additionalHitBoxes.Length; i++)
			{
				if (this.additionalHitBoxes[i] != null)
				{
					this.additionalHitBoxes[i].SetActive(false);
				}
			}
			this.positioningInfo = positioning;
			// After this, the weapon only advances while the enemy raises OnUpdateActive.
			enemy.OnUpdateActive.AddListener(new UnityAction(this.UpdateWeapon));
		}

		public void Equip(bool equip)
		{
			// Unequipping does not stop an attack already running; it only blocks new ones through
			// CanAttack.
			this.equipped = equip;
			if (this.visualRoot != null)
			{
				this.visualRoot.SetActive(equip);
			}
		}

		private void SetState(EnemyMeleeWeapon.AttackState newState)
		{
			// The old state is exited first, so leaving ATTACK turns the hitboxes off before the
			// new phase is set up.
			this.ExitState(this.state);
			this.state = newState;
			// The swing sound plays when ATTACK begins, not at the start of the windup.
			if (this.state == EnemyMeleeWeapon.AttackState.ATTACK && this.audioSource != null && this.attackAudioClipID != AudioClipID.NONE)
			{
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.attackAudioClipID, this.audioSource, 0f);
			}
			switch (this.state)
			{
			case EnemyMeleeWeapon.AttackState.NONE:
				// Every return to NONE restarts the cooldown, whether the attack finished or was
				// cancelled; with an attackInterval of 1.5 the weapon waits 1.5 seconds before
				// CanAttack is true.
				this.timebetweenAttacks = this.attackInterval;
				this.attackCancelled = false;
				break;
			case EnemyMeleeWeapon.AttackState.PRE_ATTACK:
				this.remainingPreAttackDuration = this.preAttackDuration;
				break;
			case EnemyMeleeWeapon.AttackState.ATTACK:
				this.ToggleHitboxes(true);
				this.remainingAttackDuration = this.attackDuration;
				break;
			case EnemyMeleeWeapon.AttackState.RECOVER:
				this.remainingRecoverDuration = this.attackRecovery;
				break;
			}
		}

		public void UpdateWeapon()
		{
			switch (this.state)
			{
			case EnemyMeleeWeapon.AttackState.NONE:
				// Timers are only decremented while positive and can overshoot below zero, which
				// is why the expiry checks use <= 0.
				if (this.timebetweenAttacks > 0f)
				{
					this.timebetweenAttacks -= Core.dt;
				}
				break;
			case EnemyMeleeWeapon.AttackState.PRE_ATTACK:
				if (this.remainingPreAttackDuration > 0f)
				{
					this.remainingPreAttackDuration -= Core.dt;
				}
				// The cancel check comes before the expiry check, so a cancelled attack jumps
				// straight to NONE and skips RECOVER.
				if (this.attackCancelled)
				{
					this.SetState(EnemyMeleeWeapon.AttackState.NONE);
					return;
				}
				// With an attackDuration of 0.25 and a dt of 0.1, ATTACK counts down to 0.15, 0.05
				// and then -0.05, moving to RECOVER on the third tick.
				if (this.remainingPreAttackDuration <= 0f)
				{
					this.SetState(EnemyMeleeWeapon.AttackState.ATTACK);
				}
				break;
			case EnemyMeleeWeapon.AttackState.ATTACK:
				if (this.remainingAttackDuration > 0f)
				{
					this.remainingAttackDuration -= Core.dt;
				}
				if (this.attackCancelled)
				{
					this.SetState(EnemyMeleeWeapon.AttackState.NONE);
					return;
				}
				if (this.remainingAttackDuration <= 0f)
				{
					this.SetState(EnemyMeleeWeapon.AttackState.RECOVER);
				}
				break;
			case EnemyMeleeWeapon.AttackState.RECOVER:
				if (this.remainingRecoverDuration > 0f)
				{
					this.remainingRecoverDuration -= Core.dt;
				}
				if (this.attackCancelled)
				{
					this.SetState(EnemyMeleeWeapon.AttackState.NONE);
					return;
				}
				if (this.remainingRecoverDuration <= 0f)
				{
					this.SetState(EnemyMeleeWeapon.AttackState.NONE);
				}
				break;
			}
			// Mirrors the CanAttack property as it stands after this tick.
			this.canAttack = (this.state == EnemyMeleeWeapon.AttackState.NONE && this.timebetweenAttacks <= 0f && this.equipped);
		}

		private void ExitState(EnemyMeleeWeapon.AttackState exitState)
		{
			// HitLanded is cleared only when RECOVER is left, so it stays true through recovery.
			if (exitState == EnemyMeleeWeapon.AttackState.ATTACK)
			{
				this.ToggleHitboxes(false);
				return;
			}
			if (exitState == EnemyMeleeWeapon.AttackState.RECOVER)
			{
				this.hitLanded = false;
			}
		}

		private void ToggleHitboxes(bool targetState)
		{
			this.hitbox.SetActive(targetState);
			for (int i = 0; i < this.additionalHitBoxes.Length; i++)
			{
				if (this.additionalHitBoxes[i] != null)
				{
					this.additionalHitBoxes[i].SetActive(targetState);
				}
			}
		}

		public void Attack()
		{
			// A request made while busy, cooling down or unequipped is silently ignored.
			if (!this.CanAttack)
			{
				return;
			}
			this.SetState(EnemyMeleeWeapon.AttackState.PRE_ATTACK);
		}

		public void CancelAttack()
		{
			// The hitboxes go off at once, but the state only returns to NONE on the next
			// UpdateWeapon call.
			if (this.state != EnemyMeleeWeapon.AttackState.NONE)
			{
				this.attackCancelled = true;
				this.hitLanded = false;
				this.ToggleHitboxes(false);
			}
		}

		public bool IsInRangeFlat()
		{
			// Squared distances avoid a square root, and the strict comparisons leave a distance
			// exactly at min or max out of range.
			return this.positioningInfo.SqrFlatDistToPlayer < this.MaxAttackRange * this.MaxAttackRange && this.positioningInfo.SqrFlatDistToPlayer > this.MinAttackRange * this.MinAttackRange;
		}

		public bool IsInRange()
		{
			// Same band check as IsInRangeFlat, but based on SqrDistToPlayer.
			return this.positioningInfo.SqrDistToPlayer < this.MaxAttackRange * this.MaxAttackRange && this.positioningInfo.SqrDistToPlayer > this.MinAttackRange * this.MinAttackRange;
		}

		public void SetHitLanded()
		{
			// Landing a hit turns all hitboxes off straight away; they come back on only the next
			// time ATTACK is entered.
			if (this.audioSource != null && this.attackLandedAudioClipID != AudioClipID.NONE)
			{
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.attackLandedAudioClipID, this.audioSource, 0f);
			}
			this.hitLanded = true;
			this.hitbox.SetActive(false);
			for (int i = 0; i < this.additionalHitBoxes.Length; i++)
			{
				if (this.additionalHitBoxes[i] != null)
				{
					this.additionalHitBoxes[i].SetActive(false);
				}
			}
		}

		[SerializeField]
		private string weaponName;

		[SerializeField]
		private float attackInterval;

		[SerializeField]
		private float preAttackDuration;

		[SerializeField]
		private float attackDuration;

		[SerializeField]
		private float attackRecovery;

		[SerializeField]
		public GameObject hitbox;

		[SerializeField]
		public GameObject[] additionalHitBoxes;

		[SerializeField]
		private GameObject visualRoot;

		[SerializeField]
		private float minAttackRange;

		[SerializeField]
		private float maxAttackRange;

		[SerializeField]
		private AudioSource audioSource;

		[SerializeField]
		[AudioClipFilter("collectionID")]
		private AudioClipID attackAudioClipID = AudioClipID.NONE;

		[SerializeField]
		[AudioClipFilter("collectionID")]
		private AudioClipID attackLandedAudioClipID = AudioClipID.NONE;

		protected const SfxCollectionID collectionID = SfxCollectionID.CombatSfx;

		private bool canAttack;

		private float timebetweenAttacks;

		private float remainingPreAttackDuration;

		private float remainingAttackDuration;

		private float remainingRecoverDuration;

		private bool hitLanded;

		private bool equipped;

		private AudioManager audioManager;

		private EnemyPositioningInfo positioningInfo;

		private bool attackCancelled;

		/// <summary>
		/// The weapon starts idle with a cooldown of zero, so once equipped it can attack right
		/// away.
		/// </summary>
		private EnemyMeleeWeapon.AttackState state = EnemyMeleeWeapon.AttackState.NONE;

		public enum AttackState
		{
			PRE_ATTACK,
			ATTACK,
			RECOVER,
			NONE
		}
	}
}
