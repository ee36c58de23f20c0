/*
 * Base behaviour for a menu screen. It holds the inspector settings exposed as properties (first
 * focus object, menu type, pause and phone permissions, mouse input, draw-on-top) and remembers
 * the last selected button. It also drives the transition animations: each opening, closing or
 * custom play swaps currentAnimation, moves the start and end listeners onto the new controller,
 * and turns text selectables off as raycast targets until the animation ends. A screen size change
 * rebuilds the tweens one frame later, or, while the menu is inactive, flags them to be rebuilt
 * before the next forward play.
 */
using System.Collections;
using UnityEngine;

namespace Reptile
{
    // SUMMARY
    // Abstract class that all menus should inherit and implement.
    public abstract class AMenuController : MonoBehaviour, IMenuAnimationTransitionController, IUIMenuController, IUIElement
    {
        [SerializeField]
        protected GameObject firstMenuButton;
        [SerializeField]
        protected Menu menuType;

        [SerializeField]
        protected bool allowMouseInput = true;
        [SerializeField]
        private bool alwaysShowOnTop;
        [SerializeField]
        private bool allowPauseMenu;
        [SerializeField]
        private bool allowPhone;

        [SerializeField]
        private UIAnimationController[] menuAnimations;
        [SerializeField]
        private UIAnimationController defaultAnimation;

        [SerializeField]
        private bool rememberLastSelectedButton = true;

        /// <summary>
        /// Plain auto-property; this base class never sets or reads it, so its value comes from
        /// whatever code drives the menu.
        /// </summary>
        public bool IsEnabled { get; set; }
        public bool AlwaysShowOnTop { get { return alwaysShowOnTop; } }
        public Menu MenuType { get { return menuType; } }
        /// <summary>
        /// True only while a controller picked by one of the play methods is still running;
        /// OnMenuAnimationEnded clears currentAnimation, which makes it false again.
        /// </summary>
        public bool IsTransitioning { get {  return currentAnimation != null && currentAnimation.IsPlayingAnimation; } }
        public bool AllowPauseMenu { get { return allowPauseMenu; } }
        public bool AllowPhone { get {  return allowPhone; } }
        public bool AllowMouseInput { get {  return allowMouseInput; } }

        /// <summary>
        /// Stays null until SetLastSelectedObject runs with rememberLastSelectedButton on.
        /// </summary>
        protected GameObject lastSelectedButton;
        /// <summary>
        /// uIManager and mn are filled in Start, so they are null during Awake and in anything that
        /// runs before the first Start.
        /// </summary>
        protected UIManager  uIManager;

        protected AudioManager mn;

        /// <summary>
        /// The controller whose OnAnimationStarted and OnAnimationEnded events currently carry this
        /// menu's handlers; every play method unsubscribes from the old one before replacing it.
        /// </summary>
        private UIAnimationController currentAnimation;

        protected TextMeshProMenuButton[] textMeshProMenuButtons;
        private ITextSelectable[] textSelectables;

        /// <summary>
        /// Set when the screen size changes while the menu is inactive; the next forward play
        /// (opening or custom) clears it and defers the play so the tweens are rebuilt first.
        /// </summary>
        private bool recreateTweens;
        public virtual void Activate()
        {
            gameObject.SetActive(true);
        }

        public virtual void Deactivate()
        {
            // Menus already hidden skip the selectable reset and the SetActive call, so a second
            // Deactivate does nothing here.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            ResetSelectableState();
            gameObject.SetActive(false);
        }

        public virtual GameObject GetRoot()
        {
            return gameObject;
        }

        public virtual GameObject GetFirstFocusGameObject()
        {
            return firstMenuButton;
        }

        public virtual GameObject GetLastSelectedObject()
        {
            return lastSelectedButton;
        }

        public virtual IMenuAnimationTransitionController ShowMenu()
        {
            return this;
        }

        public virtual IMenuAnimationTransitionController HideMenu()
        {
            return this;
        }

		public void SetLastSelectedObject(GameObject lastSelectedObject)
        {
            // With remembering off, the stored button is left as it was instead of being cleared.
            if (!rememberLastSelectedButton)
            {
                return;
            }

            lastSelectedButton = lastSelectedObject;
		}

        public void OnPressedBackButton()
        {
            // Back presses during a transition are dropped, not queued.
            if (IsTransitioning)
            {
                return;
            }

            HandlePressedBackButton();
        }

        public void ShowOpeningMenuTransitionAnimation(Menu fromMenu)
        {
            if (currentAnimation != null) DestroyAnimationListeners(currentAnimation);
            // Chosen by the menu the player comes from; with no match this is defaultAnimation, so
            // the early return below only runs when that is also unassigned.
            currentAnimation = GetMenuAnimationController(fromMenu);
            if (currentAnimation == null)
            {
                // No OnAnimationEnded will arrive in this case, so raycast targets are restored
                // directly; otherwise selectables switched off by an earlier play or button press
                // could stay unclickable.
                EnableSelectablesAsRaycastTarget();
                return;
            }

            // A pending rebuild means the layout changed while hidden, so the tweens are rebuilt
            // on the next frame before playing; listeners are attached only once that deferred
            // play starts.
            if (recreateTweens)
            {
                recreateTweens = false;
                PlayAnimationAfterTweenRecreation(currentAnimation);
                return;
            }

            // Listeners are added on each play and removed in OnMenuAnimationEnded or when another
            // play replaces this one, giving one subscription per play.
            SetupAnimationListeners(currentAnimation);
            // Raycast targets stay off for the whole animation and come back in
            // OnMenuAnimationEnded.
            DisableSelectablesAsRaycastTarget();
            PlayAnimation(currentAnimation);
        }

