/*
 * Collects a loaded stage's objects into typed public lists for lookup, and keeps a separate list
 * of objects that need an init call. Scene objects join through the static
 * OnRegisterToSceneObjectsRegister event: RegisterAllSceneObjects raises it with this register,
 * and each handler calls the matching Register method. Stage transitions, progress objects,
 * graffiti spots, gameplay events and NPCs also go on the init list, so InitAllSceneObjects has to
 * run after registration to reach them. Dispose nulls every list.
 */
using System.Collections.Generic;
using Reptile.Phone;
using UnityEngine;

namespace Reptile
{
    public class SceneObjectsRegister
    {
        /// <summary>
        /// Holds only what RegisterSceneObject adds, whether called directly or through the five
        /// typed Register methods that forward to it; InitAllSceneObjects walks this list.
        /// </summary>
        private List<IInitializableSceneObject> sceneObjects = new List<IInitializableSceneObject>();
        public List<Player> players = new List<Player>();
        public List<GameplayEvent> gameplayEvents = new List<GameplayEvent>();
        public List<NPC> NPCs = new List<NPC>();
        public List<GraffitiSpot> grafSpots = new List<GraffitiSpot>();
        public List<ProgressObject> progressObjects = new List<ProgressObject>();
        public List<Pickup> pickups = new List<Pickup>();
        public List<PlayerSpawner> playerSpawners = new List<PlayerSpawner>();

        public List<StageTransition> stageTransitions = new List<StageTransition>();
        public List<AProgressable> progressables = new List<AProgressable>();
        public List<PlayerAIPath> paths = new List<PlayerAIPath>();
        public List<StreetLifeCluster> streetlifeClusters = new List<StreetLifeCluster>();
        public List<StageChunk> stageChunks = new List<StageChunk>();

        /// <summary>
        /// Set by Dispose so RemoveDynamicPickup can return early instead of calling Remove on a
        /// null list.
        /// </summary>
        private bool isDisposed;

        public void Dispose()
        {
            sceneObjects = null;
            players = null;
            gameplayEvents = null;
            NPCs = null;
            grafSpots = null;
            progressObjects = null;
            pickups = null;
            playerSpawners = null;
            stageTransitions = null;
            progressables = null;
            paths = null;
            streetlifeClusters = null;
            stageChunks = null;
            // Only RemoveDynamicPickup checks this flag, so the other methods must not be called
            // once Dispose has run, as their lists are now null.
            isDisposed = true;
        }
    
    
        #region handlers


        public delegate void OnRegisterToWorldHandlerDelegate(SceneObjectsRegister sceneObjectsRegister);

        public static event OnRegisterToWorldHandlerDelegate OnRegisterToSceneObjectsRegister;

        public void RegisterAllSceneObjects()
        {
            // With no subscribers the event is null, and invoking it would throw, so the call is
            // skipped.
            if (OnRegisterToSceneObjectsRegister != null)
            {
                OnRegisterToSceneObjectsRegister(this);
            }
        }

        public void RegisterStageTransition(StageTransition stageTransition)
        {
            stageTransitions.Add(stageTransition);

            // Besides its typed list, the transition also joins the init list so it gets
            // InitSceneObject later.
            RegisterSceneObject(stageTransition);
        }

        /// <summary>
        /// Spawners, pickups, progressables, paths, players, street life clusters and stage chunks
        /// are only listed here and never initialized by this register.
        /// </summary>
        public void RegisterPlayerSpawner(PlayerSpawner playerSpawner)
        {
            playerSpawners.Add(playerSpawner);
        }

        public void RegisterProgressObject(ProgressObject progressObject)
        {
            progressObjects.Add(progressObject);

            RegisterSceneObject(progressObject);
        }

        public void RegisterGraffitiSpot(GraffitiSpot graffitiSpot)
        {
            grafSpots.Add(graffitiSpot);

            RegisterSceneObject(graffitiSpot);
        }

        public void RegisterGameplayEvent(GameplayEvent gameplayEvent)
        {
            gameplayEvents.Add(gameplayEvent);

            RegisterSceneObject(gameplayEvent);
        }

        public void RegisterNPC(NPC npc)
        {
            NPCs.Add(npc);

            RegisterSceneObject(npc);
        }

        public void RegisterPickup(Pickup pickup)
        {
            pickups.Add(pickup);
        }

        public void RegisterProgressableObject(AProgressable progressable)
        {
            progressables.Add(progressable);
        }

        public void RegisterPath(PlayerAIPath path)
        {
            paths.Add(path);
        }

        public void RegisterPlayer(Player player)
        {
            players.Add(player);
        }

        public void RegisterStreetLifeCluster(StreetLifeCluster cluster)
        {
            streetlifeClusters.Add(cluster);
        }

        public void RegisterSceneObject(IInitializableSceneObject sceneObject)
        {
            sceneObjects.Add(sceneObject);
        }

        public void RegisterStageChunk(StageChunk stageChunk)
        {
            stageChunks.Add(stageChunk);
        }
        #endregion

        #region inits

        public void InitAllSceneObjects()
        {
            // Because foreach is used, an InitSceneObject call that registers another scene object
            // would change the list mid-loop and throw InvalidOperationException.
            foreach (IInitializableSceneObject sceneObject in sceneObjects)
            {
                sceneObject.InitSceneObject();
            }
        }

        #endregion

        #region remove

        public void RemoveDynamicPickup(DynamicPickup dynamicPickup)
        {
            //we're in a disposal, the collections are already null anyway
            if (isDisposed) return;
            
            // If the pickup is not in the list, Remove just returns false, so removing the same
            // pickup twice does no harm.
            pickups.Remove(dynamicPickup);
        }

        #endregion

        #region retrieve

        /// <summary>
        /// Retrieve the dreamencounter object in the current stage, if there is one.
        /// </summary>
        public DreamEncounter RetrieveDreamEncounter()
        {
            foreach (GameplayEvent gameplayEvent in gameplayEvents)
            {
                // Returns the first DreamEncounter in registration order; any later ones are never
                // returned.
                if (gameplayEvent is DreamEncounter) return gameplayEvent as DreamEncounter;
            }
            return null;
        }

        internal int GetTotalGraffitiREP()
        {
            int total = 0;
            for (int i = 0; i < grafSpots.Count; i++)
            {
                // Finisher spots add no REP: for three spots where one is a finisher, only the
                // other two spots' GraffitiSpot.GetREP values for their sizes are summed.
                if (grafSpots[i] is GraffitiSpotFinisher) continue;
                total += GraffitiSpot.GetREP(grafSpots[i].size);
            }

            return total;
        }

        #endregion
    }
}
