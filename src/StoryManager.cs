/*
 * Collects the scene objects that target the current story objective, which the map uses for
 * objective pins. Init caches the lists from the world's scene register and fills the collection;
 * SetStoryObjective saves a new objective, refills it and refreshes the map's objective pins.
 * UpdateObjectives writes matches into one fixed array of MaxObjects entries, and
 * GetCurrentObjectivesObjects hands out that array with the count of valid entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class StoryManager
    {
        // ================================================================================================================
        public const int MaxObjects = 20;

        /// <summary>
        /// Number of valid entries at the start of currentObjectivesObjects, set by
        /// UpdateObjectives.
        /// </summary>
        private int currentAmountOfObjects;

        /// <summary>
        /// References to the register's own lists, so objects added to the register later are seen
        /// on the next UpdateObjectives.
        /// </summary>
        private List<GameplayEvent> gameplayEvents;
        private List<NPC> npcs;
        private List<ProgressObject> progressObjects;
        private List<StageTransition> stageTransitions;
        private List<GraffitiSpot> graffitiSpots;

        /// <summary>
        /// Reused on every update; entries at or past currentAmountOfObjects hold leftovers from
        /// earlier updates.
        /// </summary>
        private GameObject[] currentObjectivesObjects = new GameObject[MaxObjects];

        // ================================================================================================================

        public void Init(Stage newStage)
        {
            SceneObjectsRegister objectRegister = WorldHandler.instance.SceneObjectsRegister;

            gameplayEvents = objectRegister.gameplayEvents;
            npcs = objectRegister.NPCs;
            progressObjects = objectRegister.progressObjects;
            stageTransitions = objectRegister.stageTransitions;
            graffitiSpots = objectRegister.grafSpots;

            UpdateObjectives();
        }

        /// <summary>
        /// Returns the internal array itself, so callers must read only the first
        /// currentAmountOfObjects entries, and later updates change what they hold.
        /// </summary>
        public GameObject[] GetCurrentObjectivesObjects(out int currentAmountOfObjects)
        {
            currentAmountOfObjects = this.currentAmountOfObjects;
            return currentObjectivesObjects;
        }

        public void SetStoryObjective(Story.ObjectiveID newObjective)
        {
            // NONE is ignored: nothing is saved and the objective list stays as it was.
            if (newObjective == Story.ObjectiveID.NONE)
            {
                return;
            }

            Core.Instance.SaveManager.CurrentSaveSlot.CurrentStoryObjective = newObjective;
            // The new objective is written to the save slot and saved before the list is rebuilt.
            Core.Instance.SaveManager.SaveCurrentSaveSlot();

            UpdateObjectives();

            if (Mapcontroller.Instance == null)
            {
                return;
            }

            Mapcontroller.Instance.UpdateObjectivePins();
        }

        public void UpdateObjectives()
        {
            // Before Init both lists are unset, so this returns without touching the array.
            if (gameplayEvents == null && npcs == null)
            {
                return;
            }

            Story.ObjectiveInfo newObjective = Story.GetCurrentObjectiveInfo();

            // Categories fill in a fixed order, gameplay events, NPCs, progress objects, then
            // graffiti spots, and each loop stops at MaxObjects, so with many matches the later
            // categories are dropped.
            currentAmountOfObjects = 0;
            int size = gameplayEvents.Count;

            for (int i = 0; i < size && currentAmountOfObjects < MaxObjects; i++)
            {
                GameplayEvent gameplayEvent = gameplayEvents[i];
                if (gameplayEvent.available)
                {
                    if (gameplayEvent.beTargetForObjective == newObjective.id && gameplayEvent.canOpen)
                    {
                        currentObjectivesObjects[currentAmountOfObjects] = gameplayEvent.gameObject;
                        currentAmountOfObjects++;
                    }
                }
            }

            size = npcs.Count;

            for (int i = 0; i < size && currentAmountOfObjects < MaxObjects; i++)
            {
                NPC npc = npcs[i];
                if (npc.isActive)
                {
                    if (npc.beTargetForObjective == newObjective.id && npc.canOpen)
                    {
                        // A gate of 0 or less always passes; otherwise the NPC must have reached
                        // that dialogue level. Example: gate 2 excludes an NPC at level 1 and
                        // includes it at level 2.
                        if (npc.objectiveTargetOnlyFromDialogueLevel <= 0 ||
                            npc.dialogueLevel >= npc.objectiveTargetOnlyFromDialogueLevel)
                        {
                            currentObjectivesObjects[currentAmountOfObjects] = npc.gameObject;
                            currentAmountOfObjects++;
                        }
                    }
                }
            }

            size = progressObjects.Count;

            for (int i = 0; i < size && currentAmountOfObjects < MaxObjects; i++)
            {
                ProgressObject progressObject = progressObjects[i];
                if (progressObject.isActive && progressObject.showOnMapWhenObjectiveSet &&
                    progressObject.beTargetForObjective == newObjective.id)
                {
                    currentObjectivesObjects[currentAmountOfObjects] = progressObject.gameObject;
                    currentAmountOfObjects++;
                }
            }

            size = graffitiSpots.Count;

            for (int i = 0; i < size && currentAmountOfObjects < MaxObjects; i++)
            {
                GraffitiSpot grafSpot = graffitiSpots[i];
                // Graffiti spots count only while open and not yet claimed by a playable crew, so
                // a painted objective spot drops out on the next update.
                if (grafSpot.isOpen && !grafSpot.ClaimedByPlayableCrew() &&
                    grafSpot.beTargetForObjective == newObjective.id)
                {
                    currentObjectivesObjects[currentAmountOfObjects] = grafSpot.gameObject;
                    currentAmountOfObjects++;
                }
            }
        }
    }
}
