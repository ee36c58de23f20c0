/*
 * Fires pooled CuffMissileEnemy projectiles and keeps each one's transform, so ClearMissiles can
 * later send every launched missile back and strip this launcher's cuffs from the current player.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile;

public class CuffMissileLauncher : EnemyFirearm
{
	internal List<Transform> activeMissiles = new List<Transform>();

	public override void UpdateFirearm()
	{
		base.UpdateFirearm();
	}

	public override void Shoot(Vector3 startPosition, Vector3 shootDirection, float spread)
	{
		if (!canShoot)
		{
			return;
		}
		if ((bool)muzzleFlashPrefab)
		{
			GetPoolableFromPoolOrInstantiate(muzzleFlash).InitPoolable(muzzle.position, muzzle.rotation);
		}
		IPoolable poolable = GetPoolableFromPoolOrInstantiate(bullet);
		poolable.InitPoolable(startPosition, Quaternion.LookRotation(shootDirection) * Quaternion.Euler(GetSpread(spread)));
		// The pooled bullet must be a CuffMissileEnemy; any other type makes this cast throw.
		CuffMissileEnemy missile = (CuffMissileEnemy)poolable;
		missile.Init(this, muzzle);
		activeMissiles.Add(missile.transform);
		if ((bool)audioSourceGunFire && gunfireAudioClipID != AudioClipID.NONE)
		{
			audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, gunfireAudioClipID, audioSourceGunFire, 0.05f);
		}
		// Each shot clears canShoot. Below clipSize the next shot waits fireInterval, and the shot
		// that reaches clipSize starts a reload instead. For example, with clipSize 3 the third
		// shot sets reloadTime and resets the count to 0.
		shotsFired++;
		canShoot = false;
		if (shotsFired < clipSize)
		{
			timeBetweenshots = fireInterval;
			return;
		}
		if ((bool)audioSourceReload && reloadAudioClipID != AudioClipID.NONE)
		{
			audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, reloadAudioClipID, audioSourceReload, 0f);
		}
		reloadTime = reloadDuration;
		shotsFired = 0;
	}

	public void ClearMissiles()
	{
		if (activeMissiles.Count > 0)
		{
			// Missiles are set to RETURNING here but are not removed from activeMissiles.
			for (int missileIndex = activeMissiles.Count - 1; missileIndex >= 0; missileIndex--)
			{
				activeMissiles[missileIndex].GetComponent<CuffMissileEnemy>().SetState(CuffMissileEnemy.CuffMissileState.RETURNING);
			}
		}
		WorldHandler.instance.GetCurrentPlayer().RemoveAllCuffs(this);
	}
}
