/*
 * Runs an in-game debug menu whose buttons call through to the game debug object, the base module,
 * the save manager, the audio manager and the platform user. InitDebugMenu has to run first: it
 * stores those services, hides the menu, caches the user and graphics status handlers and
 * subscribes to scene unloads. Each Activate checks whether a world is loaded, shows or hides the
 * character and game buttons to match, caches the current player and the scene's story object, and
 * then returns to the first button group. Button groups act as exclusive submenus: showing one
 * hides the others and both status panels, then selects its first button. Stage and chapter jumps
 * make sure a save slot exists, start the scene change and then close the menu.
 */
using System;
using System.Collections.Generic;
using DG.Tweening.Plugins;
using I2.Loc;
using Rewired;
using RewiredConsts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Reptile
{
    public class DebugMenuController : AMenuController
    {
        /// <summary>
        /// Receives the toggle, cycle, restart and language requests; it is set only by
        /// InitDebugMenu.
        /// </summary>
        private AGameDebug gameDebug;

        private UserStatusHandler userStatusHandler;
        private GraphicsStatusHandler graphicsStatusHandler;

        /// <summary>
        /// Cached by SetPlayerInstance on each Activate and cleared when a stage scene unloads; the
        /// character and move-style buttons act on this reference.
        /// </summary>
        private Player currentPlayer;
        /// <summary>
        /// First root object of the active scene whose name contains "story"; it is found once and
        /// then kept.
        /// </summary>
        private GameObject storyGameObject;

        private SaveManager saveManager;
        private BaseModule baseModule;

        [SerializeField] private GameObject userStatus;
        [SerializeField] private GameObject graphicsStatus;

        [SerializeField] private GameObject userMenuButton;
        [SerializeField] private GameObject characterMenuButton;
        [SerializeField] private GameObject gameMenuButton;


        /// <summary>
        /// Mutually exclusive submenu groups; Activate and GoBackInMenu treat index 0 as the main
        /// menu.
        /// </summary>
        [SerializeField] private GameObject[] buttonGroups;

        /// <summary>
        /// Must run before Activate and before any button that uses a handler. It fills the service
        /// fields, starts the menu hidden, and registers OnSceneUnloaded, which OnDestroy removes
        /// again; userStatus and graphicsStatus must carry the matching handler components.
        /// </summary>
        public void InitDebugMenu(AGameDebug gameDebug, BaseModule baseModule, SaveManager saveManager,
            UIManager uIManager)
        {
            this.gameDebug = gameDebug;
            this.baseModule = baseModule;
            this.saveManager = saveManager;
            this.uIManager = uIManager;
            gameObject.SetActive(false);

            userStatusHandler = userStatus.GetComponent<UserStatusHandler>();
            userStatusHandler.SetCurrentUser();

            graphicsStatusHandler = graphicsStatus.GetComponent<GraphicsStatusHandler>();
            graphicsStatusHandler.SetGraphicsStatus();

            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        public override void Activate()
        {
            // Refreshes the in-game buttons and cached objects before opening group 0, so every
            // activation starts at the main menu.
            base.Activate();

            SetupInGameButtons();
            ShowSubMenu(buttonGroups[0]);
        }

        /// <summary>
        /// Returns the first Button in the first group that is active in the hierarchy, or null
        /// when no group is active or that group has no active Button.
        /// </summary>
        public override GameObject GetFirstFocusGameObject()
        {
            GameObject buttonGroup = null;
            for (int i = 0; i < buttonGroups.Length; i++)
            {
                if (buttonGroups[i].activeInHierarchy == true)
                {
                    buttonGroup = buttonGroups[i];
                    break;
                }
            }

            if (buttonGroup == null)
            {
                return null;
            }

            return GetFirstActiveObjectInButtonGroup(buttonGroup);
        }

        public void ShowSubMenu(GameObject buttonGroup)
        {
            ShowButtonGroup(buttonGroup);
        }

        public bool GoBackInMenu()
        {
            // The activeSelf of group 0 decides the direction. On the main menu, Back closes the
            // debug menu and returns true. In a submenu, it reopens the main menu through Activate
            // and returns false.
            bool isShowingMainMenu = buttonGroups[0].activeSelf;

            if (isShowingMainMenu)
            {
                Deactivate();
                return true;
            }
            else
            {
                Activate();
                return false;
            }
        }

        public void ShowMainMenu()
        {
            Activate();
        }

        public void ToggleGraphy()
        {
            gameDebug.ToggleFPSCounter();
        }
        public void CycleGraphyPreset()
        {
            gameDebug.CycleFPSCounterPreset();
        }

        public void RestartStage()
        {
            // Restarts through the game debug object, then closes the menu.
            gameDebug.RestartStage();
            ExitDebugMenu();
        }

        public void ExitDebugMenu()
        {
            // Closing is handed to the game debug object's toggle; the stage jumps, the restart
            // and the back button all leave the menu through here.
            gameDebug.ToggleDebugMenu();
        }

        public void ShowUserMenu(GameObject userMenuButtonGroup)
        {
            // ShowSubMenu hides both status panels, so the user panel has to be switched on after
            // it, not before.
            ShowSubMenu(userMenuButtonGroup);
            ActivateUserStatus();
        }

        public void ShowGraphicsMenu(GameObject graphicsMenuButtonGroup)
        {
            ShowSubMenu(graphicsMenuButtonGroup);
            ActivateGraphicsStatus();
        }

        /// <summary>
        /// Ignored while the base module is loading. The name is mapped through
        /// Utility.SceneNameToStage and a save slot is ensured. From a stage, the game is
        /// force-unpaused and the stage switched in place. From the main menu, that menu is hidden
        /// and unloaded before the stage loads. Anywhere else, the stage is simply loaded. The
        /// debug menu is then closed and the UI menu stack cleared.
        /// </summary>
        public void GoToStage(string stageName)
        {
            if (baseModule.IsLoading)
            {
                return;
            }

            Stage stage = Utility.SceneNameToStage(stageName);
            SetCurrentSaveSlot();

            if (Utility.GetIsCurrentSceneStage())
            {
                if (baseModule.IsInGamePaused)
                {
                    baseModule.UnPauseGame(PauseType.ForceOff);
                }

                baseModule.SwitchStage(stage);
            }
            else if (Utility.IsActiveSceneMainMenuScene)
            {
                uIManager.HideMainMenu();
                baseModule.UnloadMainMenuScene();
                baseModule.LoadStage(stage);
            }
            else
            {
                baseModule.LoadStage(stage);
            }

            ExitDebugMenu();
            uIManager.ClearMenuStack();
        }

        /// <summary>
        /// Follows the same flow as GoToStage but takes an explicit previous stage, and every
        /// branch uses SwitchStage instead of LoadStage.
        /// </summary>
        public void GoToStageFromStage(Stage newStage, Stage oldStage)
        {
            if (baseModule.IsLoading)
            {
                return;
            }

            SetCurrentSaveSlot();

            if (Utility.GetIsCurrentSceneStage())
            {
                if (baseModule.IsInGamePaused)
                {
                    baseModule.UnPauseGame(PauseType.ForceOff);
                }

                baseModule.SwitchStage(newStage, oldStage);
            }
            else if (Utility.IsActiveSceneMainMenuScene)
            {
                uIManager.HideMainMenu();
                baseModule.UnloadMainMenuScene();
                baseModule.SwitchStage(newStage, oldStage);
            }
            else
            {
                baseModule.SwitchStage(newStage, oldStage);
            }

            ExitDebugMenu();
            uIManager.ClearMenuStack();
        }

        /// <summary>
        /// Does nothing while loading or when there is no current player. Otherwise it unlocks the
        /// boostpack, spraycan, phone, character select, taxi, camera app and equipped move style
        /// before choosing a character for the chapter.
        /// </summary>
        public void GoToChapter(int chapter)
        {
            if (baseModule.IsLoading)
            {
                return;
            }

            var fistPlayer = WorldHandler.instance.GetCurrentPlayer();
            if (fistPlayer == null)
            {
                return;
            }

            fistPlayer.LockBoostpack(false);
            fistPlayer.LockSpraycan(false);
            fistPlayer.LockPhone(false);
            Core.Instance.SaveManager.CurrentSaveSlot.characterSelectLocked = false;
            Core.Instance.SaveManager.CurrentSaveSlot.taxiLocked = false;
            fistPlayer.LockCharacterSelect(false);
            fistPlayer.LockCameraApp(false);
            fistPlayer.LockSwitchToEquippedMoveStyle(false);

            // Chapters below 6 use metalHead and 6 and above use legendFace, so chapter 3 gets
            // metalHead and chapter 6 gets legendFace.
            if (chapter < 6) {
                WorldHandler.instance.GetCurrentPlayer().SetCharacter(Characters.metalHead, 0);
            }
            else {
                WorldHandler.instance.GetCurrentPlayer().SetCharacter(Characters.legendFace, 0);
            }
            WorldHandler.instance.GetCurrentPlayer().InitVisual();

            // The int is cast directly to Story.Chapter to look up that chapter's first objective.
            Story.ObjectiveInfo firstObjectiveInfo = Story.GetFirstObjectiveInfoOfChapter((Story.Chapter)chapter);
            // Sets the wanted-star cap by chapter: chapters 1 and 2 give 2, chapters 3 to 5 give
            // their own number, and anything above 5 gives 6. Chapter 0 or below leaves the cap
            // alone and saves nothing. Each matching branch saves the slot right away.
            if (chapter == 1) {
                Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = 2;
                Core.Instance.SaveManager.SaveCurrentSaveSlot();
            }
            if (chapter == 2) {
                Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = 2;
                Core.Instance.SaveManager.SaveCurrentSaveSlot();
            }
            if (chapter == 3) {
                Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = 3;
                Core.Instance.SaveManager.SaveCurrentSaveSlot();
            }
            if (chapter == 4) {
                Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = 4;
                Core.Instance.SaveManager.SaveCurrentSaveSlot();
            }
            if (chapter == 5) {
                Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = 5;
                Core.Instance.SaveManager.SaveCurrentSaveSlot();
            }
            if (chapter > 5) {
                Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = 6;
                Core.Instance.SaveManager.SaveCurrentSaveSlot();
            }
            // Sets the chapter's first objective, then jumps to that objective's start stage,
            // passing the stage before that objective as the previous stage.
            baseModule.StageManager.SetStoryObjective(firstObjectiveInfo.id);
            GoToStageFromStage(firstObjectiveInfo.startStage, Story.GetPreviousStageOfObjective(firstObjectiveInfo.id));
        }

        /// <summary>
        /// Writes the cap to the save slot and to the wanted manager's debug star amount, then
        /// saves the slot.
        /// </summary>
        public void SetMaxWanted(int maxWanted) {
            Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = maxWanted;
            WantedManager.instance.SetDebugStarAmount(maxWanted);
            Core.Instance.SaveManager.SaveCurrentSaveSlot();
        }

        public void ToggleMute()
        {
            Core.Instance.AudioManager.ToggleMute();
        }

        public void ToggleMusic()
        {
            Core.Instance.AudioManager.ToggleMuteMusic();
        }

        public void ToggleSfx()
        {
            Core.Instance.AudioManager.ToggleMuteSfx();
        }

        public void CycleQualitySettings()
        {
            gameDebug.CycleQualitySettings();
            graphicsStatusHandler.SetGraphicsStatus();
        }

        /// <summary>
        /// The login coroutine runs on this component, so Unity stops it if this GameObject is
        /// deactivated or destroyed before it finishes; the status text is refreshed separately by
        /// RefreshUserStatus.
        /// </summary>
        public void LoginUser()
        {
            AUser user = Core.Instance.Platform.User;
            StartCoroutine(user.LoginASync());
        }

        public void RefreshUserStatus()
        {
            userStatusHandler.SetCurrentUserStatus();
        }

        public void LogoutUser()
        {
            Core.Instance.Platform.User.LogOut();
            userStatusHandler.SetCurrentUserStatus();
        }

        /// <summary>
        /// Acts on the player cached at the last Activate, passing +1 here and -1 in the
        /// previous-character method.
        /// </summary>
        public void SelectNextPlayerCharacter()
        {
            currentPlayer.SwitchCharacterForTests(1);
        }

        public void SelectPreviousPlayerCharacter()
        {
            currentPlayer.SwitchCharacterForTests(-1);
        }

        public void SelectNextPlayerMoveStyle()
        {
            currentPlayer.ChangeMoveStyleForTests(1);
        }

        public void SelectPreviousMoveStyle()
        {
            currentPlayer.ChangeMoveStyleForTests(-1);

        }

        /// <summary>
        /// Adds 5 rep twice over, once as the on-screen popup and once to the current stage's saved
        /// progress, and registers a debug crime with the wanted manager.
        /// </summary>
        public void IncreasePlayerRep()
        {
            WorldHandler.instance.GetCurrentPlayer().ShowAddRep(5);
            Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().AddRep(5);
            WantedManager.instance.AddDebugeCrime();
        }

        public void ToggleStoryGameObject()
        {
            if (storyGameObject == null)
            {
                return;
            }

            // Flips the cached story object's active state; does nothing if no such object was
            // found.
            storyGameObject.SetActive(!storyGameObject.activeSelf);
        }

        /// <summary>
        /// Lets every stage transition registered in the current scene be entered without a save.
        /// </summary>
        public void AllowStageTransitionsEntry()
        {
            List<StageTransition> transitions = WorldHandler.instance.SceneObjectsRegister.stageTransitions;
            for (int i = 0; i < transitions.Count; i++)
            {
                transitions[i].AllowEntryWithoutSave();
            }
        }

        public void SetScreenResolutionTo1080p()
        {
            SetScreenResolution(1920, 1080);
        }

        public void SetScreenResolutionTo720p()
        {
            SetScreenResolution(1280, 720);
        }

        /// <summary>
        /// A vSyncCount of 0 turns VSync off, 1 waits for every vertical blank, and 2 waits for
        /// every second one, which halves the refresh rate.
        /// </summary>
        public void DisableVSync()
        {
            QualitySettings.vSyncCount = 0;
        }

        public void EnableVSync()
        {
            QualitySettings.vSyncCount = 1;
        }

        public void EnableVSyncHalf()
        {
            QualitySettings.vSyncCount = 2;
        }

        public void ToggleInfiniteBoost()
        {
        }

        /// <summary>
        /// Enum.TryParse matches SystemLanguage member names such as "French"; a name it does not
        /// recognise leaves the language unchanged.
        /// </summary>
        public void SetLocalizerLanguage(string languageName)
        {
            SystemLanguage language = SystemLanguage.Unknown;
            if (Enum.TryParse(languageName, out language))
            {
                gameDebug.UpdateLocalizationLanguage(language);
            }
        }

        public void ClearAchievements()
        {
            DebugUtility.ResetAchievements(Core.Instance.Platform, Core.Instance.SaveManager);
        }

        /// <summary>
        /// Saves straight after resetting so the reset settings persist.
        /// </summary>
        public void ResetSettingsSaveFile()
        {
            Core.Instance.SaveManager.ResetSettings();
            Core.Instance.SaveManager.SaveSettings();
        }

        public void DeletePhotosFromCloud()
        {
        }

        public void StartDreamEncounter()
        {
        }

        public void PrintRewiredControllerStatus()
        {
            RewiredUtility.PrintAllRewiredConnectedControllers();
        }

        /// <summary>
        /// Removes the sceneUnloaded subscription added in InitDebugMenu, so the static
        /// SceneManager event keeps no reference to this destroyed menu.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            SceneManager.sceneUnloaded -= OnSceneUnloaded;
        }

        protected override void HandlePressedBackButton()
        {
            // Runs the base back handling and then closes the whole debug menu.
            base.HandlePressedBackButton();
            ExitDebugMenu();
        }

        /// <summary>
        /// Only unloads of stage scenes, where SceneNameToStage returns something other than
        /// Stage.NONE, clear the cached player; the next Activate fetches it again.
        /// </summary>
        private void OnSceneUnloaded(Scene scene)
        {
            if (Utility.SceneNameToStage(scene.name) != Stage.NONE)
            {
                currentPlayer = null;
            }
        }

        private void DisableUserMenuButton()
        {
            userMenuButton.SetActive(false);
        }

        /// <summary>
        /// A non-null WorldHandler.instance counts as a loaded world: it turns on the character and
        /// game buttons and lets the player be cached. Without one, both buttons are hidden and the
        /// previous player reference is left as it is.
        /// </summary>
        private void SetupInGameButtons()
        {
            bool hasValidWorldHandler = WorldHandler.instance != null;
            ToggleCharacterMenuButton(hasValidWorldHandler);
            ToggleGameMenuButton(hasValidWorldHandler);

            SetPlayerInstance(hasValidWorldHandler);
            FindStoryGameObjectInScene();
        }

        private void ToggleCharacterMenuButton(bool enable)
        {
            characterMenuButton.SetActive(enable);
        }

        private void ToggleGameMenuButton(bool enable)
        {
            gameMenuButton.SetActive(enable);
        }

        private void SetPlayerInstance(bool hasValidWorldHandler)
        {
            if (hasValidWorldHandler)
            {
                currentPlayer = WorldHandler.instance.GetCurrentPlayer();
            }
        }

        /// <summary>
        /// Compares each group with the argument by Equals, so only the passed group stays active,
        /// and none stays active if it is not in the array.
        /// </summary>
        private void ShowButtonGroup(GameObject buttonGroup)
        {
            for (int i = 0; i < buttonGroups.Length; i++)
            {
                bool enable = buttonGroups[i].Equals(buttonGroup);
                buttonGroups[i].SetActive(enable);
            }

            DeactivateUserStatus();
            DeActivateGraphicsStatus();

            SetFirstActiveButtonInButtonGroup(buttonGroup);
        }

        private void SetFirstActiveButtonInButtonGroup(GameObject buttonGroup)
        {
            GameObject firstButton = GetFirstActiveObjectInButtonGroup(buttonGroup);

            uIManager.SetSelectedGameObject(firstButton);
        }

        /// <summary>
        /// GetComponentsInChildren without arguments skips inactive objects, so this returns the
        /// first active Button in hierarchy order (a Button on the group itself comes first), or
        /// null.
        /// </summary>
        private GameObject GetFirstActiveObjectInButtonGroup(GameObject buttonGroup)
        {
            var buttonsAvailable = buttonGroup.GetComponentsInChildren<Button>();
            GameObject firstButton = null;
            if (buttonsAvailable.Length != 0)
            {
                firstButton = buttonsAvailable[0].gameObject;
            }

            return firstButton;
        }

        private void ActivateUserStatus()
        {
            userStatus.SetActive(true);
            userStatusHandler.SetCurrentUserStatus();
        }

        private void DeactivateUserStatus()
        {
            userStatus.SetActive(false);
        }

        private void ActivateGraphicsStatus()
        {
            graphicsStatus.SetActive(true);
            graphicsStatusHandler.SetGraphicsStatus();
        }

        private void DeActivateGraphicsStatus()
        {
            graphicsStatus.SetActive(false);
        }

        /// <summary>
        /// Keeps an existing current slot. Otherwise it uses the first slot, loading it when
        /// occupied and creating a new save there when empty.
        /// </summary>
        private void SetCurrentSaveSlot()
        {
            if (saveManager.HasCurrentSaveSlot)
            {
                return;
            }


            if (saveManager.IsSaveSlotOccupied(SaveManager.FIRST_SLOT_INDEX))
            {
                saveManager.SetCurrentSaveSlot(SaveManager.FIRST_SLOT_INDEX);
            }
            else
            {
                saveManager.CreateNewSaveSlot(SaveManager.FIRST_SLOT_INDEX);
            }
        }

        /// <summary>
        /// Searches only the root objects of the active scene, ignoring case through ToLower, so a
        /// root named "StoryManager" matches. Once found, the reference is kept and later
        /// activations skip the search.
        /// </summary>
        private void FindStoryGameObjectInScene()
        {
            if (storyGameObject != null)
            {
                return;
            }

            GameObject[] gameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
            for (int i = 0; i < gameObjects.Length; i++)
            {
                if (gameObjects[i].name.ToLower().Contains("story"))
                {
                    storyGameObject = gameObjects[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Always requests fullscreen at the given size.
        /// </summary>
        private void SetScreenResolution(int width, int height)
        {
            Screen.SetResolution(width, height, true);
        }
    }
}
