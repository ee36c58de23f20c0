/*
 * Wraps a full-screen overlay made of one loading-screen object and one UIPopup, and forwards
 * every popup call unchanged to that popup. Init has to run first so the overlay is active, the
 * loading screen starts hidden and the popup is initialized. The async popup calls pair with
 * WaitForPopupAction, which a coroutine can yield on, and with GetLastPopupResult, which is read
 * once that wait ends.
 */
using UnityEngine;
using System.Collections;

namespace Reptile
{
    public class Overlay : MonoBehaviour
    {
        public GameObject loadingScreen;
        public UIPopup popup;

        /// <summary>
        /// Reads activeSelf, so it reports the loading screen's own flag even while the overlay
        /// object itself is inactive.
        /// </summary>
        public bool IsShowingLoadingScreen => loadingScreen.activeSelf;

        public void Init()
        {
            gameObject.SetActive(true);
            loadingScreen.SetActive(false);
            popup.Init();
        }

        public void ShowLoadingScreen()
        {
            loadingScreen.SetActive(true);
        }

        public void HideLoadingScreen()
        {
            loadingScreen.SetActive(false);
        }

        public void ShowPopup(string messageKey)
        {
            popup.Show(messageKey);
        }

        public void ShowPopup(string messageKey, string option1TextKey, UIPopup.OnPopupButtonCallback option1Callback, params string[] textsToInsert)
        {
            popup.Show(messageKey, option1TextKey, option1Callback, textsToInsert);
        }

        public void ShowPopup(string messageKey, string option1TextKey, string option2TextKey, UIPopup.OnPopupButtonCallback option1Callback, UIPopup.OnPopupButtonCallback option2Callback, params string[] textsToInsert)
        {
            popup.Show(messageKey, option1TextKey, option2TextKey, option1Callback, option2Callback, textsToInsert);
        }

        public void ShowPopupAsync(string messageKey, string option1TextKey)
        {
            popup.ShowAsync(messageKey, option1TextKey);
        }
        
        public void ShowPopupAsync(string messageKey, string option1TextKey, string option2TextKey, params string[] textToInsert)
        {
            popup.ShowAsync(messageKey, option1TextKey, option2TextKey, textToInsert);
        }

        /// <summary>
        /// Yields the popup's own wait object, so the caller's coroutine resumes only when that
        /// wait finishes.
        /// </summary>
        public IEnumerator WaitForPopupAction()
        {
            yield return popup.WaitForPopupAction();
        }

        public int GetLastPopupResult()
        {
            return popup.GetLastPopupResult();
        }
    }
}
