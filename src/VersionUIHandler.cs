/*
 * Shows a version label built from the localized version caption, the game version and the
 * platform user's name. It subscribes to the localizer's language-change event in Awake and
 * rebuilds the text whenever that event fires, unsubscribing in OnDestroy so the localizer keeps
 * no reference to this object.
 */
using TMPro;
using UnityEngine;

namespace Reptile
{
    public class VersionUIHandler : MonoBehaviour
    {
        private const string VERSION_LOCALIZATION_KEY = "MAIN_MENU_VERSION";
        public TextMeshProUGUI versionText;

        private IGameTextLocalizer localizer;

        public void Awake()
        {
            localizer = Core.Instance.Localizer;

            localizer.OnLanguageChanged += OnLanguageChanged;
            SetVersionText();
        }

        protected void OnDestroy()
        {
            localizer.OnLanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            SetVersionText();
        }

        private void SetVersionText()
        {
            string versionLocalizedText = localizer.GetUserInterfaceText(VERSION_LOCALIZATION_KEY);
            // The caption, colon and game version sit inside TextMeshPro allcaps tags, while the
            // dash and user name come after the closing tag, so the name keeps its own case.
            versionText.text = "<allcaps>" + versionLocalizedText + ": " + Core.Instance.GameVersion + "</allcaps> - "
                               + Core.Instance.Platform.User.UserName;
        }
    }
}
