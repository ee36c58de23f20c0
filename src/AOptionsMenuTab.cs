/*
 * Options tab that shows or hides its settings container around one optional tab animation and
 * saves settings when it is switched off. Opening plays the animation forward and reveals the
 * container when it ends; closing hides the container at once, plays backward, and calls
 * Deactivate when done. Deactivate saves only if Activate marked the tab active, then hides the
 * container, resets text selectables and deactivates the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class AOptionsMenuTab : MonoBehaviour, IUIElement
    {
        [SerializeField]
        private GameObject settingsContainer;

        [SerializeField]
        private UIAnimationController optionsTabAnimation;

        [SerializeField]
        private GameObject firstSelectable;
        [SerializeField]
        private GameObject lastSelectable;

        [SerializeField]
        private Button openTabButton;
        [SerializeField]
        private GameObject tabButtonContainer;
        [SerializeField]
        private bool allowMouseInput;

        /// <summary>
        /// Reflects activeSelf; assignments are ignored.
        /// </summary>
        public bool IsEnabled { get { return gameObject.activeSelf; } set { } }

        public bool AllowMouseInput { get { return allowMouseInput; } }

        public bool IsShowingAnimation { get { return optionsTabAnimation != null && optionsTabAnimation.IsPlayingAnimation; } }

        public bool HasAnimation { get { return optionsTabAnimation != null; } }

        public Button OpenTabButton { get { return openTabButton; } }

        protected SaveManager saveManager;
        protected bool isActive;

        private ITextSelectable[] textSelectables;

        protected virtual void Awake()
        {
            // Core.Instance must already exist when this tab's Awake runs.
            saveManager = Core.Instance.SaveManager;
            textSelectables = gameObject.GetComponentsInChildren<ITextSelectable>();
        }

        public virtual void Activate()
        {
            isActive = true;
            gameObject.SetActive(true);
        }

        public virtual void Deactivate()
        {
            // isActive is cleared just after, so settings are saved once per Activate even when
            // Deactivate runs again, for example from the closing animation's end.
            if (saveManager != null && isActive)
            {
                saveManager.SaveSettings();
            }

            isActive = false;
            HideSettingsContainer();
            ResetButtonsSelectableState();
            gameObject.SetActive(false);
        }

        public void ShowOpeningAnimation()
        {
            // Without an animation nothing happens, and the settings container is not shown
            // either.
            if (!HasAnimation)
            {
                return;
            }

            PlayOpenAnimation();
        }

        public void ShowClosingAnimation()
        {
            if (!HasAnimation)
            {
                return;
            }

            PlayClosingAnimation();
            HideSettingsContainer();
        }

        public GameObject GetFirstFocusGameObject()
        {
            // firstSelectable is already a GameObject, so .gameObject returns the same object.
            return firstSelectable.gameObject;
        }

        public GameObject GetLastSelectable()
        {
            return lastSelectable.gameObject;
        }

        public GameObject GetRoot()
        {
            return gameObject;
        }

        public void ShowSettingsContainer()
        {
            settingsContainer.SetActive(true);
        }

        public void HideSettingsContainer()
        {
            settingsContainer.SetActive(false);
        }
        
        public void HideTabButtonContainer()
        {
            tabButtonContainer.SetActive(false);
        }

        private void PlayOpenAnimation()
        {
            optionsTabAnimation.PlayAnimation();
            // The handler removes itself on the first end event, so repeated openings do not stack
            // subscriptions.
            optionsTabAnimation.OnAnimationEnded += OnOpeningAnimationEnded;
        }

        private void OnOpeningAnimationEnded()
        {
            optionsTabAnimation.OnAnimationEnded -= OnOpeningAnimationEnded;
            ShowSettingsContainer();
        }

        private void PlayClosingAnimation()
        {
            optionsTabAnimation.PlayAnimationBackward();
            optionsTabAnimation.OnAnimationEnded += OnClosingAnimationEnded;
        }

        private void OnClosingAnimationEnded()
        {
            optionsTabAnimation.OnAnimationEnded -= OnClosingAnimationEnded;
            // Saves settings here if the tab is still marked active.
            Deactivate();
        }

        private void ResetButtonsSelectableState()
        {
            for (int i = 0; i < textSelectables.Length; i++)
            {
                textSelectables[i].ResetSelectableState();
            }
        }
    }
}