        public void ShowClosingMenuTransitionAnimation(Menu toMenu)
        {
            if (currentAnimation != null) DestroyAnimationListeners(currentAnimation);
            // The closing path looks up by the destination menu; with no controller it returns
            // without touching raycast state, unlike the opening path.
            currentAnimation = GetMenuAnimationController(toMenu);
            if (currentAnimation == null)
            {
                return;
            }

            SetupAnimationListeners(currentAnimation);
            DisableSelectablesAsRaycastTarget();
            PlayAnimationBackward(currentAnimation);
        }

        public void PlayCustomMenuAnimation(int index)
        {
            if (currentAnimation != null) DestroyAnimationListeners(currentAnimation);
            // Picks from menuAnimations by position rather than by menu; out-of-range indices fall
            // back as in the int overload.
            currentAnimation = GetMenuAnimationController(index);
            if (currentAnimation == null)
            {
                return;
            }

            if (recreateTweens)
            {
                recreateTweens = false;
                PlayAnimationAfterTweenRecreation(currentAnimation);
                return;
            }

            SetupAnimationListeners(currentAnimation);
            DisableSelectablesAsRaycastTarget();
            PlayAnimation(currentAnimation);
        }

        public void PlayCustomMenuAnimationBackwards(int index)
        {
            if (currentAnimation != null) DestroyAnimationListeners(currentAnimation);
            currentAnimation = GetMenuAnimationController(index);
            if (currentAnimation == null)
            {
                return;
            }

            SetupAnimationListeners(currentAnimation);
            DisableSelectablesAsRaycastTarget();
            PlayAnimationBackward(currentAnimation);
        }

        protected virtual void Awake()
        {
            // GetComponentsInChildren without includeInactive skips inactive children, so only
            // selectables active at Awake take part in raycast toggling and resets.
            textSelectables = gameObject.GetComponentsInChildren<ITextSelectable>();
            textMeshProMenuButtons = gameObject.GetComponentsInChildren<TextMeshProMenuButton>();

            // Static event; OnDestroy unsubscribes, so subclasses overriding Awake or OnDestroy
            // must call the base versions to keep the pair balanced.
            Core.OnScreenSizeChanged += OnScreenSizeChanged;
            ListenForButtonPress();
        }

		protected virtual void Start()
        {
            // Fetched in Start, after every Awake has run.
            uIManager = Core.Instance.UIManager;
            mn = Core.Instance.AudioManager;
        }

        protected virtual void OnDestroy()
        {
            Core.OnScreenSizeChanged -= OnScreenSizeChanged;
            StopListeningForButtonPress();
        }

        protected virtual void OnMenuAnimationStarted()
        {

        }

        protected virtual void HandlePressedBackButton()
        {
            
        }

        protected virtual void OnMenuAnimationEnded()
        {
            // Ends the single subscription made for this play and clears currentAnimation, so
            // IsTransitioning turns false and the next play starts from a clean state.
            DestroyAnimationListeners(currentAnimation);
            EnableSelectablesAsRaycastTarget();
            currentAnimation = null;
        }

        private void ListenForButtonPress()
        {
            for (int i = 0; i < textMeshProMenuButtons.Length; i++)
            {
                // Only buttons that both delay their click and block input meanwhile are hooked:
                // onClick turns raycast targets off and the delayed click may turn them back on.
                // StopListeningForButtonPress tests the same condition to remove the same pair.
                if (textMeshProMenuButtons[i].UseDelayedButtonClick && textMeshProMenuButtons[i].DisableInputDuringDelay)
                {
                    textMeshProMenuButtons[i].onClick.AddListener(OnMenuButtonPressed);
                    textMeshProMenuButtons[i].onDelayedButtonClick.AddListener(OnMenuButtonPressedFinished);
                }
            }
        }

        private void StopListeningForButtonPress()
        {
            for (int i = 0; i < textMeshProMenuButtons.Length; i++)
            {
                if (textMeshProMenuButtons[i].UseDelayedButtonClick && textMeshProMenuButtons[i].DisableInputDuringDelay)
                {
                    textMeshProMenuButtons[i].onClick.RemoveListener(OnMenuButtonPressed);
                    textMeshProMenuButtons[i].onDelayedButtonClick.RemoveListener(OnMenuButtonPressedFinished);
                }
            }
        }

        private void SetupAnimationListeners(UIAnimationController menuAnimationController)
        {
            menuAnimationController.OnAnimationStarted += OnMenuAnimationStarted;
            menuAnimationController.OnAnimationEnded += OnMenuAnimationEnded;
        }

