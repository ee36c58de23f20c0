/*
 * Shows the cover object while no enemy is spawned or the spawned one is dormant, and hides it
 * otherwise, calling SetActive only when visibility changes.
 */
using Reptile;
using UnityEngine;

namespace Reptile {
    public class TurretSpawner : BasicEnemySpawner {
        [SerializeField] private GameObject cover = null;

        protected override void UpdateSpawner() {
            base.UpdateSpawner();
            if (spawnedEnemy != null && spawnedEnemy.BasicState != BasicEnemy.BasicEnemyState.DORMANT) {
                if (cover.activeSelf) {
                    cover.SetActive(false);
                }
            } else {
                if (!cover.activeSelf) {
                    cover.SetActive(true);
                }
            }
           
        }
    }
}
