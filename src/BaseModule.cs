/*
 * Central singleton component that runs scene and stage transitions, the login flow, pause state
 * and controller map switching once Init has supplied its collaborators. Every load or unload is
 * wrapped in an ASceneSetupInstruction and started as its own coroutine by StartSceneSetup. The
 * instructions still run one at a time, in the order they join currentSceneSetupInstructions, and
 * the loading screen is hidden when that list drains. When a finished instruction concerns a
 * stage, a new StageManager is built for it, and BreakDownStage disposes of that manager before
 * any switch or unload. Pausing is kept as a bitmask of PauseType flags, so overlapping pause
 * sources stack and play resumes only when all of them are cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reptile
{
    public class BaseModule : MonoBehaviour
    {
        public delegate void UserLoginFinishedDelegate(bool success, AUser user);

        /// <summary>
        /// Raised from TriggerPostLoginAttemptEvents, after the intro login attempt with its
        /// outcome, and after a successful start-to-stage login.
        /// </summary>
        public event UserLoginFinishedDelegate OnUserLoginFinished;

        /// <summary>
        /// Controller map ids for normal play; EnablePlayerInput turns every map off first and then
        /// enables these.
        /// </summary>
        public static readonly int[] IN_GAME_INPUT_MAPS = {(int) ControllerMap.InGame, (int) ControllerMap.GlobalMap};

        public static readonly int[] IN_GAME_GRAFFITI_INPUT_MAPS = {(int)ControllerMap.Graffiti};

        /// <summary>
        /// Menu map ids that EnableUIControllerMaps leaves as the only enabled maps, for pause
        /// screens and popups.
        /// </summary>
        public static readonly int[] MENU_INPUT_MAPS = {(int) ControllerMap.Menu};
        
        internal int lastPlayingSongOnStageExistSamples;
        internal int lastPlayingSongOnStageExistInstanceID;
        internal Stage lastPlayingSongOnStageExistStageID;
        /// <summary>
        /// Stage that SetupNewStage last built successfully, or Stage.NONE when no stage is loaded;
        /// IsPlayingInStage reads it.
        /// </summary>
        private Stage currentStage = Stage.NONE;

        /// <summary>
        /// Core scene file name without extension, set in Init; unloads of the main menu, credits
        /// or a stage make this scene active again.
        /// </summary>
        private string coreSceneName = string.Empty;

        /// <summary>
        /// First BaseModule to wake; only that one clears shared state in OnDestroy.
        /// </summary>
        private static BaseModule instance = null;

        private SceneLoader sceneLoader;
        private Assets assets;
        private SaveManager saveManager;
        private UIManager uiManager;
        private SceneLibrary sceneLibrary;
        private StageManager stageManager;
        private GameParameters gameParameters;
        private AUser user;
        private GameInput gameInput;
        private AGameDebug gameDebug;
        private IMusicLibraryPlayer musicLibraryPlayer;
        private IMusicPlayer musicPlayer;
        private AudioManager audioManager;
        private List<ASceneSetupInstruction> currentSceneSetupInstructions;
        private ADownloadableContent downloadableContent;

        [SerializeField] 
        private DownloadableContentItem characterDownloadableContent;
        
        /// <summary>
        /// True while WaitForSaveAndLogoutUser waits for saving and logs out; SceneLoader.LoadScene
        /// and LoadSceneASyncInstruction keep waiting while it is set, so their completion is held
        /// back.
        /// </summary>
        internal static bool waitForSaveAndLogout = false;

        /// <summary>
        /// Bitmask of PauseType values, where zero means unpaused; PauseGame sets bits and
        /// UnPauseGame clears them.
        /// </summary>
        private int isGamePaused;
        /// <summary>
        /// Set by ShowErrorAndReturnToIntro and blocks EnablePlayerInput; it is cleared only when a
        /// LoadSceneInstruction for the intro scene is the last instruction to finish.
        /// </summary>
        private bool isGoingBackToIntro;
        /// <summary>
        /// Extended loading time given to stage load and switch instructions; because it is
        /// positive, a finished stage load goes through StageManager.ExtendLoadingScreen before
        /// input is enabled.
        /// </summary>
        private const float EXTENDED_LOADING_SCREEN_TIME = 0.5f;

        public Stage CurrentStage => currentStage;
        public StageManager StageManager => stageManager;
        public bool IsInGamePaused => isGamePaused != 0;
        public bool IsPlayingInStage => currentStage != Stage.NONE;
        /// <summary>
        /// True while any setup instruction is queued or running; needs Init to have created the
        /// list.
        /// </summary>
        public bool IsLoading => currentSceneSetupInstructions.Count > 0;

        /// <summary>
        /// Keeps the first instance as the singleton; a later duplicate destroys only this
        /// component, not its GameObject.
        /// </summary>
        public void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(this);
            }
        }

        public void OnDestroy()
        {
            // Only the registered singleton releases its references, disposes the stage manager
            // and clears the instruction queue.
            if (GetInstanceID() != instance.GetInstanceID()) return;

            assets = null;
            sceneLoader = null;
            saveManager = null;
            uiManager = null;
            sceneLibrary = null;
            gameParameters = null;
            user = null;

            DisposeStageManager();
            DisposeSceneSetupInstructions();

            instance = null;
        }

        /// <summary>
        /// Must run before any scene, login or pause call, because it creates the instruction list
        /// that IsLoading and PrepareScene read. It also clears the static logout flag and reduces
        /// the core path to a bare name, so a path like Scenes/core.unity gives core.
        /// </summary>
        public void Init(Assets assets, 
                         SceneLoader sceneLoader, 
                         SaveManager saveManager, 
                         UIManager uiManager, 
                         SceneLibrary sceneLibrary,
                         GameParameters gameParameters,
                         AUser user,
                         GameInput gameInput,
                         AGameDebug gameDebug,
                         AudioManager audioManager,
                         ADownloadableContent downloadableContent)
        {
            this.assets = assets;
            this.sceneLoader = sceneLoader;
            this.saveManager = saveManager;
            this.uiManager = uiManager;
            this.sceneLibrary = sceneLibrary;
            this.gameParameters = gameParameters;
            this.user = user;
            this.gameInput = gameInput;
            this.gameDebug = gameDebug;
            this.audioManager = audioManager;
            
            musicLibraryPlayer = audioManager.MusicLibraryPlayer;
            musicPlayer = audioManager.MusicPlayer;
            this.downloadableContent = downloadableContent;

            waitForSaveAndLogout = false;
            coreSceneName = Path.GetFileNameWithoutExtension(sceneLibrary.coreScenePath);
            currentSceneSetupInstructions = new List<ASceneSetupInstruction>();
        }

        /// <summary>
        /// True only when every bit of pauseType is set. With a mask of 5, asking for 4 gives 5
        /// &amp; 4 = 4, which is true; asking for 6 gives 5 &amp; 6 = 4, which is not 6, so false.
        /// </summary>
        public bool HasPauseType(PauseType pauseType)
        {
            return (isGamePaused & (int) pauseType) == (int) pauseType;
        }

        private void DisposeStageManager()
        {
            if (stageManager == null) return;
            
            stageManager.Dispose();
            stageManager = null;
        }

        private void DisposeSceneSetupInstructions()
        {
            if (currentSceneSetupInstructions == null) return;
            
            currentSceneSetupInstructions.Clear();
            currentSceneSetupInstructions = null;
        }

        public void StartGame()
        {
            gameInput.SetUICursorMode();
        }

        /// <summary>
        /// Handle to the running intro login routine; reset to null when the routine ends.
        /// </summary>
        internal Coroutine introLoggingInCoroutine;
        public void StartLoginAfterIntro()
        {
            introLoggingInCoroutine = StartCoroutine(StartLoginAfterIntroRoutine());
        }

        /// <summary>
        /// Keeps the loading screen up across login, save loading and the main-menu scene swap,
        /// which it waits for. It then hides the screen and raises the login event with whatever
        /// login state remains, failure included.
        /// </summary>
        private IEnumerator StartLoginAfterIntroRoutine()
        {
            ShowLoadingScreen();
            yield return user.LoginASync();

            if (user.IsLoggedIn) yield return HandleUserLoggedIn();
            
            HideLoadingScreen();        
            TriggerPostLoginAttemptEvents(user.IsLoggedIn);
            introLoggingInCoroutine = null;
        }

        public void StartGameToStage(Stage stage)
        {
            StartCoroutine(StartGameToStageRoutine(stage));
        }

        /// <summary>
        /// Logs in and loads the save before queuing a stage load. The loading screen shown here
        /// stays up until the queued setup finishes and HandleFinishedLoading hides it. If login
        /// fails, no event is raised and the game returns to the intro.
        /// </summary>
        private IEnumerator StartGameToStageRoutine(Stage stage)
        {
            ShowLoadingScreen();
            yield return user.LoginASync();

            if (user.IsLoggedIn)
            {
                yield return user.LoadUserSaveData();
                
                TriggerPostLoginAttemptEvents(user.IsLoggedIn);
            
                uiManager.InstantiateMainMenuSceneUI();            
                StartGameFromCurrentSaveSlotToStage(stage);
            }
            else
            {
                GoBackToIntro();
            }
        }

        private IEnumerator HandleUserLoggedIn()
        {
            yield return user.LoadUserSaveData();

            // some extra checks here since the user might still be logged out due to error in save loading (mostly caused by the controller detection)
            if (user.IsLoggedIn) yield return LoadMainMenuAfterLogin();
        }

        private void TriggerPostLoginAttemptEvents(bool success)
        {
            OnUserLoginFinished?.Invoke(success, user);
        }

        /// <summary>
        /// Queues the intro unload ahead of the main menu load so they run in that order, then
        /// yields each frame until the whole queue, earlier entries included, has drained.
        /// </summary>
        private IEnumerator LoadMainMenuAfterLogin()
        {
            uiManager.InstantiateMainMenuSceneUI();

            var unloadIntroInstruction = PrepareUnloadIntroInstruction();
            StartSceneSetup(unloadIntroInstruction);

            var loadMainMenuInstruction = PrepareLoadMainMenuSceneInstruction();
            StartSceneSetup(loadMainMenuInstruction);

            while (IsLoading) 
            {
                yield return null;
            }
        }

        public void LoadIntro()
        {
            // The true flag makes the intro the active scene once it is loaded.
            var sceneSetup = new LoadSceneInstruction(Path.GetFileNameWithoutExtension(sceneLibrary.introScenePath), true);

            StartSceneSetup(sceneSetup);
        }

        private ASceneSetupInstruction PrepareUnloadIntroInstruction()
        {
            // An empty target name leaves the active scene unchanged after the unload.
            return new UnloadSceneInstruction(Path.GetFileNameWithoutExtension(sceneLibrary.introScenePath), string.Empty);
        }

        public void LoadMainMenuScene()
        {
            var sceneSetup = PrepareLoadMainMenuSceneInstruction();

            StartSceneSetup(sceneSetup);
        }

        private ASceneSetupInstruction PrepareLoadMainMenuSceneInstruction()
        {
            return new LoadSceneInstruction(Path.GetFileNameWithoutExtension(sceneLibrary.mainMenuScenePath), true);
        }

        public void UnloadMainMenuScene()
        {
            // Makes the core scene active once the main menu scene is gone.
            var sceneSetup = new UnloadSceneInstruction(Path.GetFileNameWithoutExtension(sceneLibrary.mainMenuScenePath), coreSceneName);

            StartSceneSetup(sceneSetup);
        }

        public void LoadCreditsScene()
        {
            var sceneSetup = new LoadSceneInstruction(Path.GetFileNameWithoutExtension(sceneLibrary.creditsScenePath), true);

            StartSceneSetup(sceneSetup);
        }

        public void UnloadCreditsScene()
        {
            var sceneSetup = new UnloadSceneInstruction(Path.GetFileNameWithoutExtension(sceneLibrary.creditsScenePath), coreSceneName);

            StartSceneSetup(sceneSetup);
        }

        /// <summary>
        /// Force-unpauses the core, leaves only the menu controller map enabled, shows the menu and
        /// starts its music; it runs when a transition ends with the main menu as the active scene.
        /// </summary>
        public void ShowMainMenu()
        {
            Core.Instance.UnPauseCore(PauseType.ForceOff);

            gameInput.DisableAllControllerMaps();
            gameInput.EnableControllerMap(ControllerMap.Menu);

            uiManager.ShowMainMenu();

            StartMainMenuSceneMusic();
        }

        public void StopMainMenuSceneMusic()
        {
            musicPlayer.Pause();
            musicPlayer.Clear();
        }

        public void ShowLoadingScreen()
        {
            uiManager.overlay.ShowLoadingScreen();

            // The cursor is hidden but not locked while loading.
            gameInput.SetCursorVisibility(false);
            gameInput.SetCursorLockMode(CursorLockMode.None);
        }

        public void HideLoadingScreen()
        {
            uiManager.overlay.HideLoadingScreen();
        }

        public void LoadScene(string sceneName)
        {
            var sceneSetup = new LoadSceneInstruction(sceneName, true);

            StartSceneSetup(sceneSetup);
        }

        /// <summary>
        /// Creates the slot before loading, so the new game starts in the stage named by
        /// gameParameters.startFromStage.
        /// </summary>
        public void StartNewGameForSaveSlot(int slotId)
        {
            saveManager.CreateNewSaveSlot(slotId);

            StartNewGame();
        }

        private void StartNewGame()
        {
            Stage startStage = Utility.SceneNameToStage(gameParameters.startFromStage);
            
            LoadStage(startStage);
        }

        public void StartGameFromSaveSlot(int slotId)
        {
            saveManager.SetCurrentSaveSlot(slotId);

            StartGameFromCurrentSaveSlot();
        }

        public void StartGameFromCurrentSaveSlot()
        {
            LoadStage(saveManager.CurrentSaveSlot.CurrentStage);
        }

        /// <summary>
        /// Resumes the most recently played slot and falls back to the main menu when there is
        /// none. A slot still at the Prelude loads the Prelude and ignores the requested stage; any
        /// other slot goes straight to that stage.
        /// </summary>
        public void StartGameFromCurrentSaveSlotToStage(Stage stage)
        {
            SaveSlotData lastPlayedSlot = saveManager.FindLastPlayedSaveSlot();
            if (lastPlayedSlot == null)
            {
                LoadMainMenuScene();
            }
            else
            {
                saveManager.SetCurrentSaveSlot(lastPlayedSlot.saveSlotId);
                if (saveManager.CurrentSaveSlot.CurrentStage != Stage.Prelude)
                    LoadStage(stage);
                else LoadStage(saveManager.CurrentSaveSlot.CurrentStage);
            }
        }

        public void LoadStage(Stage stage)
        {
            // Additive async stage load that sets the stage active and extends the loading screen;
            // SetupNewStage runs when it completes.
            ASceneSetupInstruction sceneSetup = new LoadStageASyncInstruction(stage, true, EXTENDED_LOADING_SCREEN_TIME);

            StartSceneSetup(sceneSetup);
        }
        
        /// <summary>
        /// Breaks the current stage down at once, before the switch is queued, so the old
        /// StageManager is already gone while the switch waits its turn. This overload passes
        /// currentStage as the previous stage; the other overload takes it explicitly.
        /// </summary>
        public void SwitchStage(Stage newStage)
        {
            BreakDownStage();

            var sceneSetup = new SwitchStageInstruction(newStage, currentStage, EXTENDED_LOADING_SCREEN_TIME, coreSceneName);

            StartSceneSetup(sceneSetup);
        }
        
        public void SwitchStage(Stage newStage, Stage fromStage)
        {
            BreakDownStage();

            var sceneSetup = new SwitchStageInstruction(newStage, fromStage, EXTENDED_LOADING_SCREEN_TIME, coreSceneName);

            StartSceneSetup(sceneSetup);
        }

        /// <summary>
        /// Tears the stage down right away and queues an unload that reactivates the core scene;
        /// HandleUnloadStageInstruction resets currentStage when that unload completes.
        /// </summary>
        public void UnloadCurrentStage()
        {
            BreakDownStage();

            var sceneSetup = new UnloadStageASyncInstruction(currentStage, coreSceneName);

            StartSceneSetup(sceneSetup);
        }

        public void StartSceneSetup(ASceneSetupInstruction sceneLoadInstruction)
        {
            // Each instruction gets its own coroutine, and the handle is stored on it so
            // StopLoadInstruction can cancel it. Unity runs a coroutine up to its first yield
            // inside StartCoroutine, so the instruction is already queued before SetupCoroutine is
            // assigned.
            sceneLoadInstruction.SetupCoroutine = StartCoroutine(PrepareScene(sceneLoadInstruction));
        }

        private IEnumerator PrepareScene(ASceneSetupInstruction sceneSetupInstruction)
        {
            //normalize game sfx volume and don't update it until the whole setup is done
            audioManager.SetSfxVolume(0);
            OnSceneSetupCoroutineStarted(sceneSetupInstruction);
            
            // Waits until this instruction heads the queue. ASceneSetupInstruction does not
            // override Equals, so this compares identity, and queued instructions run strictly one
            // after another in insertion order.
            while (!currentSceneSetupInstructions[0].Equals(sceneSetupInstruction))
            {
                yield return null;
            }

            assets.ResetLoading();

            yield return sceneSetupInstruction.ExecuteInstruction(assets, sceneLoader);

            yield return OnSceneSetupCoroutineEnded(sceneSetupInstruction);
        }

        private void OnSceneSetupCoroutineStarted(ASceneSetupInstruction sceneSetupInstruction)
        {
            // The loading screen is shown only when the queue is empty and the scene name is
            // exactly intro's opposite case, so an instruction joining a running queue reuses the
            // screen that is already up, and a scene named intro gets none.
            if (currentSceneSetupInstructions.Count == 0 && !sceneSetupInstruction.SceneName.Equals("intro"))
            {
                ShowLoadingScreen();
            }

            // An unload cancels a queued or running plain or async load of the same scene. Only
            // the first matching load found is cancelled.
            if (sceneSetupInstruction is UnloadSceneInstruction)
            {
                RemoveLoadInstructionForScene(sceneSetupInstruction.SceneName);
            }
            
            currentSceneSetupInstructions.Add(sceneSetupInstruction);
        }

        private void RemoveLoadInstructionForScene(string sceneName)
        {
            var loadInstruction = FindLoadInstructionForScene(sceneName);
            
            if (loadInstruction != null)
                StopLoadInstruction(loadInstruction);
        }

        private ASceneSetupInstruction FindLoadInstructionForScene(string sceneName)
        {
            return currentSceneSetupInstructions.Find((currentInstruction) => CompareLoadInstructionForScene(currentInstruction, sceneName));
        }

        private bool CompareLoadInstructionForScene(ASceneSetupInstruction sceneSetupInstruction, string sceneName)
        {
            return (sceneSetupInstruction is LoadSceneInstruction || sceneSetupInstruction is LoadSceneASyncInstruction) && sceneSetupInstruction.SceneName.Equals(sceneName);
        }

        /// <summary>
        /// Stopping the coroutine means OnSceneSetupCoroutineEnded never runs for it, so the entry
        /// must be removed here or the queue would wait on it forever. SetupCoroutine can still be
        /// null if the stop comes before StartSceneSetup stored it; then only the queue entry is
        /// removed.
        /// </summary>
        private void StopLoadInstruction(ASceneSetupInstruction sceneSetupInstruction)
        {
            Coroutine coroutine = sceneSetupInstruction.SetupCoroutine;
            if (coroutine != null)
                StopCoroutine(coroutine);

            currentSceneSetupInstructions.Remove(sceneSetupInstruction);
        }

        /// <summary>
        /// Transition work runs before the instruction leaves the queue. Completion work, meaning
        /// input, sfx volume and hiding the loading screen, runs only if this was the last queued
        /// instruction.
        /// </summary>
        private IEnumerator OnSceneSetupCoroutineEnded(ASceneSetupInstruction sceneSetupInstruction)
        {
            if (sceneSetupInstruction.IsStage)
            {
                HandleStageTransition(sceneSetupInstruction);
            }
            else
            {
                HandleSceneTransition();
            }

            currentSceneSetupInstructions.Remove(sceneSetupInstruction);

            if (!IsLoading) 
            {
                yield return HandleFinishedLoading(sceneSetupInstruction);
            }
        }

        /// <summary>
        /// Runs with the last instruction to finish. A positive extended time is waited out only
        /// for stages, and a stage with zero extended time is finalized at once. For example, a
        /// stage load (0.5) extends the screen and then enables input, while a main menu load (0,
        /// not a stage) only restores sfx volume and hides the screen.
        /// </summary>
        private IEnumerator HandleFinishedLoading(ASceneSetupInstruction sceneSetupInstruction)
        {
            if (sceneSetupInstruction.ExtendedLoadingTime > 0)
            {
                yield return WaitForExtendedLoadingTime(sceneSetupInstruction);
            }
            else if (sceneSetupInstruction.IsStage)
            {
                HandleStageFullyLoaded();
            }

            audioManager.SetSfxVolume(saveManager.Settings.audioSettings.sfxVolume);

            HideLoadingScreen();
            
            // if the last scene load instruction was an intro, going back to the intro is done
            if (sceneSetupInstruction is LoadSceneInstruction && sceneSetupInstruction.SceneName.Equals(Path.GetFileNameWithoutExtension(sceneLibrary.introScenePath)))
            {
                isGoingBackToIntro = false;
            }
        }

        private IEnumerator WaitForExtendedLoadingTime(ASceneSetupInstruction sceneSetupInstruction)
        {
            if (sceneSetupInstruction.IsStage)
            {
                yield return stageManager.ExtendLoadingScreen(sceneSetupInstruction.ExtendedLoadingTime);
                
                HandleStageFullyLoaded();
            }
        }

        private void HandleStageFullyLoaded()
        {
            // Player input stays off while the stage manager reports the player in a sequence; the
            // game cursor mode is set either way.
            if (!stageManager.IsPlayerInSequence) 
            {
                EnablePlayerInput();
            }

            gameInput.SetGameCursorMode();
        }

        /// <summary>
        /// Switches and loads build a new stage and unloads reset to no stage; any other stage
        /// instruction type does nothing here.
        /// </summary>
        private void HandleStageTransition(ASceneSetupInstruction sceneSetupInstruction)
        {
            if (sceneSetupInstruction is SwitchStageInstruction)
            {
                HandleSwitchStageInstruction((SwitchStageInstruction)sceneSetupInstruction);
            }
            else if (sceneSetupInstruction is LoadStageASyncInstruction)
            {
                HandleLoadStageInstruction((LoadStageASyncInstruction)sceneSetupInstruction);
            }
            else if (sceneSetupInstruction is UnloadStageASyncInstruction)
            {
                HandleUnloadStageInstruction();
            }
        }

        private void HandleSwitchStageInstruction(SwitchStageInstruction switchStageInstruction)
        {
            SetupNewStage(switchStageInstruction.PreviousStage, switchStageInstruction.NewStage);
        }
    
        private void HandleLoadStageInstruction(LoadStageASyncInstruction loadStageASyncInstruction)
        {
            // The previous stage is NONE because a direct load does not come from another stage;
            // the new stage is derived from the scene name.
            Stage newStage = Utility.SceneNameToStage(loadStageASyncInstruction.SceneName);
            
            SetupNewStage(Stage.NONE, newStage);
        }

        private void HandleUnloadStageInstruction()
        {
            currentStage = Stage.NONE;
            Core.Instance.AudioManager.SetStageAudio(Stage.NONE);
            
            if (Utility.IsActiveSceneMainMenuScene)
            {
                ShowMainMenu();
            }
        }

        private void HandleSceneTransition()
        {
            if (Utility.IsActiveSceneMainMenuScene) 
            {
                ShowMainMenu();
            }
        }

        // ReSharper disable once ParameterHidesMember
        public void SetupNewStage(Stage previousStage, Stage newStage)
        {
            // Any exception from UI creation or stage setup goes to Core's in-game handler instead
            // of escaping the transition coroutine. currentStage changes only after SetupStage
            // returns, so on failure it keeps its old value and the disconnect handler is not
            // attached.
            try
            {
                Core.Instance.UnPauseCore(PauseType.ForceOff);

                GamePrefabLoader gamePrefabLoader = assets.GetAssetsLoader<GamePrefabLoader>();

                uiManager.InstantiateStageSceneUI(gamePrefabLoader.GameplayUIPrefab);

                stageManager = new StageManager(saveManager, 
                                                this, 
                                                assets, 
                                                gameInput,
                                                Core.Instance.chapterMusic,
                                                Core.Instance.Platform.Achievements,
                                                downloadableContent);

                stageManager.SetupStage(previousStage, newStage, characterDownloadableContent);

                currentStage = newStage;

                // Paired with the unsubscribe in BreakDownStage, so the handler is attached once
                // per stage that was built.
                GameInput.OnControllerDisconnected += OnControllerDisconnected;
            }
            catch (Exception exception)
            {
                HandleExceptionInStageSetup(exception);
            }
        }

        private void EnablePlayerInput()
        {
            // if we're going back to intro do not enable input
            if (isGoingBackToIntro) return;

            // All maps are turned off first, so only the in-game and global maps remain enabled.
            gameInput.DisableAllControllerMaps();
            gameInput.EnableControllerMaps(IN_GAME_INPUT_MAPS);
        }

        private void HandleExceptionInStageSetup(Exception exception)
        {
            Core.Instance.HandleExceptionInGame(exception);
        }

        private void BreakDownStage()
        {
            // The core is force-paused before tweens, the stage manager, gameplay UI and looping
            // sfx are torn down; SetupNewStage force-unpauses it later.
            Core.Instance.PauseCore(PauseType.Forced);

            KillSceneSpawnedTweens();

            DisposeStageManager();

            uiManager.DisposeGameplayMenu();

            audioManager.ClearAllGameplayLoopingSfx();

            GameInput.OnControllerDisconnected -= OnControllerDisconnected;
        }

        private void KillSceneSpawnedTweens()
        {
            // Pauses every tween, then kills those that have an id and whose string id lacks
            // Animation_. Tweens with no id, or with that marker, survive but stay paused.
            DOTween.PauseAll();
            
            // A null result is treated as no paused tweens.
            List<Tween> tweens = DOTween.PausedTweens() ?? new List<Tween>();

            for (int i = 0; i < tweens.Count; i++)
            {
                if (tweens[i] != null && tweens[i].id != null && !tweens[i].stringId.Contains("Animation_"))
                {
                    tweens[i].Kill();
                }
            }
        }

        /// <summary>
        /// Clears only the given bits and unpauses the core for that type. Mouse state, player
        /// input and audio come back only once no bits remain; for example, a mask of 5 unpaused
        /// with 1 leaves 4, so the method returns early.
        /// </summary>
        public void UnPauseGame(PauseType pauseType)
        {
            if (isGamePaused == 0) return;

            isGamePaused &= ~(int) pauseType;

            Core.Instance.UnPauseCore(pauseType);

            if (isGamePaused != 0) return;

            RestoreMouseInputState();
            
            stageManager.RestorePlayerInputFromPause();
            
            audioManager.EndForcedVolume();
            
            // Looping sfx resume only if the core is no longer paused as well.
            if (!Core.Instance.IsCorePaused)
            {
                audioManager.ResumeAllGameplayLoopingSfx();
            }
        }

        public void PauseGame(PauseType pauseType)
        {
            // Pausing is ignored while the loading screen is up.
            if (uiManager.Overlay.IsShowingLoadingScreen) return;

            // If the game is already paused, or a sequence transition is running for any type but
            // Prompt, the type is only added to the mask and the core paused, with no switch to
            // menu maps. Otherwise this is the first pause: menu maps replace the in-game ones,
            // the mask becomes exactly pauseType, looping sfx pause and, within a stage, forced
            // volume begins.
            if (isGamePaused != 0 || (SequenceHandler.instance.IsInSequenceTransition() && pauseType != PauseType.Prompt))
            {
                isGamePaused |= (int) pauseType;

                Core.Instance.PauseCore(pauseType);

                return;
            }

            Core.Instance.PauseCore(pauseType);

            EnableUIControllerMaps();
            
            isGamePaused = (int) pauseType;

            audioManager.PauseAllGameplayLoopingSfx();
            
            if (IsPlayingInStage)
            {
                audioManager.BeginForcedVolume();
            }
        }

        internal void ShowErrorAndReturnToIntro(string errorMessageToShow)
        {
            // The flag limits this to one popup per return and blocks player input until the intro
            // load finishes; pressing OK calls GoBackToIntro.
            if (isGoingBackToIntro) return;

            isGoingBackToIntro = true;

            if (errorMessageToShow == null) errorMessageToShow = "DEFAULT_RETURN_POPUP";

            EnableUIControllerMaps();
            uiManager.Overlay.ShowPopup(errorMessageToShow, "BT_OK", GoBackToIntro);
        }

        /// <summary>
        /// Force-clears the pause, closes any open menu and queues the unloads and the intro load.
        /// It then logs out in a coroutine once saving is done, and scene loads wait on
        /// waitForSaveAndLogout meanwhile.
        /// </summary>
        public void GoBackToIntro()
        {
            UnPauseGame(PauseType.ForceOff);

            if (uiManager.IsShowingAnyMenu) uiManager.DisableCurrentMenu();

            // the core scene is an exception since none of the UI etc is instantiated in core
            if (currentStage == Stage.NONE || currentStage == Stage.MAX)
            {
                GoBackToIntroFromAnyScene();
            }
            else
            {
                GoBackToIntroFromStage();
            } 

            StartCoroutine(WaitForSaveAndLogoutUser());
        }

        internal IEnumerator WaitForSaveAndLogoutUser()
        {
            waitForSaveAndLogout = true;
            yield return Core.Instance.WaitForSavingToBeDone();
            Core.Instance.Platform.User.LogOut();
            waitForSaveAndLogout = false;
        }

        /// <summary>
        /// Saves before the unload tears the stage down; the main menu load is queued after the
        /// stage unload and runs once that unload completes.
        /// </summary>
        public void QuitCurrentGameSession()
        {
            SaveBeforeStageExit();
            UnPauseGame(PauseType.ForceOff);
            UnloadCurrentStage();
            LoadMainMenuScene();
        }

        public void SaveBeforeStageExit()
        {
            saveManager.SaveBeforeStageExit();
        }

        public void RestoreMouseInputState()
        {
            // In a stage, the UI cursor is used only when an open menu allows mouse input; outside
            // a stage the UI cursor is always used.
            if (IsPlayingInStage) RestoreGameMouseInputState();
            else gameInput.SetUICursorMode();
        }

        public void GoToCreditsFromStage()
        {
            SaveBeforeStageExit();
            UnloadCurrentStage();
            
            // Enables the menu map without disabling the others; the credits load is queued behind
            // the stage unload.
            gameInput.EnableControllerMap(ControllerMap.Menu);

            LoadCreditsScene();
        }

        private void RestoreGameMouseInputState()
        {
            if (uiManager.IsShowingAnyMenu && uiManager.AllowMouseInputInCurrentMenu)
            {
                gameInput.SetUICursorMode();
            }
            else
            {
                gameInput.SetGameCursorMode();
            }
        }

        private void EnableUIControllerMaps()
        {
            gameInput.DisableAllControllerMaps();
            gameInput.EnableControllerMaps(MENU_INPUT_MAPS);
        }

        private void OnControllerDisconnected(ControllerType controllerType, int controllerId)
        {
        }

        private void GoBackToIntroFromAnyScene()
        {
            string currentSceneName = SceneManager.GetActiveScene().name;

            // the core scene can not be unloaded directly so we need to stop all pending loads for the core scene.
            if (!currentSceneName.Equals("core"))
            {
                // An empty target leaves the active scene as it is; the intro load queued next
                // sets the intro active.
                var unloadScene = new UnloadSceneInstruction(currentSceneName, string.Empty);

                StartSceneSetup(unloadScene);
            }
            else
            {
                // Iterates backward because StopLoadInstruction removes entries from the same
                // list.
                for (int i = currentSceneSetupInstructions.Count - 1; i >= 0; i--)
                {
                    StopLoadInstruction(currentSceneSetupInstructions[i]);
                }
            }

            LoadIntro();
        }

        private void GoBackToIntroFromStage()
        {
            // Saves, tears down and unloads the stage, then loads the intro; the queue runs the
            // unload before the intro load.
            SaveBeforeStageExit();
            UnloadCurrentStage();
            LoadIntro();
        }

        private void StartMainMenuSceneMusic()
        {
            musicLibraryPlayer.AddTrackByID(MusicTrackID.MainMenu_Music);
            musicLibraryPlayer.StartTrackByID(MusicTrackID.MainMenu_Music);
        }

        public float GetCurrentLoadingProgress()
        {
            // Reports the front instruction's progress while loading, then the stage manager's
            // extended-screen progress if it is extending, and otherwise 0.
            if (IsLoading)
            {
                return currentSceneSetupInstructions[0].GetLoadingProgress(assets);
            }
            else if (stageManager != null && stageManager.IsExtendingLoadingScreen)
                return stageManager.GetExtendedLoadingScreenProgress();

            return 0f;
        }
    }
}