        private void DestroyAnimationListeners(UIAnimationController menuAnimationController)
        {
            menuAnimationController.OnAnimationStarted -= OnMenuAnimationStarted;
            menuAnimationController.OnAnimationEnded -= OnMenuAnimationEnded;
        }

        private UIAnimationController GetMenuAnimationController(int index)
        {
            // Indices at or past the end fall back; with three entries, index 3 or 10 both return
            // defaultAnimation.
            if (index >= menuAnimations.Length)
            {
                return defaultAnimation;
            }

            return menuAnimations[index];
        }

        private UIAnimationController GetMenuAnimationController(Menu menu)
        {
            for (int i = 0; i < menuAnimations.Length; i++)
            {
                // First match wins; with entries for menus A, B, A, asking for A returns the first
                // entry.
                if (menuAnimations[i].useFromMenu == menu)
                {
                    return menuAnimations[i];
                }
            }
            return defaultAnimation;
        }

        private void ResetSelectableState()
        {
            for (int i = 0; i < textSelectables.Length; i++)
            {
                textSelectables[i].ResetSelectableState();
            }
        }

        private void EnableSelectablesAsRaycastTarget()
        {
            for (int i = 0; i < textSelectables.Length; i++)
            {
                textSelectables[i].EnableSelectableAsRaycastTarget();
            }
        }

        private void DisableSelectablesAsRaycastTarget()
        {
            for (int i = 0; i < textSelectables.Length; i++)
            {
                textSelectables[i].DisableSelectableAsRaycastTarget();
            }
        }

        private void OnScreenSizeChanged(int newWidth, int newHeight)
        {
            // Coroutines cannot be started on an inactive GameObject, so a hidden menu only
            // records the need and rebuilds on its next forward play.
            if (!gameObject.activeSelf)
            {
                recreateTweens = true;
                return;
            }

            // With no custom animations nothing is rebuilt, and defaultAnimation is not completed
            // either.
            if (menuAnimations.Length == 0)
            {
                return;
            }

            StartCoroutine(RecreateAllTweensInActiveMenu());
        }

        private IEnumerator RecreateAllTweensInActiveMenu()
        {
            // The rectTransforms of this are not updated in this frame so the tweens will not be created properly.
            // We need to now wait for the rectTransform to update first and then recreate the tweens
            yield return null;

            // Running tweens are forced to completion before the rebuild; defaultAnimation is only
            // completed here, not recreated.
            CompleteAllAnimations();
            RecreateAllTweens();
            CompleteDefaultAnimation();
        }

        private void RecreateAllTweens()
        {
            for (int i = 0; i < menuAnimations.Length; i++)
            {
                menuAnimations[i].RecreateAllTweens();
            }
        }

        private void CompleteAllAnimations()
        {
            for (int i = 0; i < menuAnimations.Length; i++)
            {
                menuAnimations[i].CompleteAllTweens();
            }
        }

        private void CompleteDefaultAnimation()
        {
            defaultAnimation.CompleteAllTweens();
        }

        private void PlayAnimationAfterTweenRecreation(UIAnimationController menuAnimationController)
        {
            // The play itself happens one frame later inside the coroutine.
            StartCoroutine(WaitForTweenReinitialization(menuAnimationController));
        }

        private IEnumerator WaitForTweenReinitialization(UIAnimationController menuAnimationController)
        {
            // The rectTransforms of this are not updated in this frame so the tweens will not be created properly.
            // We need to now wait for the rectTransform to update first and then recreate the tweens
            yield return RecreateAllTweenNextFrame();

            // A play started during the wait has taken over.
            if (menuAnimationController != currentAnimation || menuAnimationController.IsPlayingAnimation)
            {
                yield break;
            }

            // Listeners are attached only after the checks above, so a deferred play that gets
            // replaced leaves no subscription behind; removing an unsubscribed handler in the
            // replacing play has no effect.
            SetupAnimationListeners(menuAnimationController);
            DisableSelectablesAsRaycastTarget();
            PlayAnimation(menuAnimationController);
        }

        private IEnumerator RecreateAllTweenNextFrame()
        {
            // We need to now wait for the next frame to render before
            // recreating the tweens otherwise the rectTransforms are not
            // in the final positions yet
            yield return null;

            // Same completion and rebuild as RecreateAllTweensInActiveMenu, but defaultAnimation
            // is left alone.
            CompleteAllAnimations();
            RecreateAllTweens();
        }

        private void PlayAnimation(UIAnimationController menuAnimationController)
        {
            menuAnimationController.PlayAnimation();
        }

        private void PlayAnimationBackward(UIAnimationController menuAnimationController)
        {
            menuAnimationController.PlayAnimationBackward();
        }

        private void OnMenuButtonPressed()
        {
            // Runs on the immediate click of buttons hooked in ListenForButtonPress, blocking
            // further clicks during the delay.
            DisableSelectablesAsRaycastTarget();
        }

        private void OnMenuButtonPressedFinished()
        {
            // While an animation is running its end handler restores raycast targets, so this only
            // re-enables them when no animation is active.
            if (currentAnimation == null)
            {
                EnableSelectablesAsRaycastTarget();
            }
        }
    }
}
