/*
 * Yes/no panel whose two buttons get their actions at runtime: each action goes on the delayed
 * click event when that button uses a delayed click, otherwise on its plain onClick.
 * ResetCallbacks clears the same events, and OnDestroy takes the panel off the UI manager's stack.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
    public class YesNoPanel : AMenuController
    {
        public TextMeshProMenuButton yesButton;
        public TextMeshProMenuButton noButton;

        public void SetCallbacks(UnityAction yesAction, UnityAction noAction)
        {
            // RemoveAllListeners clears every runtime listener on the event, including any the
            // base class added in Awake, so exactly this action remains.
            if (yesButton.useDelayedButtonClick)
            {
                yesButton.onDelayedButtonClick.RemoveAllListeners();
                yesButton.onDelayedButtonClick.AddListener(yesAction);
            }
            else
            {
                yesButton.onClick.RemoveAllListeners();
                yesButton.onClick.AddListener(yesAction);
            }

            if (noButton.useDelayedButtonClick)
            {
                noButton.onDelayedButtonClick.RemoveAllListeners();
                noButton.onDelayedButtonClick.AddListener(noAction);
            }
            else
            {
                noButton.onClick.RemoveAllListeners();
                noButton.onClick.AddListener(noAction);
            }
        }

        public void ResetCallbacks()
        {
            // Clears only the event SetCallbacks would have used; the other event of each button
            // keeps its listeners.
            if (yesButton.useDelayedButtonClick)
            {
                yesButton.onDelayedButtonClick.RemoveAllListeners();
            }
            else
            {
                yesButton.onClick.RemoveAllListeners();
            }

            if (noButton.useDelayedButtonClick)
            {
                noButton.onDelayedButtonClick.RemoveAllListeners();
            }
            else
            {
                noButton.onClick.RemoveAllListeners();
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // uIManager is set in Start, so a panel destroyed before its Start is not removed from
            // the stack.
            if (Core.Instance != null && uIManager != null)
            {
                uIManager.AbsolutePopIfPresent(this);
            }
        }
    }
}
