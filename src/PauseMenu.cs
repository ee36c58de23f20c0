/*
 * Drives the in-game pause menu: pausing the game, filling in stage stats, showing a rotatable
 * minimap and resuming. PauseFromGame sets worldHandler, turns off the gameplay camera and pauses
 * through BaseModule. Activate, which needs Init and PauseFromGame to have run, then sizes the
 * minimap render texture and checks for a dream encounter, which decides the REP text and whether
 * the minimap shows. While the minimap shows, Update feeds zoom and rotation input to the map
 * controller every frame. ResumeCurrentGame only sets resumingGame and hides the menu; Deactivate
 * sees that flag and runs ActivateGame, which restores the camera and map state and unpauses.
 */
using System.Globalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;

namespace Reptile
{
    /// <summary>
    /// Class handling the pause menu in game.
    /// </summary>
    public class PauseMenu : AMenuController, IPointerDownHandler, IPointerUpHandler
    {
        public override void Activate()
        {
            base.Activate();
            
            mapControllerInstance = Mapcontroller.Instance;
            Resolution currentResolution = Core.Instance.SaveManager.Settings.videoSettings.GetResolution();
            // Reallocates only when the saved resolution differs from the one the current texture
            // was sized for, so the minimap follows a resolution change made in settings.
            if(resolutionBaseUsedForMiniMap.width != currentResolution.width 
                || resolutionBaseUsedForMiniMap.height != currentResolution.height)
            {
                AllocateMinimapRenderTexture(currentResolution);
            }
            foundMapInStage = Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().mapFound;
            
            bool inDream = false;
            DreamEncounter dreamEncounter = worldHandler.SceneObjectsRegister.RetrieveDreamEncounter();
            
            // In a dream only when an encounter is running and it equals the registered dream
            // encounter; with no current encounter this stays false.
            inDream = (worldHandler.currentEncounter != null) && worldHandler.currentEncounter.Equals(dreamEncounter);
            
            RefreshLabels(inDream);
            DetermineMinimapVisibility(inDream);
        }
        public override void Deactivate()
        {
            base.Deactivate();

            // Only ResumeCurrentGame sets this flag, so any other deactivation leaves the game
            // paused; it is cleared after use so a later deactivation doesn't unpause again.
            if (resumingGame)
            {
                ActivateGame();
                resumingGame = false;
            }
        }
        
