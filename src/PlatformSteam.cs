/*
 * Steam implementation of the platform. The constructor creates Steam storage, user, achievements,
 * downloadable content and an error handler around one shared SteamCallbackManager, and it
 * subscribes to overlay events. Init keeps the input objects the overlay handler needs. Update
 * runs queued Steam commands after the base storage check. When the overlay opens, UI and game
 * input are switched off, and they are restored when it closes.
 */
using System;
using Steamworks;
using UnityEngine;
using UnityEngine.Diagnostics;
using Rewired.Integration.UnityUI;

namespace Reptile
{
    public class PlatformSteam : APlatform
    {
        public const string PLATFORM_STEAM_NAME = "Steam";
        public const uint STEAM_ID = 0;

        private RewiredStandaloneInputModule rewiredStandaloneInputModule;

        private GameInput gameInput;

        protected Callback<GameOverlayActivated_t> gameOverlayActivated;
        /// <summary>
        /// Passed to StorageSteam and pumped by Update, so commands queued on it run within the
        /// game loop.
        /// </summary>
        private SteamCallbackManager steamCallbackManager;

        /// <summary>
        /// Holds the controller map categories that were enabled when the overlay opened, for
        /// restoring when it closes; it starts as INVALID_COLLECTION.
        /// </summary>
        GameInput.PlayerControllerMapIDCollection lastActiveInputMaps = GameInput.PlayerControllerMapIDCollection.INVALID_COLLECTION;

        public PlatformSteam()
        {
            platformName = PLATFORM_STEAM_NAME;
            steamCallbackManager = new SteamCallbackManager();
            storage = new StorageSteam(Application.persistentDataPath, steamCallbackManager);
            user = new UserSteam();
            achievements = new AchievementsSteam();
            downloadableContent = new DownloadableContentSteam();

            errorHandler = new RegularErrorHandler(Core.Instance.errorQueuePrefab, storage);

            gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }

        public override void Init(SaveManager saveManager, RewiredStandaloneInputModule rewiredStandAloneInputModule, PlatformData platformData,
            GameInput gameInput, UIManager uiManager, AudioManager audioManager, IGameTextLocalizer localizer, AchievementLibrary achievementLibrary, DownloadableContentLibrary downloadableContentLibrary)
        {
            // Base Init calls SetRewiredEventSystemParameters, which stores the input module, and
            // gameInput is stored afterwards, so both are set only after Init returns.
            base.Init(saveManager, rewiredStandAloneInputModule, platformData, gameInput, uiManager, audioManager, localizer, achievementLibrary, downloadableContentLibrary);
            this.gameInput = gameInput;
        }

        public override void Dispose()
        {
            base.Dispose();
            steamCallbackManager.Dispose();
        }

        public override void Update()
        {
            base.Update();
            steamCallbackManager.ExecuteCurrentCommands();
        }

        private void OnGameOverlayActivated(GameOverlayActivated_t callback)
        {
            if (callback.m_bActive != 0)
            {
                rewiredStandaloneInputModule.gameObject.SetActive(false);
                // Saved before disabling, since DisableAllControllerMaps would leave nothing to
                // record.
                lastActiveInputMaps = gameInput.GetAllCurrentEnabledControllerMapCategoryIDs();

                gameInput.DisableAllControllerMaps();
                Core core = Core.Instance;
                // Input stays disabled even when no pause menu is shown, such as during a loading
                // screen or with no stage loaded.
                if (core.UIManager.Overlay.IsShowingLoadingScreen || core.BaseModule.CurrentStage == Stage.NONE)
                {
                    return;
                }
                core.UIManager.ShowPauseMenu();
            }
            else
            {
                rewiredStandaloneInputModule.gameObject.SetActive(true);
                gameInput.EnableControllerMaps(lastActiveInputMaps.controllerMapCategoryIDs);
            }
        }

        public override void HandleExceptionInGame(Exception exception)
        {
            Debug.LogException(exception);
            // Logs first so the exception reaches the log before the abort.
            Utils.ForceCrash(ForcedCrashCategory.Abort);
        }

        protected override void SetRewiredEventSystemParameters(RewiredStandaloneInputModule rewiredStandaloneInputModule)
        {
            this.rewiredStandaloneInputModule = rewiredStandaloneInputModule;
            // Mouse input is enabled except on devices that support touch, and touch input is
            // disabled.
            this.rewiredStandaloneInputModule.allowMouseInput = true;
            this.rewiredStandaloneInputModule.allowMouseInputIfTouchSupported = false;
            this.rewiredStandaloneInputModule.allowTouchInput = false;
        }
    }
}
