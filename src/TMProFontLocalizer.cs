/*
 * Swaps a TextMeshPro UI label's font asset and material to match the game's current language.
 * Awake takes the localizer from the core singleton. OnEnable subscribes to its language-change
 * event and applies any change that happened while the label was disabled. The fonts for each
 * language come from the assigned font type, and currentLanguage records the last applied language
 * so that matching languages are skipped.
 */
using TMPro;
using UnityEngine;

namespace Reptile
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMProFontLocalizer : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textMesh = null;
        [SerializeField] private GameFontType gameFontType = null;

        private IGameTextLocalizer localizer;
        /// <summary>
        /// Starts as Unknown, so the first OnEnable always differs from a real language and applies
        /// a font.
        /// </summary>
        private SystemLanguage currentLanguage = SystemLanguage.Unknown;

        private void Awake() 
        {
            // Must run before OnEnable, which dereferences localizer without checking for null.
            localizer = Core.Instance.Localizer;
        }

        private void OnEnable()
        {
            localizer.OnLanguageChanged += OnLanguageChanged;
            
            // If the fonts are a different language then when the localizer, update it to the correct language on enable
            if(currentLanguage != localizer.Language)
            {
                UpdateTextMeshProFont(localizer.Language);
                currentLanguage = localizer.Language;
            }
        }

        private void OnDisable()
        {
            // localizer stays null if Awake never ran, so unsubscribing is guarded in both
            // teardown paths.
            if(localizer != null)
            {
                localizer.OnLanguageChanged -= OnLanguageChanged;
            }
        }
        private void OnDestroy()
        {
            if(localizer != null)
            {
                localizer.OnLanguageChanged -= OnLanguageChanged;
            }
        }

        public void UpdateTextMeshLanguageFont(SystemLanguage language)
        {
            // Without a font type nothing changes and currentLanguage keeps its old value, so the
            // next OnEnable sees a mismatch again.
            if(gameFontType == null)
            {
                return;
            }

            UpdateTextMeshProFont(language);
            currentLanguage = language;
        }

        #region Localization Overhead

        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            UpdateTextMeshLanguageFont(localizer.Language);
        }

        private void UpdateTextMeshProFont(SystemLanguage language)
        {
            TextMeshProFont textFont = gameFontType.GetFont(language);
            UpdateTextMesh(textFont);
        }

        private void UpdateTextMesh(TextMeshProFont textMeshProFont)
        {
            textMesh.font = textMeshProFont.FontAsset;
            textMesh.fontSharedMaterial = textMeshProFont.FontMaterial;
            // Rebuilds the text mesh at once instead of waiting for TextMeshPro's next regular
            // update.
            textMesh.ForceMeshUpdate();
        }

        #endregion

    }

}
