/*
 * Marks a stage exit whose active and entry flags are kept in save progress. The flags are read
 * from and written to a StageTransitionProgress record, and the public toggles, except
 * AllowEntryWithoutSave, also save the current slot. When the player touches the trigger, the exit
 * leaves for the stage named by sceneToLoad if no encounter is running and entry is allowed or the
 * story has reached entryFromChapter. Otherwise the required Teleport component sends the player
 * back. InitSceneObject wires the teleport target and labels a child camera zone with the
 * destination stage.
 */
using System;
using UnityEngine;

namespace Reptile
{
    [RequireComponent(typeof(Teleport))]
    public class StageTransition : AProgressable, IInitializableSceneObject
    {
        public override void Awake()
        {
            base.Awake();
            localizer = Core.Instance.Localizer;
        }

        public PlayerSpawner PlayerSpawner
        {
            get
            {
                return playerSpawner;
            }
            set
            {
                playerSpawner = value;
            }
        }

        public string SceneToLoad
        {
            get
            {
                return sceneToLoad;
            }
        }

        public void InitSceneObject()
        {
            gameObject.SetActive(isActive);
            teleport = GetComponent<Teleport>();
            // A teleport target already set on the Teleport component wins; the player spawner is
            // only a fallback.
            if (teleport.teleportTo == null && playerSpawner != null)
            {
                teleport.teleportTo = playerSpawner.transform;
            }
            CameraZone componentInChildren = transform.GetComponentInChildren<CameraZone>();
            // A child camera zone, when present, gets the destination stage for localization and
            // is flagged as belonging to a stage exit.
            if (componentInChildren)
            {
                Stage stage = Utility.SceneNameToStage(sceneToLoad);
                componentInChildren.SetCameraZoneStageLocalization(stage);
                componentInChildren.attachedToStageExit = true;
            }
        }

        public override void SetDefaultData(StageProgress stageProgress)
        {
            // Creates this exit's save record under its uid and seeds it with the authored flags.
            progressableData = stageProgress.CreateProgressableData(uid, ProgressableType.STAGE_TRANSITION_PROGRESS);
            StageTransitionProgress stageTransitionProgress = (StageTransitionProgress)progressableData;
            stageTransitionProgress.isActive = isActive;
            stageTransitionProgress.allowEntry = allowEntry;
        }

        public override void ReadFromData()
        {
            StageTransitionProgress stageTransitionProgress = (StageTransitionProgress)progressableData;
            isActive = stageTransitionProgress.isActive;
            allowEntry = stageTransitionProgress.allowEntry;
            // The game object's visibility follows the loaded isActive flag.
            gameObject.SetActive(stageTransitionProgress.isActive);
        }

        public override void WriteToData()
        {
            StageTransitionProgress stageTransitionProgress = (StageTransitionProgress)progressableData;
            stageTransitionProgress.isActive = isActive;
            stageTransitionProgress.allowEntry = allowEntry;
            // Every write also saves the whole current save slot.
            Core.Instance.SaveManager.SaveCurrentSaveSlot();
        }

        public void AllowEntry()
        {
            allowEntry = true;
            isActive = true;
            gameObject.SetActive(true);
            WriteToData();
        }

        /// <summary>
        /// Changes the flags and visibility only; the saved record keeps its old values until a
        /// later WriteToData.
        /// </summary>
        public void AllowEntryWithoutSave()
        {
            allowEntry = true;
            isActive = true;
            gameObject.SetActive(true);
        }

        public void DisallowEntry()
        {
            // Closing entry leaves the object active, so touching it teleports the player back
            // rather than hiding the exit.
            allowEntry = false;
            WriteToData();
        }

        public void MakeActive()
        {
            isActive = true;
            gameObject.SetActive(true);
            WriteToData();
        }

        public void MakeUnactive()
        {
            isActive = false;
            gameObject.SetActive(false);
            WriteToData();
        }

        protected override void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
        {
            base.OnRegisterToSceneObjectsRegister(sceneObjectsRegister);
            sceneObjectsRegister.RegisterStageTransition(this);
        }

        public Stage GetStageToLoad()
        {
            Stage result = Stage.NONE;
            // The parse matches sceneToLoad against the Stage names case-sensitively; on a failed
            // parse TryParse writes default(Stage) into result.
            Enum.TryParse<Stage>(sceneToLoad, out result);
            return result;
        }

        public bool CanAlsoComeInFromStage(Stage stage)
        {
            // Linear search; an empty array returns false.
            for (int i = 0; i < alsoUseIfComingFromTheseStages.Length; i++)
            {
                if (alsoUseIfComingFromTheseStages[i] == stage)
                {
                    return true;
                }
            }
            return false;
        }

        public void PlayerHitTrigger(Player player, StageManager stageManager)
        {
            // A running encounter blocks the exit even when entry is allowed.
            if (WorldHandler.instance.currentEncounter == null && (allowEntry || ChapterReached(entryFromChapter)))
            {
                stageManager.ExitCurrentStage(GetStageToLoad(), Stage.NONE);
            }
            else
            {
                TeleportBackToSpawner(player);
            }
        }

        private bool ChapterReached(Story.Chapter c)
        {
            // Compares by the enum's declared order, so any chapter at or after entryFromChapter
            // grants entry, while NONE never does.
            return c != Story.Chapter.NONE && Story.GetCurrentObjectiveInfo().chapter >= entryFromChapter;
        }

        public void TransitionToStage()
        {
            // Unlike PlayerHitTrigger, this exits without checking allowEntry, the chapter or
            // encounters, and does nothing when no StageManager is available.
            StageManager stageManager = Core.Instance.BaseModule.StageManager;
            if (stageManager != null)
            {
                stageManager.ExitCurrentStage(GetStageToLoad(), Stage.NONE);
            }
        }

        public void TeleportBackToSpawner(Player player)
        {
            teleport.DoTeleport(player);
        }

        /// <summary>
        /// Authored defaults: SetDefaultData copies them into new save data, and ReadFromData
        /// overwrites them from saved data.
        /// </summary>
        public bool isActive = true;

        public bool allowEntry = true;

        [Header("This also lets you in if specified:")]
        public Story.Chapter entryFromChapter = Story.Chapter.NONE;

        private Teleport teleport;

        [SerializeField]
        [HideInInspector]
        private PlayerSpawner playerSpawner;

        [SerializeField]
        [HideInInspector]
        private string sceneToLoad = string.Empty;

        public Stage[] alsoUseIfComingFromTheseStages;

        private IGameTextLocalizer localizer;
    }
}
