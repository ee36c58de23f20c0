/*
 * Spreads a graffiti finisher to other on-screen enemies. Init sets the linked enemy, which is
 * always excluded. When Finish gets STARTED, it collects each other SWAT_POLICE or SHIELDCOP enemy
 * that is on screen and still has active spots, and switches their spots off. On PAINTING_COMPLETE
 * it paints each collected enemy's first spot with the finisher's top art and deals 10 damage to
 * it. CANCEL only empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class UpdateGraffitiOnOtherJuggledEnemies : MonoBehaviour
    {
        private List<BasicEnemy> targetedEnemies = new List<BasicEnemy>();
        private BasicEnemy linkedEnemy;

        public void Init(BasicEnemy enemy)
        {
            linkedEnemy = enemy;
        }

        // ReSharper disable once UnusedMember.Global
        public void Finish(GraffitiSpotFinisher gSpotFinisher, GraffitiState result)
        {
            if (result == GraffitiState.STARTED)
            {
                for (int i = 0; i < WorldHandler.instance.subscribedEnemies.Count; i++)
                {
                    // Enemies of these types must carry an EnemyGraffitiSpotDamager, since it is
                    // fetched without null checks.
                    if (WorldHandler.instance.subscribedEnemies[i].EnemyType == EnemyType.SWAT_POLICE
                        || WorldHandler.instance.subscribedEnemies[i].EnemyType == EnemyType.SHIELDCOP)
                    {
                        //Ignore linked Enemy
                        if (WorldHandler.instance.subscribedEnemies[i] == linkedEnemy) continue;

                        //Ignore other Enemies which already finished their Graffiti
                        if (WorldHandler.instance.subscribedEnemies[i].GetComponent<EnemyGraffitiSpotDamager>().SpotsActive == false) continue;

                        // Targets are fixed when painting starts, so enemies that come on screen
                        // later are not included.
                        if (WorldHandler.instance.IsReallyInScreen(WorldHandler.instance.subscribedEnemies[i].tf.position) == true)
                        {
                            targetedEnemies.Add(WorldHandler.instance.subscribedEnemies[i]);
                            WorldHandler.instance.subscribedEnemies[i].GetComponent<EnemyGraffitiSpotDamager>().SetGraffitiSpotsActive(false);
                        }
                    }
                }
            }

            //if finished
            if (result == GraffitiState.PAINTING_COMPLETE)
            {
                if (targetedEnemies.Count > 0)
                {
                    for (int i = 0; i < targetedEnemies.Count; i++)
                    {
                        //1. Paint the Spots
                        targetedEnemies[i].GetComponent<EnemyGraffitiSpotDamager>().GSpots[0].Paint(Crew.PLAYERS, gSpotFinisher.topGraffitiArt, null);

                        //2. Juggle them
                        targetedEnemies[i].ReceiveDamage(10);
                    }

                    // Clearing the list lets the next STARTED build a fresh set.
                    targetedEnemies.Clear();
                }
            }

            if (result == GraffitiState.CANCEL)
            {
                // A cancel drops the collected enemies, but their spots stay switched off by this
                // code.
                targetedEnemies.Clear();
            }
        }
    }
}
