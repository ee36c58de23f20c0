/*
 * Builds and owns the game's UI hierarchy and fronts the menu stack kept by
 * MenuNavigationController. Init must run first: it creates the event system, initialises
 * navigation, instantiates the overlay, sets up button glyph helpers and registers a Rewired
 * callback. Scene loaders then call InstantiateMainMenuSceneUI or InstantiateStageSceneUI, which
 * instantiate prefabs under this transform, collect their menu components and initialise them with
 * shared services. Most show, hide, push and pop methods forward to the navigation controller.
 * Update polls the pause and cancel buttons, and the button callback refocuses the top menu at end
 * of frame when nothing is selected.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Reptile
{
	public class UIManager : MonoBehaviour
	{
        public GameObject overlayUIRootPrefab;
        public GameObject mainMenuUIPrefab;
        public GameObject optionsMenuUIPrefab;
        public GameObject optionsMenuUIConsolesPrefab;
        public GameObject uiEventSystemPrefab;
        public GameObject debugUIPrefab;
        public GameObject saveSlotsMenuUIPrefab;
        public Phone.PhoneContacts characterInfo;

		/// <summary>
		/// Canvas component of the gameplay UI root, assigned in InitGameMenu.
		/// </summary>
		internal Canvas canvas;

        internal Overlay overlay;

		internal DieMenu dieMenu;
		internal PauseMenu pauseMenu;
        internal OptionsMenu optionsMenu;
		internal EffectsUI effects;
		internal GameplayUI gameplay;
		internal DialogueUI dialogueUI;
        internal CharacterSelectUI characterSelectUI;
        internal DanceAbilityUI danceAbilityUI;
        internal TaxiUI taxiUI;

        internal SaveSlotMenu saveSlotsMenu;

        internal MainMenuManager mainMenu;

        internal DebugMenuController debugMenuUIRoot;

        internal GameNotificationUI gameNotificationUI;

        internal StyleSwitchMenu styleSwitchUI;

        internal OutfitSwitchMenu outfitSwitchUI;

		/// <summary>
		/// Parent for every instantiated UI root; set to this transform in Init before any root is
		/// created.
		/// </summary>
		private Transform UIRoot;

        private GameObject overlayUIRoot;
        private GameObject gameplayMenuUIRoot;
        private GameObject optionsMenuUIRoot;
        private GameObject saveslotMenuUIRoot;

		IGameTextLocalizer gameTextLocalizer;
		SaveManager saveManager;
        TextMeshProButtonSpriteHandler buttonSpriteHandler;
		TextMeshProButtonGlyphFormatter buttonGlyphFormatter;
        GameInput gameInput;
        MenuNavigationController menuNavigationController;

        BaseModule baseModule;

		EventSystem uiEventSystem;

		/// <summary>
		/// Non-null while an end-of-frame refocus is pending, so several presses in one frame start
		/// only one coroutine.
		/// </summary>
		Coroutine forceForcusOnTopMenuEndOfFrameCoroutine;

		/// <summary>
		/// Set at the very start of Init and cleared in OnDestroy; it says Init was entered, not
		/// that it finished.
		/// </summary>
		bool isInitialized;

        public Overlay Overlay
        {
            get { return overlay; }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        public bool IsShowingAnyMenu
        {
            get { return menuNavigationController.IsShowingAnyMenu; }
        }

		public bool AllowMouseInputInCurrentMenu
        {
            get { return menuNavigationController.CurrentMenuAllowsMouseInput; }
        }

		/// <summary>
		/// True while the notification menu is anywhere in the stack, not only on top.
		/// </summary>
		public bool IsShowingNotification
		{
			get { return menuNavigationController.IsMenuPartOfMenuStack(gameNotificationUI); }
		}

		public bool IsTopMenu(IUIMenuController menu)
		{
			return menuNavigationController.IsMenuTopMenu(menu);
		}

		public bool IsMenuTransitioning(IUIMenuController menu)
		{
			return menuNavigationController.IsTransitioningMenu(menu);
		}

		public void Update()
		{
			PollForButtonPressed();
		}

		/// <summary>
		/// Order matters here: the event system must exist before the navigation controller is
		/// initialised with it, and UIRoot must be set before InstantiateOverlay parents to it.
		/// </summary>
		public void Init(BaseModule baseModule, IGameTextLocalizer localizer, ButtonSpriteData buttonSpriteData, SaveManager saveManager, GameInput gameInput)
		{
			this.isInitialized = true;

			GameObject eventSystemGO = Instantiate(uiEventSystemPrefab, transform);
            uiEventSystem = eventSystemGO.GetComponent<EventSystem>();
			this.gameInput = gameInput;
            
			menuNavigationController = GetComponent<MenuNavigationController>();
			menuNavigationController.Init(uiEventSystem, gameInput);

			this.baseModule = baseModule;

			gameTextLocalizer = localizer;
			this.saveManager = saveManager;

            UIRoot = transform;

            InstantiateOverlay();
            
            buttonSpriteHandler = new TextMeshProButtonSpriteHandler(buttonSpriteData, gameInput);
			buttonGlyphFormatter = gameTextLocalizer.GetButtonGlyphTextFormatter();
            
			// Both positive and negative just-pressed events are routed, so a press on either side
			// of an axis-type action also counts as a button press.
			gameInput.FirstRewiredPlayer.AddInputEventDelegate(OnAnyButtonPressed, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
            gameInput.FirstRewiredPlayer.AddInputEventDelegate(OnAnyButtonPressed, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustPressed);
        }

        /// <summary>
        /// Each of the three menus is created under UIRoot and left hidden until shown through the
        /// menu stack.
        /// </summary>
        public void InstantiateMainMenuSceneUI()
        {
            InstantiateMainMenu();
            InstantiateOptionsMenu();
            InstatiateSaveSlotsMenu();
        }

        public void InstantiateStageSceneUI(GameObject gameplayUIPrefab)
        {
            InstantiateGameMenu(gameplayUIPrefab);
        }

        public GameObject InstantiateDebugMenuUI()
        {
            return null;
        }

        /// <summary>
        /// Nulls every gameplay menu field, so the null checks in ShowPauseMenu, HidePauseMenu and
        /// OnPressedPauseButton skip their work after the stage UI is gone.
        /// </summary>
        public void DisposeGameplayMenu()
        {
            if (gameplayMenuUIRoot != null)
            {
                Destroy(gameplayMenuUIRoot);
            }

            dieMenu = null;
            pauseMenu = null;
            dialogueUI = null;
            effects = null;
            danceAbilityUI = null;
            taxiUI = null;
            gameplay = null;
            characterSelectUI = null;
			gameNotificationUI = null;
            styleSwitchUI = null;
            outfitSwitchUI = null;
        }

        public void SetSelectedGameObject(GameObject button)
        {
            menuNavigationController.SetSelectedGameObject(button);
        }

        public void ShowMainMenu()
        {
            menuNavigationController.PushNewMenu(mainMenu);
        }

        public void HideMainMenu()
        {
            // assumes the main menu to be currently active
            menuNavigationController.DisableCurrentMenu();
        }

        public void RemoveMainMenu()
        {
            menuNavigationController.AbsolutePopIfPresent(mainMenu);
        }

        /// <summary>
        /// Opens only when a pause menu exists and is not already enabled, the debug menu is not
        /// open, the current menu allows pausing and the stage allows it; the game is paused before
        /// the menu is pushed.
        /// </summary>
        public void ShowPauseMenu()
        {
            if (pauseMenu == null || pauseMenu.IsEnabled)
            {
                return;
            }

            if (debugMenuUIRoot != null && debugMenuUIRoot.IsEnabled)
            {
                return;
            }

            if (!menuNavigationController.CurrentMenuAllowsPauseMenu)
            {
                return;
            }

            if (!baseModule.StageManager.IsPauseMenuAllowed())
            {
                return;
            }

            pauseMenu.PauseFromGame();
            menuNavigationController.PushNewMenu(pauseMenu);

			// force focus since first menu that is pushed with a controller sometimes gets stuck, because the menu is pushed within the same frame
			menuNavigationController.ForceFocusOnTopMenu();
        }

        /// <summary>
        /// Pops whichever menu is on top; the guard checks only that the pause menu is enabled.
        /// </summary>
        public void HidePauseMenu()
        {
            if (pauseMenu == null || !pauseMenu.IsEnabled)
				return;

			menuNavigationController.PopCurrentMenu();
        }

		public void HidePauseMenuInstant()
		{
			if (pauseMenu == null || !pauseMenu.IsEnabled)
				return;

			menuNavigationController.PopCurrentMenuInstant();
		}

        /// <summary>
        /// If dieMenu.Show() returns true the push is skipped.
        /// </summary>
        public void ShowDieMenu()
        {
			if (dieMenu.Show())
				return;

			menuNavigationController.PushNewMenu(dieMenu);
        }

        public void ActivateDieMenu()
        {
			dieMenu.Activate();
		}

        /// <summary>
        /// Clears the event system selection, then pops the top menu without a transition.
        /// </summary>
        public void HideDieMenu()
        {
            SetSelectedGameObject(null);
			menuNavigationController.PopCurrentMenuInstant();
        }

        public void ShowOptionsMenu()
		{
				menuNavigationController.PushNewMenu(optionsMenu);
        }

		/// <summary>
		/// Like the other Hide methods here, this pops the top menu whatever it is.
		/// </summary>
		public void HideOptionsMenu()
        {
			menuNavigationController.PopCurrentMenu();
        }

        public void ShowSlotsMenu()
        {
            menuNavigationController.PushNewMenu(saveSlotsMenu);
        }

        public void HideSlotsMenu()
        {
            menuNavigationController.PopCurrentMenu();
        }

		public void ShowDialogueOptions(IUIMenuController dialogueOptions)
        {
			menuNavigationController.PushNewMenu(dialogueOptions);
        }

		/// <summary>
		/// Popping is deferred to the end of the frame through the navigation controller.
		/// </summary>
		public void HideDialogueOptions()
        {
			menuNavigationController.PopCurrentMenuEndOfFrame();
        }

        /// <summary>
        /// The text is always replaced; the menu is pushed instantly only if it is not already in
        /// the stack, so a second notification updates the one shown instead of stacking a
        /// duplicate.
        /// </summary>
        public void ShowNotification(string text, params string[] textsToInsert)
        {
            gameNotificationUI.SetNotificationText(text, textsToInsert);

			if (!IsShowingNotification)
				PushNewMenuInstant(gameNotificationUI);
        }

		public void ShowNotification(NotificationTextAsset textAsset, params string[] textsToInsert)
		{
			gameNotificationUI.SetNotificationText(textAsset, textsToInsert);

			if (!IsShowingNotification)
				PushNewMenuInstant(gameNotificationUI);
		}

		public void PushNewMenu(IUIMenuController newMenu)
        {
			menuNavigationController.PushNewMenu(newMenu);
        }

		public void PushNewMenuInstant(IUIMenuController newMenu)
        {
			menuNavigationController.PushNewMenuInstant(newMenu);
        }

		public void PopCurrentMenu()
        {
			menuNavigationController.PopCurrentMenu();
        }

		public void PopMenu(IUIMenuController menuToPop)
		{
			menuNavigationController.PopMenu(menuToPop);
		}

		public void DisableCurrentMenu()
		{
			menuNavigationController.DisableCurrentMenu();
		}

		public void PopCurrentMenuInstant()
        {
			menuNavigationController.PopCurrentMenuInstant();
        }

		public void PopAllMenusInstant()
		{
			menuNavigationController.PopAllMenusInstant();
		}

        public void ShowPreviousMenu()
		{
			menuNavigationController.ShowPreviousMenu();
        }
        
		public void ShowPreviousMenuInstant()
        {
			menuNavigationController.ShowPreviousMenuInstant();
        }

		public void AbsolutePopIfPresent(IUIMenuController menuRootObject)
        {
			menuNavigationController.AbsolutePopIfPresent(menuRootObject);
        }

		public void PushNewMenuEndOfFrame(IUIMenuController newMenu)
		{
			menuNavigationController.PushNewMenuEndOfFrame(newMenu);
		}

		public void PopCurrentMenuEndOfFrame()
		{
			menuNavigationController.PopCurrentMenuEndOfFrame();
		}

		public void ForceFocusOnTopMenu()
		{
			menuNavigationController.ForceFocusOnTopMenu();
		}

		public void RemoveMenuIfJustPopped(IUIMenuController menuToCheck)
		{
			menuNavigationController.RemoveMenuIfJustPopped(menuToCheck);
		}

		public void ClearMenuStack()
		{
			menuNavigationController.Clear();
		}

		/// <summary>
		/// The mesh's current text is used as the localisation key and overwritten with the result,
		/// so calling this twice on the same mesh looks up the already localised text as a key.
		/// Sprite glyphs for the current controller are applied afterwards.
		/// </summary>
		public void SetLocalizationValueOnUIText(TextMeshProUGUI textMesh, IGameTextLocalizer localizer, params string[] textsToInsert)
		{
			string textKey = textMesh.text;
			textMesh.text = localizer.GetUserInterfaceText(textKey, textsToInsert);
            UpdateTextMeshProCurrentControllerButtonGlyph(textMesh);
        }

		public void SetLocalizationValueOnDialogueText(TextMeshProUGUI textMesh, IGameTextLocalizer localizer, params string[] textsToInsert)
		{
			string textKey = textMesh.text;
			textMesh.text = localizer.GetDialogueText(textKey, textsToInsert);
            UpdateTextMeshProCurrentControllerButtonGlyph(textMesh);
        }

		/// <summary>
		/// Writes the key into the mesh first, because the shared path reads its key from
		/// textMesh.text.
		/// </summary>
		public void SetDialogueLocalization(string text, TextMeshProUGUI textMesh)
        {
            textMesh.text = text;
            SetLocalizationValueOnDialogueText(textMesh, gameTextLocalizer);
        }

		public void SetUILocalization(string text, TextMeshProUGUI textMesh)
        {
            textMesh.text = text;
            SetLocalizationValueOnUIText(textMesh, gameTextLocalizer);
        }

        /// <summary>
        /// Always resolves the joystick mapping, whatever controller is in use, and applies the
        /// joystick sprite asset.
        /// </summary>
        public void ShowTextMeshProCurrentGamepadActionButtonGlyph(TextMeshProUGUI textMesh, int actionId)
        {
			
			int elementId = gameInput.RewiredMappingHandler.GetCurrentControllerActionElementId(actionId, ControllerType.Joystick);
			SetTextMeshProGamepadButtonGlyph(textMesh, elementId);
        }

        /// <summary>
        /// Uses the mapping and sprites of the controller type currently in use.
        /// </summary>
        public void ShowTextMeshProCurrentControllerActionButtonGlyph(TextMeshProUGUI textMesh, int actionId)
        {
            SetTextMeshProCurrentControllerButtonGlyph(textMesh, actionId);
        }

        /// <summary>
        /// Runs for every just-pressed action while a menu is shown. Mouse presses are ignored, and
        /// a refocus is scheduled only when nothing is selected and the event system still sends
        /// navigation events, so non-mouse input regains a selection.
        /// </summary>
        void OnAnyButtonPressed(InputActionEventData inputActionEventData)
        {
            if (!menuNavigationController.IsShowingAnyMenu)
                return;

			if (!inputActionEventData.IsCurrentInputSource(ControllerType.Mouse) && uiEventSystem.currentSelectedGameObject == null && uiEventSystem.sendNavigationEvents)
			{
				ForceFocusOnTopMenuDelayed();
			}
        }

		void ForceFocusOnTopMenuDelayed()
		{
			if (forceForcusOnTopMenuEndOfFrameCoroutine == null)
			{
				forceForcusOnTopMenuEndOfFrameCoroutine = StartCoroutine(ForceForcusOnTopMenuEndOfFrame());
			}
		}

		/// <summary>
		/// The handle is cleared before refocusing, so any press after this point can schedule a
		/// new refocus.
		/// </summary>
		IEnumerator ForceForcusOnTopMenuEndOfFrame()
		{
			yield return new WaitForEndOfFrame();

			forceForcusOnTopMenuEndOfFrameCoroutine = null;

			ForceFocusOnTopMenu();
		}

		/// <summary>
		/// Tears down the overlay, main menu and gameplay roots and removes both Rewired delegates;
		/// the gameInput check covers destruction before Init ever ran.
		/// </summary>
		void OnDestroy()
		{
			isInitialized = false;

			DisposeOverlay();
			DisposeMainMenu();
			DisposeGameplayMenu();

            Destroy(uiEventSystem);

			if (gameInput!= null && gameInput.FirstRewiredPlayer!= null)
			{
				gameInput.FirstRewiredPlayer.RemoveInputEventDelegate(OnAnyButtonPressed, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
				gameInput.FirstRewiredPlayer.RemoveInputEventDelegate(OnAnyButtonPressed, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustPressed);
			}
		}

        void InstantiateOverlay()
        {
            overlayUIRoot = Instantiate(overlayUIRootPrefab);
            overlayUIRoot.transform.SetParent(UIRoot, false);

            InitOverlay();            
        }
            
        void InitOverlay()
        {
            overlay = overlayUIRoot.GetComponentInChildren<Overlay>();
            overlay.Init();
        }

        void InstantiateMainMenu()
        {
            Transform root = Instantiate(mainMenuUIPrefab).transform;
            root.SetParent(UIRoot, false);
            mainMenu = root.GetComponent<MainMenuManager>();

            InitMainMenu();
        }

        void InitMainMenu()
        {
            mainMenu.Init(baseModule, this, saveManager);
            // The main menu starts deactivated and disabled; ShowMainMenu later pushes it onto the
            // stack.
            HideMenu(mainMenu);
        }

        /// <summary>
        /// Deactivates the menu and clears IsEnabled without touching the menu stack.
        /// </summary>
        void HideMenu(IUIMenuController menuToHide)
        {
			menuToHide.Deactivate();
            menuToHide.IsEnabled = false;
		}

        void InstantiateOptionsMenu()
        {
            optionsMenuUIRoot = Instantiate(optionsMenuUIPrefab);
            optionsMenuUIRoot.transform.SetParent(UIRoot, false);

            InitOptionsMenu();
            HideMenu(optionsMenu);
        }

		void InitOptionsMenu()
        {
			optionsMenu = optionsMenuUIRoot.GetComponentInChildren<OptionsMenu>();
        }

        void InstatiateSaveSlotsMenu()
        {
            saveslotMenuUIRoot = Instantiate(saveSlotsMenuUIPrefab);
            saveslotMenuUIRoot.transform.SetParent(UIRoot, false);

            InitSaveslotsMenu();
            HideMenu(saveSlotsMenu);
        }

        void InitSaveslotsMenu()
        {
            // Unlike the options menu, the SaveSlotMenu component must sit on the prefab root
            // itself, since GetComponent does not search children.
            saveSlotsMenu = saveslotMenuUIRoot.GetComponent<SaveSlotMenu>();
        }

        void InstantiateGameMenu(GameObject gameplayUIPrefab)
        {
            gameplayMenuUIRoot = Instantiate(gameplayUIPrefab);
            gameplayMenuUIRoot.transform.SetParent(UIRoot, false);
            // Moves the gameplay root to sibling index 1 under UIRoot, ahead of any later children
            // in hierarchy order.
            gameplayMenuUIRoot.transform.SetSiblingIndex(1);

            InitGameMenu();
        }

        void InitGameMenu()
		{
			canvas = gameplayMenuUIRoot.GetComponent<Canvas>();

			// Passing true includes inactive objects, so menus disabled in the prefab are still
			// found.
			dieMenu = gameplayMenuUIRoot.GetComponentInChildren<DieMenu>(true);
			pauseMenu = gameplayMenuUIRoot.GetComponentInChildren<PauseMenu>(true);
			dialogueUI = gameplayMenuUIRoot.GetComponentInChildren<DialogueUI>(true);
			effects = gameplayMenuUIRoot.GetComponentInChildren<EffectsUI>(true);
			danceAbilityUI = gameplayMenuUIRoot.GetComponentInChildren<DanceAbilityUI>(true);
			taxiUI = gameplayMenuUIRoot.GetComponentInChildren<TaxiUI>(true);
			gameplay = gameplayMenuUIRoot.GetComponentInChildren<GameplayUI>(true);
            characterSelectUI = gameplayMenuUIRoot.GetComponentInChildren<CharacterSelectUI>(true);
			gameNotificationUI = gameplayMenuUIRoot.GetComponentInChildren<GameNotificationUI>(true);
            styleSwitchUI = gameplayMenuUIRoot.GetComponentInChildren<StyleSwitchMenu>(true);
            outfitSwitchUI = gameplayMenuUIRoot.GetComponentInChildren<OutfitSwitchMenu>(true);

			// The pause menu root starts inactive; ShowPauseMenu pushes it later.
			pauseMenu.GetRoot().SetActive(false);
			
			dialogueUI.Init(gameTextLocalizer, this, gameInput);
			effects.Init();
			// Reads saveManager.CurrentSaveSlot, so a slot must already be current when the stage
			// UI is built.
			danceAbilityUI.Init(gameInput, saveManager.CurrentSaveSlot);
			taxiUI.Init();
			gameplay.Init();
            characterSelectUI.Init();
            styleSwitchUI.Init();
            outfitSwitchUI.Init();

            pauseMenu.Init(this, gameInput, baseModule, saveManager, gameTextLocalizer);
            dieMenu.Init(this, baseModule);
			gameNotificationUI.Init(gameInput, baseModule, gameTextLocalizer, this);
        }

        void DisposeOverlay()
        {
            Destroy(overlayUIRoot);
            overlayUIRoot = null;
        }

        void DisposeMainMenu()
        {
            if (mainMenu != null)
            {
                Destroy(mainMenu.GetRoot());
            }

            mainMenu = null;
        }

        /// <summary>
        /// Skipped before Init, while gameInput is null, and while loading. Pause is read only when
        /// playing in a stage and cancel only while a menu is shown; the two checks are
        /// independent, so one frame can run both handlers.
        /// </summary>
        void PollForButtonPressed()
        {
			if (gameInput == null || baseModule.IsLoading)
				return;

			if (baseModule.IsPlayingInStage && gameInput.GetButtonNew(RewiredConsts.Action.Pause))
            {
                OnPressedPauseButton();
            }

            if (menuNavigationController.IsShowingAnyMenu && gameInput.GetButtonNew(RewiredConsts.Action.UICancelOrBack))
            {				
				OnPressedMenuCancelButton();
            }
        }

        void OnPressedPauseButton()
        {
            if (pauseMenu != null)
            {
                TogglePauseMenu();
            }
        }

        /// <summary>
        /// When the pause menu is in the stack, a press resumes the game only if that menu is on
        /// top, not transitioning and the game is paused; with a submenu above it the press does
        /// nothing. Otherwise it opens the pause menu if the current menu allows it and the game is
        /// not already paused.
        /// </summary>
        void TogglePauseMenu()
        {	
			if (menuNavigationController.IsMenuPartOfMenuStack(pauseMenu))
			{
				if (menuNavigationController.IsMenuTopMenu(pauseMenu) 
					&& !menuNavigationController.IsTransitioning
					&& baseModule.IsInGamePaused)
				{
					// The cancel sound plays only while the event system sends navigation events.
					if (uiEventSystem.sendNavigationEvents)
						Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel);

					pauseMenu.ResumeCurrentGame();
				}	
			}
			else if (menuNavigationController.CurrentMenuAllowsPauseMenu && !baseModule.IsInGamePaused)
				ShowPauseMenu();
		}

		void OnPressedMenuCancelButton()
		{
			menuNavigationController.OnPressedBackButton();
		}

		internal void UpdateTextMeshProCurrentControllerButtonGlyph(TextMeshProUGUI textMesh)
		{
			buttonSpriteHandler.SetCurrentControllerUITextButtonSpriteAsset(textMesh);
		}

		void UpdateTextMeshProJoystickButtonGlyph(TextMeshProUGUI textMesh)
		{
			buttonSpriteHandler.SetUITextButtonJoystickSpriteAsset(textMesh);
		}

		/// <summary>
		/// Replaces the whole text with a glyph tag for the element mapped to actionId on the
		/// current controller type, then applies that controller's sprite asset.
		/// </summary>
		void SetTextMeshProCurrentControllerButtonGlyph(TextMeshProUGUI textMesh, int actionId)
        {
			ControllerType currentControllerType = gameInput.GetCurrentControllerType();
            int elementId = gameInput.RewiredMappingHandler.GetCurrentControllerActionElementId(actionId, currentControllerType);
            textMesh.text = buttonGlyphFormatter.CreateTagForControllerType(elementId, currentControllerType);

            UpdateTextMeshProCurrentControllerButtonGlyph(textMesh);
        }

        void SetTextMeshProGamepadButtonGlyph(TextMeshProUGUI textMesh, int elementId)
        {
            textMesh.text = buttonGlyphFormatter.CreateTagForControllerType(elementId, ControllerType.Joystick);
            UpdateTextMeshProJoystickButtonGlyph(textMesh);
        }
    }
}
