/*
 * A TextMesh Pro UI text that fills itself from a stored key and group whenever it is enabled and
 * whenever the localizer reports a language change. It then applies the sprite asset for the
 * current controller so that button glyphs render. The serialized key and group are hidden from
 * the default inspector.
 */
using TMPro;
using UnityEngine;

namespace Reptile
{
    public class LocalizedTMProText : TextMeshProUGUI
    {
        [SerializeField, HideInInspector]
        private string localizationKey = string.Empty;

        [SerializeField, HideInInspector]
        private GroupOptions localizationGroup;

        /// <summary>
        /// Shared by every instance and created by the first Awake, because it depends only on
        /// global platform data and input.
        /// </summary>
        private static TextMeshProButtonSpriteHandler buttonSpriteHandler;

        protected override void Awake()
        {
            base.Awake();

            if (buttonSpriteHandler == null)
            {
                buttonSpriteHandler = new TextMeshProButtonSpriteHandler(Core.Instance.platformData.buttonSpriteData, Core.Instance.GameInput);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            IGameTextLocalizer localizer = Core.Instance.Localizer;
            // Applies the current language at once, because a change raised while the text was
            // disabled was missed.
            OnLanguageChanged(localizer);
            localizer.OnLanguageChanged += OnLanguageChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Core.Instance.Localizer.OnLanguageChanged -= OnLanguageChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Core or its localizer may already be destroyed during teardown. Removing a handler
            // that was never added, or that OnDisable already removed, does nothing.
            if (Core.Instance != null && Core.Instance.Localizer != null)
                Core.Instance.Localizer.OnLanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            SetLocalizationOnText(this, localizationKey, localizationGroup, localizer);
        }

        public void SetLocalizationOnText(TextMeshProUGUI textMesh, string localizedKey, GroupOptions groupOption, IGameTextLocalizer localizer, params string[] textsToInsert)
        {
            switch (groupOption)
            {
                case GroupOptions.Text:
                    textMesh.text = localizer.GetUserInterfaceText(localizedKey, textsToInsert);
                    break;
                case GroupOptions.Dialogue:
                    textMesh.text = localizer.GetDialogueText(localizedKey, textsToInsert);
                    break;
                case GroupOptions.Credits:
                    // Credits take field 2 of the colon-separated value and ignore textsToInsert.
                    textMesh.text = localizer.GetCreditsText(localizedKey, 2);
                    break;
                case GroupOptions.Character:
                    textMesh.text = localizer.GetCharacterName(localizedKey, textsToInsert);
                    break;
                case GroupOptions.Stage:
                    textMesh.text = localizer.GetStageName(localizedKey, textsToInsert);
                    break;
            }

            // Controller support
            buttonSpriteHandler.SetCurrentControllerUITextButtonSpriteAsset(textMesh);
        }
    }
}
