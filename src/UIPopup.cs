/*
 * Modal popup that shows a loading icon, a plain message, or a message with one or two localized
 * option buttons, and records which button was pressed. The Show overloads with callbacks push the
 * popup onto the UIManager stack and run the chosen callback on a press; the ShowAsync overloads
 * only activate the popup and pause, leaving the caller to poll WaitForPopupAction and read
 * GetLastPopupResult. promptResult holds the state: bit 0x80 marks an async prompt and the low
 * bits hold the pressed option. A static flag is raised when a prompt opens around a switch to the
 * core scene and cleared when the popup is hidden or answered.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Reptile
{
    public class UIPopup : AMenuController
    {
        public delegate void OnPopupButtonCallback();

        public const string UI_POPUP_BUTTON_OK_LOCALIZATION_KEY     = "BT_OK";
        public const string UI_POPUP_BUTTON_CANCEL_LOCALIZATION_KEY = "BT_CANCEL";

        /////////////////////////////////////////////////////////

        [SerializeField]
        private Button             option1Button;
        [SerializeField]
        private Button             option2Button;
        [SerializeField]
        private TMProLocalizationAddOn option1TextAddOn;
        [SerializeField]
        private TMProLocalizationAddOn option2TextAddOn;
        [SerializeField]
        private TMProLocalizationAddOn messageTextAddOn;
        [SerializeField]
        private RectTransform      option1RectTransform;
        [SerializeField]
        private RectTransform      loadingIconRectTransform;

        [SerializeField]
        private RectTransform soloButtonTransform;
        [SerializeField]
        private RectTransform dualButtonTransform;

        private OnPopupButtonCallback onOption1Callback;
        private OnPopupButtonCallback onOption2Callback;

        /// <summary>
        /// '\0' means a callback prompt awaiting a press; 0x80 means an async prompt whose presses
        /// skip Hide and callbacks; 0x01 and 0x02 record option 1 or option 2.
        /// </summary>
        private char promptResult;
        /// <summary>
        /// Set when the active scene switches to the core scene and cleared by the next scene
        /// change; while set, ShowAsync raises waitForPopupToFinish.
        /// </summary>
        private bool waitForSceneLoadingDone;
        private int  coreBuildIndex;
        private GameInput gameInput;
        internal static bool waitForPopupToFinish;
        public void Init()
        {
            gameInput = Core.Instance.GameInput;
            // Starts hidden; because UIPopup.Deactivate always calls SetupUnpauseCore, Init also
            // issues an unpause for PauseType.Prompt.
            Deactivate();
            option1Button.onClick.AddListener(Option1Callback);
            option2Button.onClick.AddListener(Option2Callback);
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
            // Build index of the core scene, compared with each newly active scene.
            coreBuildIndex = SceneManager.GetSceneByPath(Core.Instance.sceneLibrary.coreScenePath).buildIndex;
        }

        public void ShowLoading()
		{
            gameObject.SetActive(true);
            option1Button.gameObject.SetActive(false);
            option2Button.gameObject.SetActive(false);
            messageTextAddOn.gameObject.SetActive(false);
            loadingIconRectTransform.gameObject.SetActive(true);

            // A popup that is already enabled is not pushed a second time.
            if (IsEnabled)
            {
                return;
            }

            UIManager UIManager = Core.Instance.UIManager;
            if (UIManager != null)
            {
                UIManager.PushNewMenu(this);
            }
        }

        public void Show(string messageKey)
        {
            // Message-only view: no buttons are shown, so nothing sets the result bits and it
            // stays up until Hide is called.
            promptResult = '\0';
            gameObject.SetActive(true);
            option1Button.gameObject.SetActive(false);
            option2Button.gameObject.SetActive(false);
            messageTextAddOn.gameObject.SetActive(true);
            loadingIconRectTransform.gameObject.SetActive(false);
            
            option1RectTransform.localPosition = soloButtonTransform.position;
            messageTextAddOn.AssignAndUpdateText(messageKey, GroupOptions.Text);

            if (IsEnabled)
            {
                return;
            }

            UIManager UIManager = Core.Instance.UIManager;
            if (UIManager != null)
            {
                UIManager.PushNewMenu(this);
            }
        }

        public void ShowAsync(string messageKey, string option1TextKey, params string[] textsToInsert)
        {
            if (waitForSceneLoadingDone)
			{
                waitForPopupToFinish = true;
			}

            // Example: pressing option 2 after this gives (0x80 & 0x7f) | 2 = 2, so
            // WaitForPopupAction ends and GetLastPopupResult returns 2, with no Hide or callback.
            promptResult = (char)128;
            gameObject.SetActive(true);
            option2Button.gameObject.SetActive(false);
            option1Button.gameObject.SetActive(true);
            messageTextAddOn.gameObject.SetActive(true);
            loadingIconRectTransform.gameObject.SetActive(false);

            option1RectTransform.localPosition = soloButtonTransform.localPosition;

            option1Button.Select();
            option1TextAddOn.AssignAndUpdateText(option1TextKey, GroupOptions.Text);
            messageTextAddOn.AssignAndUpdateText(messageKey, GroupOptions.Text, textsToInsert);

            // Async prompts are not pushed onto the menu stack, so they pause here instead of
            // through Activate.
            SetupPauseCore();
        }

        public void Show(string messageKey, string option1TextKey, OnPopupButtonCallback option1Callback, params string[] textsToInsert)
        {
            ShowAsync(messageKey, option1TextKey, textsToInsert);
            // Clearing the 0x80 flag set by ShowAsync switches to callback mode, so a press hides
            // the popup and runs option1Callback.
            promptResult = '\0';
            onOption1Callback = option1Callback;

            if (IsEnabled)
            {
                return;
            }

            UIManager UIManager = Core.Instance.UIManager;
            if (UIManager != null)
            {
                UIManager.PushNewMenu(this);
            }
        }

        public void ShowAsync(string messageKey, string option1TextKey, string option2TextKey, params string[] textsToInsert)
        {
            if (waitForSceneLoadingDone)
            {
                waitForPopupToFinish = true;
            }

            promptResult = (char)128;
            gameObject.SetActive(true);
            option2Button.gameObject.SetActive(true);
            option1Button.gameObject.SetActive(true);
            messageTextAddOn.gameObject.SetActive(true);
            loadingIconRectTransform.gameObject.SetActive(false);

            // With two buttons, option 1 moves to the dual-button position.
            option1RectTransform.localPosition = dualButtonTransform.localPosition;
            option1Button.Select();
            option1TextAddOn.AssignAndUpdateText(option1TextKey, GroupOptions.Text);
            option2TextAddOn.AssignAndUpdateText(option2TextKey, GroupOptions.Text);
            messageTextAddOn.AssignAndUpdateText(messageKey, GroupOptions.Text, textsToInsert);

            SetupPauseCore();
        }

        public void Show(string messageKey, string option1TextKey, string option2TextKey, OnPopupButtonCallback option1Callback, OnPopupButtonCallback option2Callback, params string[] textsToInsert)
        {
            ShowAsync(messageKey, option1TextKey, option2TextKey, textsToInsert);
            promptResult = '\0';
            onOption1Callback = option1Callback;
            onOption2Callback = option2Callback;

            if (IsEnabled)
            {
                return;
            }

            UIManager UIManager = Core.Instance.UIManager;
            if (UIManager != null)
            {
                UIManager.PushNewMenu(this);
            }
        }

        public void Hide()
        {
            if (!IsEnabled)
            {
                return;
            }

            UIManager UIManager = Core.Instance.UIManager;
            if (UIManager != null)
            {
                UIManager.PopCurrentMenu();
            }
            else
            {
                // Without a UIManager the popup deactivates itself; either way the wait flag is
                // cleared.
                Deactivate();
            }
            waitForPopupToFinish = false;
        }

        public IEnumerator WaitForPopupAction()
        {
            // Loops until any of the low seven bits is set, which only the button handlers do; the
            // 0x80 flag alone keeps it waiting.
            while ((promptResult & '\u007f') == 0)
            {
                yield return null;
            }

            yield break;
        }

        public int GetLastPopupResult()
        {
            // After a press this is 1 or 2; before a press in async mode it still returns 128,
            // since the 0x80 flag survives the 0x7fff mask.
            return (int)(promptResult & '\u7fff');
        }

        protected void Option1Callback()
        {
            if ((promptResult & '\u0080') == '\0')
            {
                // While the loading icon is showing the popup stays up; otherwise it is hidden
                // before the callback runs.
                if (!loadingIconRectTransform.gameObject.activeSelf)
                {
                    Hide();
                }

                onOption1Callback();
                // Both callbacks are cleared so each prompt runs at most one of them.
                onOption1Callback = null;
                onOption2Callback = null;
            }

            // Drops the 0x80 flag and sets bit 1, which ends WaitForPopupAction.
            promptResult = (char)((promptResult & '\u007f') | '\u0001');
            waitForPopupToFinish = false;
            return;
        }

        protected void Option2Callback()
        {
            if ((promptResult & '\u0080') == '\0')
            {
                if (!loadingIconRectTransform.gameObject.activeSelf)
                {
                    Hide();
                }

                onOption2Callback();
                onOption1Callback = null;
                onOption2Callback = null;
            }

            promptResult = (char)((promptResult & '\u007f') | '\u0002');
            waitForPopupToFinish = false;
            return;
        }

        private void SetupPauseCore()
        {
            Core core = Core.Instance;

            // Inside a stage the pause goes through BaseModule, elsewhere through Core;
            // SetupUnpauseCore mirrors this and also restores mouse input outside a stage.
            if (core.BaseModule.IsPlayingInStage)
            {
                core.BaseModule.PauseGame(PauseType.Prompt);
            }
            else
            {
                core.PauseCore(PauseType.Prompt);
            }
        }

        private void SetupUnpauseCore()
        {
            Core core = Core.Instance;

            if (core.BaseModule.IsPlayingInStage)
            {
                core.BaseModule.UnPauseGame(PauseType.Prompt);
            }
            else
            {
                core.UnPauseCore(PauseType.Prompt);
                core.BaseModule.RestoreMouseInputState();
            }
        }

        public override GameObject GetFirstFocusGameObject()
        {
            // The loading and message-only views hide option 1, so they offer no focus target.
            if (option1Button.gameObject.activeInHierarchy)
            {
                return option1Button.gameObject;
            }

            return null;
        }

        public override void Activate()
        {
            base.Activate();
            // Activation through the menu stack pauses as well.
            SetupPauseCore();
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Unpauses even when base.Deactivate returned early because the popup was already
            // hidden.
            SetupUnpauseCore();
            
            UIManager UIManager = Core.Instance.UIManager;
            if (UIManager != null)
            {
                 UIManager.RemoveMenuIfJustPopped(this);
            }
        }
        private void SceneManager_activeSceneChanged(Scene current, Scene next)
        {
            // The change that follows the switch to the core scene clears the flag and skips the
            // core check.
            if (waitForSceneLoadingDone)
			{
                waitForSceneLoadingDone = false;
                return;
			}

            // Example: if a popup is visible when the core scene becomes active,
            // waitForPopupToFinish is raised at once.
            if (next.buildIndex == coreBuildIndex)
			{
                waitForSceneLoadingDone = true;
                if(gameObject.activeInHierarchy)
				{
                    waitForPopupToFinish = true;
				}
			}
        }
    }
}
