/*
 * Tops up a battle's reinforcements while one enemy is active. Init hooks UpdateSpawning to that
 * enemy's OnUpdateActive event. Each call either looks up the enemy's battle, while none is stored
 * yet, or checks how many enemies of the spawn group's type exist. If there are fewer than
 * minAdds, it spawns adds from that group, capped at maxAdds, and starts the named entry sequence
 * when an object with that name exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Reptile
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class EnemySpawnAdds : MonoBehaviour
    {
        [SerializeField] private int spawnGroup = 1;
        [SerializeField] private bool requiredForCompletion = true;

        [SerializeField] private int minAdds = 1;
        [SerializeField] private int maxAdds = 6;

        [SerializeField] private string sequence;

        private BasicEnemy associatedEnemy;
        private Battle associatedBattle;
		
        public void Init(BasicEnemy enemy)
        {
            enemy.OnUpdateActive.AddListener(UpdateSpawning);
            associatedEnemy = enemy;
        }

        public void UpdateSpawning()
        {
            if (associatedBattle != null)
            {
                if (associatedBattle.SpawnedEmeiesOfType(associatedBattle.EnemyTypeOfSpawnGroup(spawnGroup)) < minAdds)
                {
                    associatedBattle.SpawnAddsFromGroup(spawnGroup, requiredForCompletion, maxAdds);

                    GameObject gObj = GameObject.Find(sequence);
                    if (gObj != null)
                    {
                        SequenceHandler.instance.StartEnteringSequence(gObj.GetComponent<PlayableDirector>());
                    }
                }
            }
            else
            {
                // The battle is only fetched on a call where it is still null, so adds can spawn
                // on the next call at the earliest, and never while the enemy reports no battle.
                associatedBattle = associatedEnemy.Battle;
            }
        }
    }
}
