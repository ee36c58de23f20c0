/*
 * Spawns a numbered battle group, then starts an entry sequence. Adds come only when this object
 * has a BasicEnemy that is already in a battle, passing int.MaxValue as the cap. The sequence
 * lookup by name runs either way, and nothing plays when no object has that name.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Reptile
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class EnemySpawnReplacement : MonoBehaviour
    {
        [SerializeField] private bool requiredForCompletion = true;
        [SerializeField] private string sequence;

        public void Spawn(int spawnGroup)
        {
            BasicEnemy enemy = GetComponent<BasicEnemy>();

            if (enemy != null)
            {
                Battle battle = enemy.Battle;
                if (battle != null)
                {
                    battle.SpawnAddsFromGroup(spawnGroup, requiredForCompletion, int.MaxValue);
                }
            }

            GameObject gObj = GameObject.Find(sequence);
            if (gObj != null)
            {
                SequenceHandler.instance.StartEnteringSequence(gObj.GetComponent<PlayableDirector>());
            }
        }
    }
}
