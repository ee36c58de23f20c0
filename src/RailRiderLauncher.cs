using UnityEngine;

namespace Reptile
{
	public class RailRiderLauncher : EnemyFirearm
	{
		/// <summary>
		/// Fires RailRider projectiles that ride the grind path set by SetGrindPath. Shoot spawns
		/// the muzzle flash and the bullet from pools, then runs the same shot-timing and clip
		/// bookkeeping as other enemy firearms.
		/// </summary>
		public override void UpdateFirearm()
		{
			base.UpdateFirearm();
		}

		public void SetGrindPath(GrindPath path)
		{
			this.currentGrindPath = path;
		}

		public override void Shoot(Vector3 startPosition, Vector3 shootDirection, float spread)
		{
			if (!this.canShoot)
			{
				return;
			}
			if (this.muzzleFlashPrefab != null)
			{
				this.GetPoolableFromPoolOrInstantiate(this.muzzleFlash).InitPoolable(this.muzzle.position, this.muzzle.rotation);
			}
			IPoolable poolableFromPoolOrInstantiate = this.GetPoolableFromPoolOrInstantiate(this.bullet);
			// InitPoolable must run before Init, because Init reads the transform that
			// InitPoolable caches. The bullet pool must yield a RailRider for the cast below.
			poolableFromPoolOrInstantiate.InitPoolable(startPosition, Quaternion.LookRotation(shootDirection, Vector3.up) * Quaternion.Euler(this.GetSpread(spread)));
			(poolableFromPoolOrInstantiate as RailRider).Init(this.currentGrindPath);
			this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.gunfireAudioClipID, this.audioSourceGunFire, 0.05f);
			this.shotsFired++;
			this.canShoot = false;
			// With clipSize 3, the first two shots only wait fireInterval. The third shot starts a
			// reload and resets the count.
			if (this.shotsFired < this.clipSize)
			{
				this.timeBetweenshots = this.fireInterval;
				return;
			}
			this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, this.reloadAudioClipID, this.audioSourceReload, 0f);
			this.reloadTime = this.reloadDuration;
			this.shotsFired = 0;
		}

		private GrindPath currentGrindPath;
	}
}
