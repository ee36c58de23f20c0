using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
    /// <summary>
    /// Controller responsible for navigation between menus.
    /// This class works with a stack of Menus, which it's using to enable/disable and manage the mouse mode accordingly.
    /// </summary>
    public class MenuNavigationController : MonoBehaviour
    {
        private const int activeUIMax = 5;
        /// <summary>
        /// Slots fill from the end: an empty stack has activeUIIndex == activeUIMax, the top menu
        /// sits at activeUIIndex and the first menu opened at activeUIMax - 1. Example: three open
        /// menus fill slots 2, 3 and 4 with the top at 2.
        /// </summary>
        private int activeUIIndex = activeUIMax;
        private IUIMenuController[] activeUIMenu = new IUIMenuController[activeUIMax];

        private readonly MenuTransitionState DEFAULT_MENU_TRANSITION_STATE = new MenuTransitionState(null, TransitionType.NONE);
        // <summary>The index on what menu is responsible for allowing/disallowing phone interaction.</summary>
        private int phoneAllowControlIndex = 0;
        private Queue<MenuTransitionState> menuTransitionQueue;
        private MenuTransitionState currentMenuTransitionState;

        private EventSystem eventSystem;
        private GameInput gameInput;
        #region Consts

        /// <summary>
        /// One transition request: the menu it acts on and the kind of transition.
        /// </summary>
        private struct MenuTransitionState
        {
            public IUIMenuController menuController;
            public TransitionType transitionType;

            public MenuTransitionState(IUIMenuController menuController, TransitionType transitionType)
            {
                this.menuController = menuController;
                this.transitionType = transitionType;
            }

            public bool IsValid
            {
                get { return menuController == null; }
            }
        }

        enum TransitionType
        {
            NONE, // default value
            ADDING, // adding new menu
            CLOSING, // closing old menu
            ENABLING, // enabling old menu
            DISABLING, // disable old menu without deactivating
            
        }

        #endregion

        #region Properties

        /// <summary>True when there are UIs opened.</summary>
        public bool IsShowingAnyMenu
        {
            get { return activeUIIndex < activeUIMax; }
        }

        public bool IsTransitioning
        {
            // DEFAULT_MENU_TRANSITION_STATE carries NONE, so resetting to it ends the
            // transitioning state.
            get { return !currentMenuTransitionState.transitionType.Equals(TransitionType.NONE); }
        }

        #endregion

        #region Public

        /// <summary>
        /// Should be called everytime when the MenuNavigation is related to menus.
        /// </summary>
        public void Init(EventSystem eventSystem, GameInput gameInput)
        {
            this.eventSystem = eventSystem;
            this.gameInput = gameInput;
            // Must run before any push or pop, since the queue is only created here.
            menuTransitionQueue = new Queue<MenuTransitionState>();
        }

        /// <summary>
        /// True when the menu allows the PauseMenu to be opened.
        /// </summary>
        public bool CurrentMenuAllowsPauseMenu
        {
            get
            {
                if (!IsShowingAnyMenu)
                {
                    // With no menu open the pause menu is always allowed.
                    return true;
                }
                return activeUIMenu[activeUIIndex].AllowPauseMenu;
            }
        }

        /// <summary>
        /// True when the current menu allows mouse pointer.
        /// </summary>
        public bool CurrentMenuAllowsMouseInput
        {
            get
            {
                if (!IsShowingAnyMenu)
                {
                    return false;
                }
                return activeUIMenu[activeUIIndex].AllowMouseInput;
            }
        }

        /// <summary>
        /// True when the given Menu is controlling the navigation.
        /// </summary>
        /// <param name="menu">The menu you want to check</param>
        /// <returns>If that menu is the top menu.</returns>
        public bool IsMenuTopMenu(IUIMenuController menu)
        {
            if (!IsShowingAnyMenu)
            {
                return false;
            }
            return activeUIMenu[activeUIIndex].Equals(menu);
        }

        /// <summary>
        /// True when the given Menu is going to be controlling the navigation soon.
        /// </summary>
        /// <param name="menu">The menu you want to check</param>
        /// <returns>If that menu is the top menu.</returns>
        public bool IsTransitioningMenu(IUIMenuController menu)
        {
            if (!IsTransitioning)
            {
                return false;
            }

            if (currentMenuTransitionState.menuController.Equals(menu))
            {
                return true;
            }
           
            // check queue, no IsNextMenu functions are allowed as they consume the item from the queue.
            MenuTransitionState[] queueAsArray = menuTransitionQueue.ToArray();
            for (int i = 0; i < queueAsArray.Length; i++)
            {
                if (queueAsArray[i].menuController.Equals(menu))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the given Menu is part of queue.
        /// </summary>
        /// <param name="menu">The menu you want to check</param>
        /// <returns>If that menu is part of the menu queue.</returns>
        public bool IsMenuPartOfMenuStack(IUIMenuController menu)
        {
            if (!IsShowingAnyMenu)
            {
                return false;
            }

            for (int i = activeUIIndex; i < activeUIMax; ++i)
            {
                if (activeUIMenu[i].Equals(menu))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Should be called when there is a need to change the current menu and make it inactive.
        /// This will change the state of the MenuNavigation to take in the new menu and will start a transition.
        /// </summary>
        /// <param name="newMenu">A new class that inherits from UIMenu.</param>
        public void PushNewMenu(IUIMenuController newMenu)
        {
            // Navigation events stay off until the queued transition ends, so input cannot act on
            // menus mid-animation.
            DisableUINavigation();
            MenuTransitionState newMenuTransitionState = AddToQueue(newMenu, TransitionType.ADDING);
            StartCoroutine(ShowNewMenuASync(newMenuTransitionState));
        }

        /// <summary>
        /// Should be called when there is a need to change the current menu and make it inactive.
        /// This will change the state of the MenuNavigation to take in the new menu and will NOT start the transition.
        /// </summary>
        /// <param name="newMenu">A new class that inherits from UIMenu.</param>
        public void PushNewMenuInstant(IUIMenuController newMenu)
        {
            // Saves the outgoing top menu's selection before it is cleared, so returning to that
            // menu restores focus where it was.
            if (activeUIIndex < activeUIMax)
            {
                activeUIMenu[activeUIIndex].SetLastSelectedObject(eventSystem.currentSelectedGameObject);
            }
            ClearButtonSelection();

            AddNewMenu(newMenu);
            EnableMenu(newMenu);

            ForceFocusOnTopMenu();

            EnableUINavigation();
        }

        /// <summary>
        /// Should be called when there is a need to pop the top level menu.
        /// This will change the state of the MenuNavigation to take out the top level menu and back to the previous.
        /// </summary>
        public void PopCurrentMenu()
        {
            IUIMenuController menuToExit = activeUIMenu[activeUIIndex];
            // A popped menu forgets its selection, so reopening it focuses its first focus object.
            menuToExit.SetLastSelectedObject(null);
            DisableUINavigation();
            
            MenuTransitionState newMenuTransitionState = AddToQueue(menuToExit, TransitionType.CLOSING);
            StartCoroutine(CloseMenuASync(newMenuTransitionState));
        }
        
        /// <summary>
        /// Closes the menu if it is the current menu
        /// </summary>
        public void PopMenu(IUIMenuController menu)
        {
            if (!currentMenuTransitionState.menuController.Equals(menu))
            {
                return;
            }
            
            menu.SetLastSelectedObject(null);
            DisableUINavigation();
            
            MenuTransitionState newMenuTransitionState = AddToQueue(menu, TransitionType.CLOSING);
            StartCoroutine(CloseMenuASync(newMenuTransitionState));
        }
        
        /// <summary>
        /// Only disables the graphics, used for preloading menus or systems that often toggle back and forth (e.g. SkateLabel after exiting the rail editor, so it won't look jarring right after you exit)
        /// Instead of using PopCurrentMenu, which would disable the object and as well as the animation and should usually be used.
        /// </summary>
        public void DisableCurrentMenu()
        {
            IUIMenuController menuToDisable = activeUIMenu[activeUIIndex];
            // The current selection is kept because the menu stays on the stack and focus returns
            // to it when it is shown again.
            menuToDisable.SetLastSelectedObject(eventSystem.currentSelectedGameObject);
            DisableUINavigation();

            MenuTransitionState newMenuTransitionState = AddToQueue(menuToDisable, TransitionType.DISABLING);
            StartCoroutine(DisableMenuASync(newMenuTransitionState));
        }

        /// <summary>
        /// Should be called when there is a need to pop the top level menu without a closing transition.
        /// This will change the state of the MenuNavigation to take out the top level menu and back to the previous.
        /// </summary>
        public void PopCurrentMenuInstant()
        {
            IUIMenuController menuToExit = activeUIMenu[activeUIIndex];
            menuToExit.SetLastSelectedObject(null);
            ClearButtonSelection();

            RemoveMenu(menuToExit);
            DisableMenu(menuToExit);
            SetupUINavigation();
        }
        
        /// <summary>
        /// Immediately closes all open menus, there is no support for transitions because 
        /// often this function is used when the menu system is destroyed.
        /// </summary>
        public void PopAllMenusInstant()
        {
            for (int i = activeUIIndex; i < activeUIMax; i++)
            {
                IUIMenuController menu = activeUIMenu[i];
                RemoveMenu(menu);   // call remove first because this will worry about setting activeUIIndex properly
                DisableMenu(menu);
            }
        }

        /// <summary>
        /// Should be called when there is not need to keep the current menu.
        /// Instead it will enable the previous menu state and go back to it.
        /// </summary>
        public void ShowPreviousMenu()
        {
            // With one menu there is no previous menu to show, so this falls back to a normal pop.
            if (activeUIIndex >= activeUIMax - 1)
            {
                PopCurrentMenu();
                return;
            }

            IUIMenuController lastMenu = activeUIMenu[activeUIIndex];
            // The previous menu is taken now, before the queued close runs, because the stack may
            // change while waiting.
            IUIMenuController newMenuToActivate = activeUIMenu[activeUIIndex + 1];

            lastMenu.SetLastSelectedObject(null);

            DisableUINavigation();
            
            MenuTransitionState lastMenuTransitionState = AddToQueue(lastMenu, TransitionType.CLOSING);
            StartCoroutine(ShowPreviousMenuASync(lastMenuTransitionState, newMenuToActivate));
        }

        /// <summary>
        /// Should be called when there is no need to keep the current menu
        /// and instead enable the previous menu state and return to it, but without any transition.
        /// </summary>
        public void ShowPreviousMenuInstant()
        {
            if (activeUIMenu == null)
            {
                return;
            }
            if (!IsShowingAnyMenu)
            {
                gameInput.SetGameCursorMode();
                return;
            }

            if (activeUIIndex >= activeUIMax - 1)
            {
                PopCurrentMenuInstant();
                return;
            }

            IUIMenuController lastMenu = activeUIMenu[activeUIIndex];
            IUIMenuController newMenuToActivate = activeUIMenu[activeUIIndex + 1];

            lastMenu.SetLastSelectedObject(null);

            RemoveMenu(lastMenu);
            DisableMenu(lastMenu);

            EnableMenu(newMenuToActivate);
            SetupUINavigation();
            
            // Leaves the controller reporting no transition, even if a queued one was in progress.
            currentMenuTransitionState = DEFAULT_MENU_TRANSITION_STATE;
        }

        /// <summary>
        /// Call this method to close certain menus without caring what the current active menu is. For instance,
        /// this would be useful for a generic loading screen, which would need to close menus if present, but then
        /// not reopen the previous ones. Otherwise if you use PopCurrentMenu or PopCurrentMenuInstant it would possibly
        /// close a totally wrong menu.
        /// </summary>
        /// <param name="menuRootObject"></param>
        public void AbsolutePopIfPresent(IUIMenuController menuRootObject)
        {
            if (activeUIMenu == null || !IsShowingAnyMenu)
            {
                return;
            }

            // DisableMenu runs on the given menu even when it was not found on the stack.
            menuRootObject.SetLastSelectedObject(null);
            RemoveMenu(menuRootObject);
            DisableMenu(menuRootObject);
        }

        /// <summary>
        /// End of frame version of PushNewMenu.
        /// </summary>
        /// <param name="newMenu">A new class that inherits from UIMenu.</param>
        public void PushNewMenuEndOfFrame(IUIMenuController newMenu)
        {
            StartCoroutine(PushNewMenuDelayed(newMenu));
        }

        /// <summary>
        /// End of frame version of PopCurrentMenu.
        /// </summary>
        public void PopCurrentMenuEndOfFrame()
        {
            // The depth is captured now; if any menu is pushed or popped before the end of the
            // frame, the delayed pop is skipped.
            StartCoroutine(PopCurrentMenuDelayed(activeUIIndex));
        }

        public void SetSelectedGameObject(GameObject button)
        {
            // Hmm, if the given button is already selected, and it's a button, visually 'highlighting' the button doesn't always work when it should.
            // Calling Select() and OnSelect() on the button directly seems to solve visuals as well as what it does.
            if (eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject.Equals(button))
            {
                ForceHighlightOnGameObjectWithButton(button);
                return;
            }

            eventSystem.SetSelectedGameObject(button);
        }

        public void ForceFocusOnTopMenu()
        {
            if (!IsShowingAnyMenu)
            {
                return;
            }
            ForceFocusOnMenu(activeUIMenu[activeUIIndex]);
        }

        /// <summary>
        /// Removes a menu from the stack if it just got popped and overrides the <see cref="PopCurrentMenu"/> behaviour.
        /// Useful for popping non-primary menus which won't be highest in <see cref="activeUIMenu"/>.
        /// </summary>
        public void RemoveMenuIfJustPopped(IUIMenuController menuToCheck)
        {
            // Only drops a top menu that is already disabled; no transition, DisableMenu call or
            // phone restoration happens here.
            if (IsShowingAnyMenu && activeUIMenu[activeUIIndex] == menuToCheck && !menuToCheck.IsEnabled)
            {
                activeUIMenu[activeUIIndex] = null;
                activeUIIndex++;
            }
        }
        
        public void OnPressedBackButton()
        {
            // Back presses are ignored mid-transition so a second close cannot be queued on top of
            // a running one.
            if (!IsShowingAnyMenu || IsTransitioning)
            {
                return;
            }
            activeUIMenu[activeUIIndex].OnPressedBackButton();
        }
        
        /// <summary>
        /// Put the MenuNavigation to its default state. This will pop all remaining menus and clean the state of the Queue.
        /// </summary>
        public void Clear()
        {
            // The game cursor mode is restored even when no menu is open.
            gameInput.SetGameCursorMode();

            if (!IsShowingAnyMenu)
            {
                return;
            }

            for (int i = activeUIIndex; i < activeUIMax; ++i)
            {
                DisableMenu(activeUIMenu[activeUIIndex]);
                RemoveMenu(activeUIMenu[activeUIIndex]);
            }
        }
        
        /// <summary>
        /// Updates the <see cref="GameInput"/> that controls the current type of mouse.
        /// Needs to happen in <see cref="Update"/> because that loop calls before LateUpdate, where the mouse is incremented.
        /// </summary>
        private void Update()
        {
            UpdateMouseState();
        }

        #endregion

        #region Private

        private void UpdateMouseState()
        {
            if (!IsShowingAnyMenu)
            {
                return;
            }
            
            if (gameInput.IsCursorVisible)
            {
                UpdateVisibleMouseState();
            }
            else
            {
                UpdateInvisibleMouseState();
            }
        }

        private void UpdateVisibleMouseState()
        {
            // wait for mouse input to be UI cursor mode
            if (Vector2.SqrMagnitude(gameInput.GetMouseDelta()) > 0)
            {
                return;
            }

            // Reached only while the visible mouse is still, so the cursor mode does not flip
            // while the pointer moves.
            IUIMenuController menuController = activeUIMenu[activeUIIndex];
            
            // mouse pointer is not valid as is not moving, if it is non valid the following code will just be ignored.
            DetermineMenuMouseState(menuController);
        }

        private void UpdateInvisibleMouseState()
        {
            Vector2 mouseDelta = gameInput.GetMouseDelta();
            // A hidden cursor that starts moving re-evaluates the mode, switching to the UI cursor
            // when the menu allows mouse input and player 0 is on keyboard.
            if (mouseDelta.Equals(Vector2.zero))
            {
                return;
            }

            IUIMenuController menuController = activeUIMenu[activeUIIndex];
            
            // mouse pointer is valid since it is invisible and it is moving.
            DetermineMenuMouseState(menuController);
        }

        private void OnDestroy()
        {
            // The activeUIMenu null checks in ShowPreviousMenuInstant and AbsolutePopIfPresent
            // detect this; StopAllCoroutines keeps pending transitions from running against the
            // cleared queue.
            activeUIMenu = null;
            activeUIIndex = activeUIMax;
            menuTransitionQueue.Clear();
            menuTransitionQueue = null;

            StopAllCoroutines();

        }

        #endregion

        #region Internal

        private void DisableUINavigation()
        {
            eventSystem.sendNavigationEvents = false;
        }

        private void EnableUINavigation()
        {
            eventSystem.sendNavigationEvents = true;
        }

        private void EnableMenu(IUIMenuController menuToActivate)
        {
            menuToActivate.Activate();
            // Activate always runs, but only the top menu becomes interactive, so a menu placed
            // under an AlwaysShowOnTop menu is shown without taking input.
            if (IsMenuTopMenu(menuToActivate))
            {
                menuToActivate.IsEnabled = true;
            }
        }

        private void DisableMenu(IUIMenuController menuToDeactivate)
        {
            menuToDeactivate.IsEnabled = false;
            menuToDeactivate.Deactivate();
        }

        private void SetupUINavigation()
        {
            // if we still have ui to display, show next ui window and enable navigation
            if (IsShowingAnyMenu)
            {
                EnableUINavigation();
                ForceFocusOnTopMenu();
            }
            else
            {
                // we are returning to game, so we should change navigation
                gameInput.SetGameCursorMode();
            }

           
        }

        #region MenuHandling        

        /// <summary>
        /// Removes every slot holding menuToCheck and slides the menus above it one slot toward
        /// activeUIMax, then raises activeUIIndex by the number removed. Example: C in slot 2, B in
        /// 3, A in 4; removing B moves C to 3 and sets activeUIIndex to 3. Nothing changes when the
        /// menu is not on the stack.
        /// </summary>
        private void RemoveMenu(IUIMenuController menuToCheck)
        {
            int removedIndex = activeUIMax;  // Must be higher than the array bounds, otherwise if the first menu is removed, the others will be shifted.
            int removedElements = 0;

            for (int i = activeUIMax - 1; i >= activeUIIndex; --i)
            {
                if (activeUIMenu[i].Equals(menuToCheck))
                {
                    activeUIMenu[i] = null;
                    removedIndex = i;
                    removedElements++;
                }
                else if (removedIndex != activeUIMax)
                {
                    // shift menus
                    activeUIMenu[i + 1] = activeUIMenu[i];
                    activeUIMenu[i] = null;
                }
            }

            if (removedIndex != activeUIMax)
            {
                int newIndex = activeUIIndex + removedElements;
                // Only when the top menu itself was removed does the menu beneath it become
                // interactive again; removing a buried menu leaves the current top as it was.
                if (removedIndex == activeUIIndex && newIndex != activeUIMax)
                {
                    // make sure that the next menu is reactivated
                    activeUIMenu[newIndex].IsEnabled = true;
                }

                activeUIIndex = newIndex;

                // in case the menu removed was the one that was allowing the phone, put it on standby until we remove said menu
                if (removedIndex == phoneAllowControlIndex)
                {
                    // Resetting to 0 lets the next phone-blocking push set the index again through
                    // Mathf.Max.
                    phoneAllowControlIndex = 0;

                    WorldHandler handler = WorldHandler.instance;
                    if (handler != null)
                    {
                        // The phone is given back only when no encounter is running or the
                        // encounter allows it, and only if the player is not in the graffiti game.
                        if (handler.currentEncounter == null || handler.currentEncounter.allowPhone)
                        {
                            Player p = handler.GetCurrentPlayer();
                            if (p != null && !p.inGraffitiGame)
                            {
                                // restoring phone helper to true
                                p.phone.AllowPhone(true, false, true);
                            }
                        }
                    }
                }
            }
        }

        // This is for synchronization purpose, other side of the end updates the queue
        private MenuTransitionState AddToQueue(IUIMenuController nextMenuToHandle, TransitionType transitionType)
        {
            MenuTransitionState menuTransitionState = new MenuTransitionState(nextMenuToHandle, transitionType);
            // A request made while a transition runs or others wait is queued in request order;
            // otherwise it becomes the current transition at once and its coroutine proceeds on
            // its first check.
            if (IsTransitioning || menuTransitionQueue.Count > 0)
            {
                menuTransitionQueue.Enqueue(menuTransitionState);
            }
            else
            {
                currentMenuTransitionState = menuTransitionState;
            }

            return menuTransitionState;
        }

        #region Adding a Menu

        private IEnumerator ShowNewMenuASync(MenuTransitionState menuTransitionState)
        {
            yield return UpdateQueue(menuTransitionState);

            AddNewMenu(menuTransitionState.menuController);
            EnableMenu(menuTransitionState.menuController);
            
            yield return TransitionToNextMenu(menuTransitionState.menuController);
        }

        private IEnumerator UpdateQueue(MenuTransitionState menuTransitionState)
        {
            // Each transition coroutine waits here until it reaches the front. The comparison is
            // the struct's field-by-field equality, so two requests for the same menu and
            // transition type match each other.
            while (!currentMenuTransitionState.Equals(menuTransitionState))
            {
                yield return null;
            }
        }

        #region Queue
        
        private void EvaluateNextInQueue()
        {
            if (menuTransitionQueue.Count > 0)
            {
                currentMenuTransitionState = menuTransitionQueue.Dequeue();
            }
            else
            {
                currentMenuTransitionState = DEFAULT_MENU_TRANSITION_STATE;
            }
        }
        
        #endregion

        /// <summary>
        /// Transition from previous menu to next.
        /// </summary>
        /// <param name="nextMenu"></param>
        private IEnumerator TransitionToNextMenu(IUIMenuController nextMenu)
        {
            IMenuAnimationTransitionController nextMenuTransitionController = nextMenu.ShowMenu();
            // A menu without an animation controller finishes its transition immediately.
            if (nextMenuTransitionController == null)
            {
                FinishTransition();
                yield break;
            }
            nextMenuTransitionController.ShowOpeningMenuTransitionAnimation(nextMenu.MenuType);

            yield return WaitForMenuTransition(nextMenuTransitionController);

            FinishTransition();
        }

        void FinishTransition()
        {
            // Navigation events and focus come back only once nothing is left waiting, so input
            // stays off across chained transitions.
            EvaluateNextInQueue();
            if (menuTransitionQueue.Count == 0)
            {
                SetupUINavigation();
            }
        }

        private IEnumerator WaitForMenuTransition(IMenuAnimationTransitionController menuAnimationTransitionController)
        {
            while (menuAnimationTransitionController.IsTransitioning)
            {
                yield return null;
            }
        }

        private void AddNewMenu(IUIMenuController newMenu)
        {
            IUIMenuController lastMenu = null;
            if (activeUIIndex < activeUIMax)
            {
                lastMenu = activeUIMenu[activeUIIndex];
            }

            // start iterating from the end
            activeUIIndex--;
            // The stack grows toward slot 0, so at most activeUIMax menus may be open; one more
            // push takes the index to -1 and this write throws.
            activeUIMenu[activeUIIndex] = newMenu;

            // if this menu doesn't allow the phone to work while it's open, put it on standby for removal if it replaces the highest priority phone-allowing menu
            if (!newMenu.AllowPhone)
            {
                // Keeps the highest slot of any open phone-blocking menu, which is the one opened
                // earliest. Example: B pushed into slot 3 sets 3; C pushed into slot 2 keeps 3, so
                // the phone stays blocked until the menu in slot 3 is removed.
                phoneAllowControlIndex = Mathf.Max(activeUIIndex, phoneAllowControlIndex);

                if (WorldHandler.instance != null)
                {
                    // make sure to not allow the phone in the meantime (in case if it's still open in the meantime while leaving the level through the Pause Menu for instance)
                    WorldHandler.instance.GetCurrentPlayer().phone.AllowPhone(false, false, false);
                }
            }

            if (lastMenu != null)
            {
                // A menu flagged AlwaysShowOnTop keeps the top slot: the new menu is swapped under
                // it and the old menu stays enabled. Example: old menu in slot 3, new one pushed
                // into slot 2; after the swap the old menu is in 2 and the new one in 3.
                if (lastMenu.AlwaysShowOnTop)
                {
                    EnsureMenuIsOnTop(lastMenu);
                    return;
                }
                lastMenu.IsEnabled = false;
            }
        }

        #endregion
        
        
        #region Closing Menu

        private IEnumerator CloseMenuASync(MenuTransitionState menuTransitionState)
        {
            yield return UpdateQueue(menuTransitionState);

            // The hide animation plays while the menu is still on the stack; it is removed and
            // deactivated only afterwards.
            yield return TransitionOutOfMenu(menuTransitionState.menuController);

            RemoveMenu(menuTransitionState.menuController);
            DisableMenu(menuTransitionState.menuController);
            
            FinishTransition();
        }

        #endregion

        #region Disable Menu

        private IEnumerator DisableMenuASync(MenuTransitionState menuTransitionState)
        {
            yield return UpdateQueue(menuTransitionState);
            
            // Unlike closing, the menu is only deactivated and never removed from the stack, so it
            // keeps its slot and its saved selection.
            yield return TransitionOutOfMenu(menuTransitionState.menuController);

            // Clears selection so a button in the hidden menu does not remain selected.
            ClearButtonSelection();
            DisableMenu(menuTransitionState.menuController);

            FinishTransition();
        }

        #endregion
        
        /// <summary>
        /// Transition out of menu for both <see cref="CloseMenuASync"/> and <see cref="DisableMenuASync"/>.
        /// </summary>
        private IEnumerator TransitionOutOfMenu(IUIMenuController menu)
        {
            IMenuAnimationTransitionController menuTransitionController = menu.HideMenu();
            // Without an animation controller, hiding takes no time and the caller continues in
            // the same frame.
            if (menuTransitionController == null)
            {
                yield break;
            }
            
            menuTransitionController.ShowClosingMenuTransitionAnimation(menu.MenuType);
            yield return WaitForMenuTransition(menuTransitionController);
        }
        
        #region Show Previous Menu

        private IEnumerator ShowPreviousMenuASync(MenuTransitionState menuTransitionState, IUIMenuController previousMenu)
        {
            yield return UpdateQueue(menuTransitionState);

            yield return TransitionOutOfMenu(menuTransitionState.menuController);

            RemoveMenu(menuTransitionState.menuController);
            DisableMenu(menuTransitionState.menuController);

            // If the closed menu was on top, RemoveMenu has already made this one interactive;
            // EnableMenu also activates it before its opening animation.
            EnableMenu(previousMenu);
            
            yield return TransitionToNextMenu(previousMenu);
        }

        #endregion

        private IEnumerator PushNewMenuDelayed(IUIMenuController newMenu)
        {
            // After the end of the frame this goes through the normal queued push.
            yield return new WaitForEndOfFrame();
            PushNewMenu(newMenu);
        }

        private IEnumerator PopCurrentMenuDelayed(int lastActiveUIIndex)
        {
            yield return new WaitForEndOfFrame();//no need to wait longer.
            if (lastActiveUIIndex != activeUIIndex)
            {
                yield break;
            }
            PopCurrentMenu();
        }

        #region Ui Event System State

        private void ClearButtonSelection()
        {

            SetSelectedGameObject(null);
        }

        private void ForceFocusOnMenu(IUIMenuController menuController)
        {
            GameObject lastSelectedGameObject = GetButtonToSelect(menuController);
            SetSelectedGameObject(lastSelectedGameObject);
            DetermineMenuMouseState(menuController);
        }

        private void DetermineMenuMouseState(IUIMenuController menuController)
        {
            // UI cursor mode needs both the menu's permission and player 0 on keyboard; every
            // other case uses the game cursor.
            if (menuController.AllowMouseInput && gameInput.IsPlayerControllerKeyboard(0))
            {
                gameInput.SetUICursorMode();
            }
            else
            {
                gameInput.SetGameCursorMode();
            }
        }
        
        private GameObject GetButtonToSelect(IUIMenuController menuController)
        {
            GameObject lastSelected = menuController.GetLastSelectedObject();
            if(lastSelected == null)
            {
                lastSelected = menuController.GetFirstFocusGameObject();
            }
            return lastSelected;
        }

        #endregion

        private void ForceHighlightOnGameObjectWithButton(GameObject gameObjectWithButton)
        {
            if (gameObjectWithButton == null)
            {
                return;
            }

            Button button = gameObjectWithButton.GetComponent<Button>();
            if (button == null)
            {
                return;
            }

            ForceHighlightOnButton(button);
        }

        private void ForceHighlightOnButton(Button button)
        {
            if (button == null)
            {
                return;
            }

            button.Select();
            button.OnSelect(null);
        }
        
        private void EnsureMenuIsOnTop(IUIMenuController menuRootObject)
        {
            if (activeUIIndex == activeUIMax - 1)
            {
                return;
            }
            
            // swap the menuRootObject with the menu on top
            IUIMenuController replacedMenu = ReplaceMenuAt(menuRootObject, activeUIIndex);
            ReplaceMenuAt(replacedMenu, activeUIIndex + 1);
        }

        /// <summary>
        /// Replace the menu in current activeUIIndex.
        /// </summary>
        /// <param name="menuRootObject">The replacement menu.</param>
        /// <returns>The menu that is being replaced out.</returns>
        private IUIMenuController ReplaceMenuAt(IUIMenuController menuRootObject, int activeMenuIndex)
        {
            // A slot beyond the stack is left untouched and null is returned.
            if (activeMenuIndex >= activeUIMax)
            {
                return null;
            }
            
            IUIMenuController replacedMenuRootObject = activeUIMenu[activeMenuIndex];
            activeUIMenu[activeMenuIndex] = menuRootObject;

            return replacedMenuRootObject;
        }

        #endregion

        #endregion
    }
}