        public void OnPointerDown(PointerEventData pointerEventData)
        {
            // Holding the right mouse button lets mouse input rotate the minimap; see
            // UpdateMapController.
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                dragCamera = true;
            }
        }
        public void OnPointerUp(PointerEventData pointerEventData)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                dragCamera = false;
            }
        }
        
        public void Init(UIManager uIManager, GameInput gameInput, BaseModule baseModule, SaveManager saveManager, IGameTextLocalizer localizer)
        {
            this.uIManager = uIManager;
            this.gameInput = gameInput;
            this.baseModule = baseModule;
            this.saveManager = saveManager;
            this.localizer = localizer;

            currentCulture = CultureInfo.CurrentCulture;
            textMeshProMenuButtons = gameObject.GetComponentsInChildren<TextMeshProMenuButton>();
            // Allocated here so the minimap has a target before the first Activate, which
            // reallocates only on a resolution change.
            AllocateMinimapRenderTexture(saveManager.Settings.videoSettings.GetResolution());
        }

        public void PauseFromGame()
        {
            if (worldHandler == null)
                worldHandler = WorldHandler.instance;
                
            // Remembers whether the gameplay camera was on, so ActivateGame restores that exact
            // state instead of always enabling it.
            cameraActiveBeforePause = worldHandler.CurrentCamera.enabled; 
            worldHandler.CurrentCamera.enabled = false;
            baseModule.PauseGame(PauseType.PauseMenu);
        }

        public void AllocateMinimapRenderTexture(Resolution resolution)
        {
            resolutionBaseUsedForMiniMap = resolution;
            // Sizes the minimap texture as a fixed fraction of the screen: at 1920x1080,
            // 1920/2.6966 gives 712 and 1080/1.7308 gives 623 after truncation.
            int renderTextureWidth = (int)(resolutionBaseUsedForMiniMap.width / 2.6966f);  
            int renderTextureHeight = (int)(resolutionBaseUsedForMiniMap.height / 1.7308f); 
            minimapHighresTexture = new RenderTexture(renderTextureWidth, renderTextureHeight,
                GraphicsFormat.R8G8B8A8_UNorm, GraphicsFormat.D16_UNorm);
        }

        #region UI Callbacks
        public void QuitCurrentGame()
        {
            // Quits only while no menu button is blinking; unlike the other callbacks it does not
            // check IsTransitioning.
            if (HasConfirmedAction())
                return;

            baseModule.QuitCurrentGameSession();
        }

        public void ResumeCurrentGame()
        {
            // The resumingGame check stops a second press from hiding the menu again before
            // Deactivate clears the flag.
            if (!CanSelectAction() || resumingGame)
                return;
            
            resumingGame = true;
            uIManager.HidePauseMenu();
        }

        public void ShowOptionsMenu()
        {
            if (!CanSelectAction())
                return;
            
            // The map camera is turned off while options show; SetupMinimap, run from Activate, is
            // what enables it again.
            uIManager.DisableCurrentMenu();
            mapControllerInstance.DisableMapCamera();
            uIManager.ShowOptionsMenu();
        }
        #endregion

        #region Lifecycle Callbacks
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Asks the UI manager to pop this menu if present, skipping that when the manager is
            // gone or not initialized.
            if (uIManager != null && uIManager.IsInitialized)
                uIManager.AbsolutePopIfPresent(this);
            
            gameInput = null;
            baseModule = null;
            uIManager = null;
            saveManager = null;
            mapControllerInstance = null;
        }
        
        private void Update()
        {
            if (showMinimap)
            {
                UpdateMapController();
            }
        }

        protected override void HandlePressedBackButton()
        {
            base.HandlePressedBackButton();
            
            if (IsTransitioning)
                return;
            
            // The cancel sound plays only while the event system sends navigation events; the
            // resume attempt runs either way.
            if(UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents)
                mn.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel);
            
            ResumeCurrentGame();
        }
        #endregion

        private void UpdateMapController()
        {
            // Zoom applies every frame from any active control type, scaled by frame time.
            mapControllerInstance.CameraZoom
                += gameInput.GetAxis(GameInput.GameActions.PAUSE_ZOOM, GameInput.ControlTypes.CurrentlyActive) * Time.deltaTime;

            // Rotation needs the right mouse button held unless player one uses a joystick. With
            // the multiplier of 80, a full axis at 60 frames per second adds about 1.33 to an
            // offset each frame.
            if (dragCamera || gameInput.IsPlayerControllerJoystick(GameInput.PlayerNumber.ONE))
            {
                mapControllerInstance.CameraRotateYOffset += gameInput.GetAxis(GameInput.GameActions.PAUSE_ROTATE_Y, GameInput.ControlTypes.CurrentlyActive) * MAP_CONTROLLER_INPUT_MULTIPLIER * Time.deltaTime;
                mapControllerInstance.CameraRotateXOffset += gameInput.GetAxis(GameInput.GameActions.PAUSE_ROTATE_X, GameInput.ControlTypes.CurrentlyActive) * MAP_CONTROLLER_INPUT_MULTIPLIER * Time.deltaTime;
            }
        }

        #region Updating UI Stats
        private void RefreshLabels(bool inDream)
        {
            SaveSlotData saveSlot = saveManager.CurrentSaveSlot;
            StageProgress currentStageProgress = saveSlot.GetCurrentStageProgress();

            currentStageText.text = localizer.GetStageName(currentStageProgress.stageID);
            highestComboValueText.text = FormattingUtility.FormatPlayerScore(currentCulture, currentStageProgress.highestCombo);
            currentObjectiveText.text = localizer.GetObjectiveText(saveSlot.CurrentStoryObjective);
            RefreshCurrentRepText(currentStageProgress, inDream);
            RefreshCurrentCollectablesText(currentStageProgress);
        }

        /// <summary>
        /// Three display cases: a required REP above zero shows reputation against that target, so
        /// 7 of 45 prints 007/045; otherwise, with the stage map found and outside a dream,
        /// reputation against the stage total; otherwise reputation alone. The 000 format pads to
        /// three digits but never cuts longer values.
        /// </summary>
        private void RefreshCurrentRepText(StageProgress currentStageProgress, bool inDream)
        {
            if (worldHandler.requiredREP > 0)
            {
                currentRepText.text = string.Format(currentCulture, "{0:000}/{1:000}",
                             currentStageProgress.reputation,
                             worldHandler.requiredREP);
            }                
            else if((foundMapInStage) && (!inDream))
            { 
                currentRepText.text = string.Format(currentCulture, "{0:000}/{1:000}", 
                              currentStageProgress.reputation, 
                              worldHandler.totalREPInCurrentStage);
            }
            else
            { 
                currentRepText.text = string.Format(currentCulture, "{0:000}",
                              currentStageProgress.reputation);                
            }
        }
        
        private void RefreshCurrentCollectablesText(StageProgress currentStageProgress)
        { 
            // Adds vending machines whose rewards include an unlockable drop to the stage's
            // collectable totals. Each UNLOCKABLE_DROP entry counts on its own and checks the same
            // machine's unlockableDrop, so a machine listing it twice adds two to the total and,
            // once unlocked, two found.
            int vendingMachinesCountDreams = 0;
            int vendingMachinesUnlockedDreams = 0;
            
            VendingMachine[] machines = Object.FindObjectsOfType<VendingMachine>();
            for (int i = 0; i<machines.Length; i++)
            {
                for (int j = 0; j<machines[i].rewards.Length; j++)
                { 
                    if (machines[i].rewards[j] == VendingMachine.Reward.UNLOCKABLE_DROP)
                    { 
                        vendingMachinesCountDreams++;
                        if (Core.Instance.Platform.User.GetUnlockableSaveDataFor(machines[i].unlockableDrop.GetComponent<Pickup>().unlock).IsUnlocked)
                        {
                            vendingMachinesUnlockedDreams++;
                        }  
                    }
                }
            }
            // Example: 10 of 40 stage collectables found plus two dream drops, one of them
            // unlocked, prints 011/042.
            collectablesCountText.text = string.Format(currentCulture, "{0:000}/{1:000}",
                              (currentStageProgress.GetCollectableFoundCount() + vendingMachinesUnlockedDreams),
                              (currentStageProgress.GetCollectableCount() + vendingMachinesCountDreams));
        }
        #endregion

        #region Minimap-related
        private void SetupMinimap()
        {            
            minimapDisplay.gameObject.SetActive(true);
            // The same texture goes to the RawImage and to the map camera, so what that camera
            // renders is what the menu shows.
            minimapDisplay.texture = minimapHighresTexture;
            
            mapControllerInstance.SetCameraRenderTexture(minimapHighresTexture);
            mapControllerInstance.SetMapCameraBackgroundColor(minimapBackgroundColor);
            mapControllerInstance.EnableMapCamera();
            mapControllerInstance.SetMapCameraToInGameCamera();
            mapControllerInstance.SetMapGradient(minimapLowColor, minimapHighColor);
            mapControllerInstance.CurrentCameraMode = Mapcontroller.CameraModes.FollowPlayerPauseScreen;
        }

        private void DisableMinimap()
        {
            minimapDisplay.gameObject.SetActive(false);
        }

        private void DetermineMinimapVisibility(bool inDream)
        {
            // Outside dreams the minimap shows, and the map icon only when the stage map was
            // found; in dreams both are hidden.
            showMinimap = !inDream;
            bool showMapIcon = false;
            
            if (showMinimap)
            {
                SetupMinimap();
                showMapIcon = foundMapInStage;
            } else
            {
                DisableMinimap();
                
            }
            mapIcon.enabled = showMapIcon;
        }

        /// <summary>
        /// After unpausing, the map camera stays on only if the player's phone is using the
        /// minimap, so the enable forced by SetupMinimap does not carry into gameplay.
        /// </summary>
        private void DetermineInGameMinimapCameraActivation()
        {
            if (worldHandler.GetCurrentPlayer().phone.IsUsingMinimap)
            {
                mapControllerInstance.EnableMapCamera();
            }
            else
            {
                mapControllerInstance.DisableMapCamera();
            }
        }
        #endregion

        /// <summary>
        /// An action is selectable only outside a menu transition and while no button is already
        /// blinking from an earlier confirm.
        /// </summary>
        private bool CanSelectAction()
        {
            if (IsTransitioning)
                return false;

            if (HasConfirmedAction())
                return false;
            
            return true;
        }

        /// <summary>
        /// A blinking button marks an already confirmed choice; with an empty button array this
        /// returns false.
        /// </summary>
        private bool HasConfirmedAction()
        {
            for (int i = 0; i < textMeshProMenuButtons.Length; i++)
            {
                if (textMeshProMenuButtons[i].IsBlinking)
                    return true;
            }

            return false;
        }

        private void ActivateGame()
        {
            worldHandler.CurrentCamera.enabled = cameraActiveBeforePause;
            // Reset to true after the restore, so a later resume without a new PauseFromGame turns
            // the camera on.
            cameraActiveBeforePause = true;           
            
            // Runs only if the minimap was shown, since only then did SetupMinimap force the map
            // camera on.
            if (showMinimap)
                DetermineInGameMinimapCameraActivation();
            
            mapControllerInstance.RestoreDefaultMapControllerState();
            baseModule.UnPauseGame(PauseType.PauseMenu);
        }

        private bool cameraActiveBeforePause = true;
        private bool showMinimap = true;

        [SerializeField]
        private Color minimapLowColor = Color.red;
        [SerializeField]
        private Color minimapHighColor = Color.yellow;
        [SerializeField]
        private Color minimapBackgroundColor = new Color(0, 0, 0, 0);
        [SerializeField]
        private TextMeshProUGUI currentStageText;
        [SerializeField]
        private TextMeshProUGUI highestComboValueText;
        [SerializeField]
        private TextMeshProUGUI currentRepText;
        [SerializeField]
        private TextMeshProUGUI currentObjectiveText;
        [SerializeField]
        private Image mapIcon;
        [SerializeField]
        private RawImage minimapDisplay;
        [SerializeField]
        private GameObject optionsMenuButton;
        [SerializeField]
        private TextMeshProUGUI collectablesCountText;

        /// <summary>
        /// Scales only the rotate axes in UpdateMapController; zoom is not multiplied.
        /// </summary>
        private const int MAP_CONTROLLER_INPUT_MULTIPLIER = 80;
        
        private GameInput gameInput;
        private BaseModule baseModule;
        private SaveManager saveManager;
        private Mapcontroller mapControllerInstance;
        private RenderTexture minimapHighresTexture;
        /// <summary>
        /// Resolution the current minimap texture was sized from; Activate compares against it to
        /// decide on reallocation.
        /// </summary>
        private Resolution resolutionBaseUsedForMiniMap;
        private CultureInfo currentCulture;
        private WorldHandler worldHandler;
        private IGameTextLocalizer localizer;

        private bool dragCamera = false;
        private bool resumingGame = false;
        /// <summary>
        /// Read from the current stage progress on each Activate; it selects the REP total text and
        /// shows the map icon.
        /// </summary>
        private bool foundMapInStage = false;
    }
}
