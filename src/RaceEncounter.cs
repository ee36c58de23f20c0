/*
 * Runs a race between the player and spawned AI racers toward a finishing graffiti spot. A player
 * trigger while OPEN activates the encounter, which clears old racers and shows the spot. Entering
 * INTRO spawns and configures each racer, and entering MAIN_EVENT starts their paths and enables
 * input. Checkpoint triggers are recorded as distinct colliders, and the spot's done signal
 * chooses success or failure. Entering CLOSED removes the racers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class RaceEncounter : Encounter
    {
        /// <summary>
        /// Distinct checkpoint colliders hit in the current run. It is cleared when the main event
        /// starts, and its count is compared with checkpoints.Length.
        /// </summary>
        private List<Collider> checkpointTriggersHit = new List<Collider>();
        
        /// <summary>
        /// Makes the post-completion graffiti conversion below run only once for this instance.
        /// </summary>
        private bool setGraffitiOnCompletedEncounter = false;
        public bool mustHitAllCheckpoints = false;
        public GraffitiSpotFinisher graffitiSpot;
        public int defaultBoostChargesForAI;
        public bool playerStartOnMovestyle = true;

        public Racer[] racers;

        public override void InitSceneObject()
        {
            graffitiSpot.encounter = this;
            graffitiSpot.gameObject.SetActive(false);
            base.InitSceneObject();
        }

        public override void StartMainEvent()
        {
            checkpointTriggersHit.Clear();
            base.StartMainEvent();
            
        }
        public override void UpdateMainEvent()
        {

            base.UpdateMainEvent();
        }
        
        public override void UpdateGameplayEvent()
        {
            base.UpdateGameplayEvent();
            // After a completed, closed encounter, a spot flagged to stay visible is turned into
            // player graffiti, unless the playable crew already claims it.
            if(state == EncounterState.CLOSED && graffitiSpot.raceEncounterGraffitiThatShouldRemainVisibleAfterwards && !setGraffitiOnCompletedEncounter && CompletedEncounter())
            {
                if(!graffitiSpot.ClaimedByPlayableCrew()) 
                {
                    graffitiSpot.SetDefaultData();
                    graffitiSpot.SetToPlayerGraffiti();
                }
                setGraffitiOnCompletedEncounter = true;
            }
        }
        
        public override void EnterEncounterState(EncounterState setState)
        {
            if(setState == EncounterState.INTRO)
            {
                // The coroutine runs on the spot's own component.
                graffitiSpot.StartCoroutine(graffitiSpot.WaitForGraffitiProgressBeforeResettinAndOpening());
                player.SwitchToEquippedMovestyle(playerStartOnMovestyle, false, true, false);
                EnterEncounterStateContestants();
            }
            if(setState == EncounterState.MAIN_EVENT)
            {
                for (int i = 0; i < racers.Length; i++)
                {
                    racers[i].player.AI.StartFirstPath();
                    racers[i].player.userInputEnabled = true;
                }
            }
            if(setState == EncounterState.CLOSED)
            {
                DestroyEnemyRacers();
            }
            base.EnterEncounterState(setState);
        }
        
        void EnterEncounterStateContestants()
        {
            for (int i = 0; i < racers.Length; i++)
            {
                // Each racer's player is created here. Input stays off until MAIN_EVENT enables
                // it.
                racers[i].player = WorldHandler.instance.SetupAIPlayerAt(racers[i].spawner, racers[i].character, PlayerType.RACER_AI, racers[i].outfit, racers[i].moveStyle, racers[i].crew);
                racers[i].player.userInputEnabled = false;
                racers[i].player.SwitchToEquippedMovestyle(racers[i].moveStyle == MoveStyle.ON_FOOT, false, true, false);
                racers[i].player.ActivateAbility(racers[i].player.switchMoveStyleAbility);
                PlayerAIPath pathIDshortcut = WorldHandler.instance.GetPathFromPathID(racers[i].pathID);
                // A path found by pathID takes precedence, and the racer's own path is the
                // fallback.
                if (pathIDshortcut != null)
                    racers[i].player.AI.SetPath(pathIDshortcut);
                else
                {
                    racers[i].player.AI.SetPath(racers[i].path);
                }
                // For example, 2 charges with a boostChargeValue of 10 adds 20 boost.
                racers[i].player.AddBoostCharge(defaultBoostChargesForAI * Pickup.boostChargeValue);
            }
        }
        
        /// <summary>
        /// Base reset is not called, so only the spot is cleared and hidden.
        /// </summary>
        public override void ResetEncounter()
        {
            graffitiSpot.ClearPaint();
            graffitiSpot.SetState(GraffitiState.NONE);
            graffitiSpot.gameObject.SetActive(false);
        }

        public override void ActivateEncounter()
        {
            currentCheckpoint = -1;
            // Removes racers left from an earlier attempt before the spot reappears.
            DestroyEnemyRacers();
            graffitiSpot.ClearPaint();
            graffitiSpot.gameObject.SetActive(true);
            base.ActivateEncounter();
        }
        
        public override void TriggerDetectPlayer(Collider trigger, Player player)
        {
            if (state == EncounterState.OPEN)
            {
                ActivateEncounter();
            }
        }

        public void DestroyEnemyRacers()
        {
            for (int i = 0; i < racers.Length; i++)
            {
                // Skips racers that were never spawned or were already removed.
                if (racers[i].player != null)
                {
                    WorldHandler.instance.RemovePlayer(racers[i].player);
                    Destroy(racers[i].player.gameObject);
                }
            }
        }

        public override void CheckpointReached(Collider trigger)
        {
            // With no checkpoints, triggers are ignored and the base is not notified.
            if(checkpoints == null || checkpoints.Length == 0) return;
            // The Contains check keeps the count distinct, so hitting a checkpoint again does not
            // inflate it.
            if(!checkpointTriggersHit.Contains(trigger)) checkpointTriggersHit.Add(trigger);
            base.CheckpointReached(trigger);
        }

        public override void GraffitiDoneSignal(bool win)
        {
            if(win)
            {
                // For example, with 3 checkpoints and only 2 hit, a win still fails when
                // mustHitAllCheckpoints is set. With checkpoints null, any win succeeds.
                if(!mustHitAllCheckpoints || checkpoints == null || checkpointTriggersHit.Count == checkpoints.Length)
                {
                    SetEncounterState(EncounterState.MAIN_EVENT_SUCCES_DECAY);
                }
                else
                {
                    SetEncounterState(EncounterState.MAIN_EVENT_FAILED_DECAY);
                }
            }
            else
            {
                SetEncounterState(EncounterState.MAIN_EVENT_FAILED_DECAY);
            }
        }

        public override void ReadFromData()
        {
            base.ReadFromData();
        }

        public override void CheatComplete()
        {
            // Places the player 3 units in front of the spot, facing back toward it.
            WorldHandler.instance.PlaceCurrentPlayerAt(graffitiSpot.transform.position + graffitiSpot.transform.forward * 3f,
                Quaternion.LookRotation(graffitiSpot.transform.forward * -1f));
        }
    }
}
