/*
 * Switches a TextMeshPro label between default, highlighted and highlighted-pressed looks, each
 * resolved from a GameFontType for the active language, and offers visibility and alpha helpers
 * used for blinking. Awake reads the default fonts and sets currentFontType. OnEnable then
 * subscribes to the localizer and, if the language differs from the last one applied, reloads all
 * three fonts and reapplies the one named by currentFontType. Colour changes keep the label's
 * existing alpha, so highlighting does not undo a blink in progress.
 */
using System;
using TMPro;
using UnityEngine;

namespace Reptile
{
    public class TextMeshProMenuButtonFont : MonoBehaviour
    {

        #region 7e4b445f-e95f-4e98-89de-9af1c39e227f
        public void HighlightText()
        {
            textMesh.font = highlightedFont.FontAsset;
            // The font asset is always swapped. The material and currentFontType change only when
            // a highlighted material is set and differs from the current shared one.
            if (highlightedFont.FontMaterial != null && !textMesh.fontSharedMaterial.Equals(highlightedFont.FontMaterial))
            {
                textMesh.fontSharedMaterial = highlightedFont.FontMaterial;
                currentFontType = highlightedGameFontType;
            }

            textMesh.color = new Color(selectedColor.r, selectedColor.g, selectedColor.b, textMesh.color.a);
        }
        #endregion

        #region 138d2a26-03a3-488c-a020-af674aaed8ea
        /// <summary>
        /// Unlike HighlightText, this assigns the default material unconditionally and always
        /// records the default type, so a later language change reapplies the default font.
        /// </summary>
        public void DeHighlightText()
        {
            textMesh.font = defaultFont.FontAsset;
            textMesh.fontSharedMaterial = defaultFont.FontMaterial;
            textMesh.color = new Color(deselectedColor.r, deselectedColor.g, deselectedColor.b, textMesh.color.a);
            currentFontType = defaultGameFontType;
        }
        #endregion

        #region df9109f2-2c0a-479b-9f5c-7597a128817f
        public void ShowPressedText()
        {
            // The pressed font asset is applied only when the label is not already on the
            // highlighted font asset. The pressed material follows the same null and equality
            // check as in HighlightText.
            if (!textMesh.font.Equals(highlightedFont.FontAsset))
            {
                textMesh.font = highlightedPressedFont.FontAsset;
            }

            if (highlightedPressedFont.FontMaterial != null && !textMesh.fontSharedMaterial.Equals(highlightedPressedFont.FontMaterial))
            {
                textMesh.fontSharedMaterial = highlightedPressedFont.FontMaterial;
            }

            currentFontType = highlightedPressedGameFontType;
            textMesh.color = new Color(selectedColor.r, selectedColor.g, selectedColor.b, textMesh.color.a);
        }
        #endregion

        #region 7dcb4b6b-0da3-47ea-83d2-8e5a05a6c6a6
        public void HideText()
        {
            // HideText and ShowText toggle the label's GameObject, separately from the alpha that
            // ToggleTextVisibility uses; EndButtonPress resets both.
            textMesh.gameObject.SetActive(false);
        }
        #endregion

        #region 2d6a7f0d-0d6c-45b1-956c-60a4d8bed41e
        public void ShowText()
        {
            textMesh.gameObject.SetActive(true);
        }
        #endregion

        #region 87ab5872-c131-4c76-a59d-c3133cb789d7
        public void ShowTextAlpha()
        {
            textMesh.alpha = 1;
        }
        #endregion

        #region 655709a1-cafc-41a5-8092-ee645c006198
        public void ToggleTextVisibility()
        {
            // Truncates alpha to an integer, inverts its bits and keeps the lowest one. Alpha 1
            // gives 0 and alpha 0 gives 1. Any alpha below 1, such as 0.5, truncates to 0 and
            // becomes 1.
            textMesh.alpha = (~(Int32) textMesh.alpha) & 1;
        }
        #endregion

        #region f3e61da6-d688-4e67-9cef-b664faef84b0
        private void Awake()
        {
            localizer = Core.Instance.Localizer;
            // Core.Instance must exist before this Awake. The default fonts set here are replaced
            // in OnEnable when localizer.Language differs from currentLanguage.
            currentFontType = defaultGameFontType;

            SetTextMeshProFonts();
        }
        #endregion

        #region 99e3b66a-17ec-4ec5-aacc-e9ae2954d2cc
        private void OnEnable()
        {
            // Subscribing on each enable pairs with the unsubscribe in OnDisable. The language
            // check catches a change made while the object was disabled.
            localizer.OnLanguageChanged += OnLanguageChanged;

            if (currentLanguage != localizer.Language)
            {
                UpdateTextMeshProFonts(localizer.Language);
                currentLanguage = localizer.Language;
            }
        }
        #endregion

        #region e8dfbf25-38b8-4479-8d3d-8c6e42face9a
        private void SetTextMeshProFonts()
        {
            highlightedFont = highlightedGameFontType.DefaultFont;
            defaultFont = defaultGameFontType.DefaultFont;
            highlightedPressedFont = highlightedPressedGameFontType.DefaultFont;
        }
        #endregion

        #region a5b639ea-0c2b-4be4-9ce2-53a4814ff0e4
        private void OnDisable()
        {
            if (localizer != null)
            {
                localizer.OnLanguageChanged -= OnLanguageChanged;
            }
        }
        #endregion

        #region e592e674-c716-4e19-8af1-2f3c9cf9533e
        private void OnDestroy()
        {
            if (localizer != null)
            {
                localizer.OnLanguageChanged -= OnLanguageChanged;
            }
        }
        #endregion

        #region 3f241f72-96ab-426e-953d-37d38a2348a3
        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            UpdateTextMeshProFonts(localizer.Language);
            currentLanguage = localizer.Language;
        }
        #endregion

        #region 8e1ae3ec-d6ba-46ea-9cf6-722a4d0b1f7a
        /// <summary>
        /// Resolves all three fonts for the language, then reapplies the font of currentFontType so
        /// the visible state survives the switch.
        /// </summary>
        internal void UpdateTextMeshProFonts(SystemLanguage language)
        {
            highlightedFont = highlightedGameFontType.GetFont(language);
            defaultFont = defaultGameFontType.GetFont(language);
            highlightedPressedFont = highlightedPressedGameFontType.GetFont(language);

            TextMeshProFont currentFont = currentFontType.GetFont(language);
            UpdateTextMesh(currentFont);
        }
        #endregion

        #region f280271c-4e15-4dff-8436-1b12a56dabac
        private void UpdateTextMesh(TextMeshProFont font)
        {
            // Sets fontMaterial here, where the other methods set fontSharedMaterial, and forces a
            // mesh rebuild so the new font shows at once.
            textMesh.font = font.FontAsset;
            textMesh.fontMaterial = font.FontMaterial;
            textMesh.ForceMeshUpdate();
        }
        #endregion

        public GameFontType highlightedGameFontType = null;
        public GameFontType defaultGameFontType = null;
        public GameFontType highlightedPressedGameFontType = null;

        private TextMeshProFont highlightedFont = null;
        private TextMeshProFont defaultFont = null;
        private TextMeshProFont highlightedPressedFont = null;
        private GameFontType currentFontType = null;

        public Color selectedColor;
        public Color deselectedColor;
        public TextMeshProUGUI textMesh;

        private IGameTextLocalizer localizer = null;
        /// <summary>
        /// Starts as Unknown, so the first OnEnable applies language fonts unless
        /// localizer.Language is itself Unknown.
        /// </summary>
        private SystemLanguage currentLanguage = SystemLanguage.Unknown;
    }
}
