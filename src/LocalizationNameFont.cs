/*
 * Switches a text element's font and material to those configured for a language given by its
 * display name, using the localizer cached in Awake; ForceMeshUpdate rebuilds the text right away.
 */
using TMPro;
using UnityEngine;

namespace Reptile
{
    public class LocalizationNameFont : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI localizationNameText;

        [SerializeField]
        private GameFontType gameFontType;

        private IGameTextLocalizer localizer;

        private void Awake()
        {
            localizer = Core.Instance.Localizer;
        }

        public void UpdateFont(string languageName)
        {
            // A name that is not listed yields Unknown, which reaches the default font unless a
            // font entry is set to Unknown.
            SystemLanguage localizedLanguage = localizer.ConvertToLanguage(languageName);
            TextMeshProFont fontToUse = gameFontType.GetFont(localizedLanguage);
            UpdateTextMesh(fontToUse);
        }

        private void UpdateTextMesh(TextMeshProFont textMeshProFont)
        {
            localizationNameText.font = textMeshProFont.FontAsset;
            localizationNameText.fontSharedMaterial = textMeshProFont.FontMaterial;
            localizationNameText.ForceMeshUpdate();
        }
    }
}
