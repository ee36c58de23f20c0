/*
 * Drives an enemy gun with a shot interval, a clip and a reload timer, all counted down by
 * UpdateFirearm on the enemy's active update. Shoot fires only when the last update allowed it. It
 * spawns a pooled bullet and optional muzzle flash, plays sounds, then starts either the interval
 * or a reload. Range checks compare squared distances from the shared EnemyPositioningInfo against
 * the min and max attack ranges. Init must run before Shoot so the pool entries, audio manager and
 * positioning exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	public class EnemyFirearm : MonoBehaviour
	{
		public float FireInterval
		{
			get
			{
				return this.fireInterval;
			}
		}

		public float ReloadDuration
		{
			get
			{
				return this.reloadDuration;
			}
		}

		public int ClipSize
		{
			get
			{
				return this.clipSize;
			}
			set
			{
				this.clipSize = value;
			}
		}

		public bool CanShoot
		{
			get
			{
				return this.canShoot;
			}
		}

		public bool Reloading
		{
			get
			{
				return this.reloadTime > 0f;
			}
		}

		public float TimeReloading
		{
			get
			{
				// Measures time since the reload started; once the timer has gone below zero, this
				// exceeds reloadDuration.
				return this.reloadDuration - this.reloadTime;
			}
		}

		public float RemainingTimeBetweenShots
		{
			get
			{
				return this.timeBetweenshots;
			}
		}

		public Transform Muzzle
		{
			get
			{
				return this.muzzle;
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
				return this.desiredAttackRange;
			}
		}

		public bool Equipped
		{
			get
			{
				return this.equipped;
			}
		}

		public GameObject VisualRoot
		{
			get
			{
				return this.visualRoot;
			}
		}

		public int ShotsFired
		{
			get
			{
				return this.shotsFired;
			}
		}

		/// <summary>
		/// Pool entries are built only once, so a repeat Init keeps the existing ones. The muzzle
		/// flash entry exists only when a prefab is set.
		/// </summary>
		public void Init(BasicEnemy enemy, EnemyPositioningInfo positioning)
		{
			this.enemy = enemy;
			enemy.OnUpdateActive.AddListener(new UnityAction(this.UpdateFirearm));
			this.audioManager = Core.Instance.AudioManager;
			if (this.bullet == null)
			{
				this.bullet = new PoolableObjectToName(this.bulletPrefab, this.bulletPrefab.name);
			}
			if (this.muzzleFlashPrefab != null && this.muzzleFlash == null)
			{
				this.muzzleFlash = new PoolableObjectToName(this.muzzleFlashPrefab, this.muzzleFlashPrefab.name);
			}
			this.positioningInfo = positioning;
		}

		public void Equip(bool equip)
		{
			this.equipped = equip;
			if (this.visualRoot != null)
			{
				this.visualRoot.SetActive(equip);
			}
		}

		/// <summary>
		/// Timers may overshoot below zero by up to one dt. canShoot is recomputed only here, so
		/// after a shot another shot needs an update in between. For example, a 0.2 second interval
		/// at a dt of 0.016 takes 13 updates.
		/// </summary>
		public virtual void UpdateFirearm()
		{
			if (this.reloadTime > 0f)
			{
				this.reloadTime -= Core.dt;
			}
			if (this.timeBetweenshots > 0f)
			{
				this.timeBetweenshots -= Core.dt;
			}
			this.canShoot = (this.reloadTime <= 0f && this.timeBetweenshots <= 0f && this.equipped);
		}

		public virtual void Shoot(Vector3 shootDirection, float spread = 0f)
		{
			this.Shoot(this.muzzle.position, shootDirection, spread);
		}

		/// <summary>
		/// A shot at the target when there is one, else along shootDirection.
		/// </summary>
		public void Shoot(Vector3 startPosition, Vector3 shootDirection, float spread, Transform target)
		{
			// The vector to the target is not normalized; LookRotation only uses its direction.
			this.Shoot(startPosition, target != null ? target.position - startPosition : shootDirection, spread);
		}

		/// <summary>
		/// Silently does nothing until UpdateFirearm has set canShoot.
		/// </summary>
		public virtual void Shoot(Vector3 startPosition, Vector3 shootDirection, float spread = 0f)
		{
			if (!this.canShoot)
			{
				return;
			}
			if (this.muzzleFlashPrefab != null)
			{
				this.GetPoolableFromPoolOrInstantiate(this.muzzleFlash).InitPoolable(this.muzzle.position, this.muzzle.rotation);
			}
			// The bullet faces along shootDirection and is then turned by the spread angles, in
			// degrees, from GetSpread.
			this.GetPoolableFromPoolOrInstantiate(this.bullet).InitPoolable(startPosition, Quaternion.LookRotation(shootDirection) * Quaternion.Euler(this.GetSpread(spread)));
			if (this.audioSourceGunFire != null && this.gunfireAudioClipID != AudioClipID.NONE)
			{
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.gunfireAudioClipID, this.audioSourceGunFire, 0.05f);
			}
			// With clipSize 3, shots one and two start the interval. The third shot starts a
			// reload and resets the count. A clipSize of 0 or 1 reloads after every shot.
			this.shotsFired++;
			this.canShoot = false;
			if (this.shotsFired < this.clipSize)
			{
				this.timeBetweenshots = this.fireInterval;
				return;
			}
			if (this.audioSourceReload != null && this.reloadAudioClipID != AudioClipID.NONE)
			{
				this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.reloadAudioClipID, this.audioSourceReload, 0f);
			}
			this.reloadTime = this.reloadDuration;
			this.shotsFired = 0;
		}

		/// <summary>
		/// Starts a full reload without the reload sound and without touching canShoot.
		/// </summary>
		public void ReloadManual()
		{
			this.shotsFired = 0;
			this.reloadTime = this.reloadDuration;
		}

		/// <summary>
		/// Compares squared distances to avoid a square root, and both bounds are exclusive. With
		/// min 2 and max 10, the squared flat distance must lie strictly between 4 and 100.
		/// </summary>
		public bool IsInRangeFlat()
		{
			return this.positioningInfo.SqrFlatDistToPlayer < this.MaxAttackRange * this.MaxAttackRange && this.positioningInfo.SqrFlatDistToPlayer > this.MinAttackRange * this.MinAttackRange;
		}

		/// <summary>
		/// Same test using full 3D distance instead of flat distance.
		/// </summary>
		public bool IsInRange()
		{
			return this.positioningInfo.SqrDistToPlayer < this.MaxAttackRange * this.MaxAttackRange && this.positioningInfo.SqrDistToPlayer > this.MinAttackRange * this.MinAttackRange;
		}

		public void SetMuzzle(Transform newMuzzle)
		{
			this.muzzle = newMuzzle;
		}

		/// <summary>
		/// The offset is time-driven, not random, with each axis within the scale in either
		/// direction. Mathf.Lerp clamps spread to 0..1, so with min 0, max 10 and spread 0.5, each
		/// axis is at most 5 degrees.
		/// </summary>
		protected Vector3 GetSpread(float spread)
		{
			float d = Mathf.Lerp(this.minSpread, this.maxSpread, spread);
			return new Vector3(Mathf.Sin(Time.time * 2f), Mathf.Cos(Time.time * 2f), Mathf.Sin(Time.time * 2f)) * d;
		}

		/// <summary>
		/// Searches linearly for the first pooled object with the entry's name. If none is found,
		/// it instantiates the prefab, which must carry an IPoolable component. It then tags the
		/// object with the name and adds it to the shared list.
		/// </summary>
		protected IPoolable GetPoolableFromPoolOrInstantiate(PoolableObjectToName poolableObject)
		{
			IPoolable poolable = null;
			for (int i = 0; i < this.poolables.Count; i++)
			{
				if (this.poolables[i].PoolableName == poolableObject.name && this.poolables[i].State == PoolableState.Pooled)
				{
					poolable = this.poolables[i];
					return poolable;
				}
			}
			if (poolable == null)
			{
				poolable = UnityEngine.Object.Instantiate<GameObject>(poolableObject.obj).GetComponent<IPoolable>();
				poolable.PoolableName = poolableObject.name;
				this.poolables.Add(poolable);
			}
			return poolable;
		}

		[SerializeField]
		private string weaponName;

		[SerializeField]
		protected float fireInterval;

		[SerializeField]
		protected float reloadDuration;

		[SerializeField]
		protected int clipSize;

		[SerializeField]
		protected float minSpread;

		[SerializeField]
		protected float maxSpread;

		[SerializeField]
		protected float minAttackRange;

		[SerializeField]
		protected float desiredAttackRange;

		[SerializeField]
		protected float maxAttackRange;

		[SerializeField]
		protected GameObject bulletPrefab;

		[SerializeField]
		protected GameObject muzzleFlashPrefab;

		[SerializeField]
		protected GameObject visualRoot;

		[SerializeField]
		protected Transform muzzle;

		[SerializeField]
		protected AudioSource audioSourceGunFire;

		[SerializeField]
		[AudioClipFilter("collectionID")]
		protected AudioClipID gunfireAudioClipID = AudioClipID.NONE;

		[SerializeField]
		protected AudioSource audioSourceReload;

		[SerializeField]
		[AudioClipFilter("collectionID")]
		protected AudioClipID reloadAudioClipID = AudioClipID.NONE;

		protected const SfxCollectionID collectionID = SfxCollectionID.CombatSfx;

		protected PoolableObjectToName bullet;

		protected PoolableObjectToName muzzleFlash;

		protected AudioManager audioManager;

		protected EnemyPositioningInfo positioningInfo;

		/// <summary>
		/// Bullets and muzzle flashes share one list and are told apart by PoolableName.
		/// </summary>
		protected List<IPoolable> poolables = new List<IPoolable>();

		protected float timeBetweenshots;

		protected float reloadTime;

		protected int shotsFired;

		protected bool canShoot = true;

		protected bool equipped = true;

		internal BasicEnemy enemy;
	}
}
