using TMPro;
using UnityEngine;
using Rewired;

namespace Reptile
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMProLocalizationAddOn : MonoBehaviour
    {
        public delegate void TextLocalizationChangedDelegate(SystemLanguage language, string localizedText);
        public event TextLocalizationChangedDelegate OnTextLocalizationChanged;

        public SystemLanguage CurrentLanguage => currentLanguage;

        /// <summary>
        /// Key and group are kept so every refresh rebuilds the same message; the AssignAndUpdate
        /// methods overwrite them.
        /// </summary>
        [SerializeField, HideInInspector] private GroupOptions localizationGroup = default;

        [SerializeField, HideInInspector]
        private string localizationKey = string.Empty;

        [SerializeField, HideInInspector] private TextMeshProUGUI tmpComponent = null;
        /// <summary>
        /// Static, so one handler is shared by every label. The first instance to wake creates it
        /// with the platform data and GameInput it sees then, and it is never replaced.
        /// </summary>
        private static TextMeshProButtonSpriteHandler buttonSpriteHandler = null;

        private SystemLanguage currentLanguage = SystemLanguage.Unknown;
        /// <summary>
        /// Custom marks a type not yet read; it stays so if GameInput is missing in Awake.
        /// </summary>
        private ControllerType currentControllerType = ControllerType.Custom;

        private GameInput gameInput;
        /// <summary>
        /// Remembered from the last AssignAndUpdate call so refreshes reproduce the same string.
        /// </summary>
        private string[] textsToInsert;
        private string tagAtBegin;
        private string tagAtEnd;
        private IGameTextLocalizer localizer;

        protected void Awake()
        {
            gameInput = Core.Instance.GameInput;
            localizer = Core.Instance.Localizer;

            if(buttonSpriteHandler == null)
            {
                buttonSpriteHandler = new TextMeshProButtonSpriteHandler(Core.Instance.platformData.buttonSpriteData, Core.Instance.GameInput);
            }

            if(gameInput != null)
            {
                // Only player 0 is tracked here and in the listener below.
                currentControllerType = gameInput.GetCurrentControllerType(0);
            }

            // Static event, removed only in OnDestroy, so connections still rebuild the text while
            // the label is disabled.
            GameInput.OnControllerConnected += OnControllerConnected;
        }

        internal void OnEnable()
        {
            // Without GameInput the label neither refreshes nor subscribes on enable.
            if(gameInput == null)
            {
                return;
            }

            ControllerType controllerTypeBuffer = gameInput.GetCurrentControllerType(0);
            // Refreshes only if the language or controller changed while disabled. Because
            // currentLanguage starts as Unknown, the first enable always applies the text.
            if(currentLanguage != localizer.Language || controllerTypeBuffer != currentControllerType)
            {
                OnLanguageChanged(localizer);
            }
            currentControllerType = controllerTypeBuffer;

            // Paired with the removals in OnDisable and OnDestroy, so enable and disable cycles
            // never stack handlers.
            localizer.OnLanguageChanged += OnLanguageChanged;
            gameInput.ListenToLastActiveControllerChanged(OnActiveControllerChanged, 0);

            // Runs even when no refresh happened above, so an unchanged text still gets the
            // current controller's sprite asset.
            buttonSpriteHandler.SetCurrentControllerUITextButtonSpriteAsset(tmpComponent);
         }

        protected void OnDisable()
        {
            if (localizer != null)
            {
                localizer.OnLanguageChanged -= OnLanguageChanged;
            }

            if(gameInput != null)
            {
                gameInput.StopListenToLastActiveControllerChanged(OnActiveControllerChanged, 0);
            }
        }

        protected void OnDestroy()
        {
            textsToInsert = null;
            tagAtBegin = null;
            tagAtEnd = null;

            if(localizer != null)
            {
                localizer.OnLanguageChanged -= OnLanguageChanged;
            }

            if(gameInput != null)
            {
                gameInput.StopListenToLastActiveControllerChanged(OnActiveControllerChanged, 0);
            }

            GameInput.OnControllerConnected -= OnControllerConnected;
        }

        #region Localization
        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            // Stored before the text is built because SetLocalizationOnText reports
            // currentLanguage to listeners.
            currentLanguage = localizer.Language;
            SetLocalizationOnText(tmpComponent, localizationKey, localizationGroup, localizer, tagAtBegin, tagAtEnd, textsToInsert);
        }

        /// <summary>
        /// Changes the text GameObject its component's text to the localised message,
        /// this localised message depends on the current set language of the game
        /// </summary>
        /// <param name="localizationKey">The key for the message that you want to localize</param>
        /// <param name="localizationGroup">The localization group that it belongs to</param>
        /// <param name="textsToInsert">All texts you want to replace wildcards in the message with</param>
        public void AssignAndUpdateText(string localizationKey, GroupOptions localizationGroup, params string[] textsToInsert)
        {
            // Keeps the label's present font style.
            AssignAndUpdateText(localizationKey, localizationGroup, tmpComponent.fontStyle, textsToInsert);
        }

        /// <summary>
        /// Same, in the localization group the label already has.
        /// </summary>
        public void AssignAndUpdateText(string localizationKey)
        {
            AssignAndUpdateText(localizationKey, localizationGroup);
        }

        /// <summary>
        /// Changes the text Gameobject its component's text to the localised message,
        /// this localised message depends on the current set language of the game
        /// </summary>
        /// <param name="localizationKey">The key for the message that you want to localize</param>
        /// <param name="localizationGroup">The localization group that it belongs to</param>
        /// <param name="fontStyle">The style of the font</param>
        /// <param name="textsToInsert">All texts you want to replace wildcards in the message with</param>
        public void AssignAndUpdateText(string localizationKey, GroupOptions localizationGroup, FontStyles fontStyle, params string[] textsToInsert)
        {
            AssignAndUpdateTextWithTags(localizationKey, localizationGroup, fontStyle, null, null, textsToInsert);
        }

        /// <summary>
        /// Changes the text Gameobject its component's text to the localised message, this localised message depends on the current set language of the game
        /// Put tags at the begin and end of the text
        /// </summary>
        /// <param name="localizationKey">The key for the message that you want to localize</param>
        /// <param name="localizationGroup">The localization group that it belongs to</param>
        /// <param name="tagAtBegin">The tag you want at the start of the sentence</param>
        /// <param name="tagAtEnd">The tag you want at the end of the sentence</param>
        /// <param name="textsToInsert">All texts you want to replace wildcards in the message with</param>
        public void AssignAndUpdateTextWithTags(string localizationKey, GroupOptions localizationGroup, string tagAtBegin, string tagAtEnd = null, params string[] textsToInsert)
        {
            AssignAndUpdateTextWithTags(localizationKey, localizationGroup, tmpComponent.fontStyle, tagAtBegin, tagAtEnd, textsToInsert);
        }

        /// <summary>
        /// Changes the text Gameobject its component's text to the localised message, this localised message depends on the current set language of the game
        /// Put tags at the begin and end of the text
        /// </summary>
        /// <param name="localizationKey">The key for the message that you want to localize</param>
        /// <param name="localizationGroup">The localization group that it belongs to</param>
        /// <param name="fontStyle">The style of the font</param>
        /// <param name="tagAtBegin">The tag you want at the start of the sentence</param>
        /// <param name="tagAtEnd">The tag you want at the end of the sentence</param>
        /// <param name="textsToInsert">All texts you want to replace wildcards in the message with</param>
        public void AssignAndUpdateTextWithTags(string localizationKey, GroupOptions localizationGroup, FontStyles fontStyle, string tagAtBegin, string tagAtEnd, params string[] textsToInsert)
        {
            // Everything is stored before the text is built, so later language and controller
            // refreshes reproduce this call.
            this.textsToInsert = textsToInsert;
            this.localizationKey = localizationKey;
            this.localizationGroup = localizationGroup;
            this.tagAtBegin = tagAtBegin;
            this.tagAtEnd = tagAtEnd;
            tmpComponent.fontStyle = fontStyle;
            SetLocalizationOnText(tmpComponent, localizationKey, localizationGroup, Core.Instance.Localizer, tagAtBegin, tagAtEnd, textsToInsert);
        }


        /// <summary>
        /// sets the text based on the key and based on the disctinction what GroupOption it is on 
        /// </summary>
        private void SetLocalizationOnText(TextMeshProUGUI textMesh, string localizedKey, GroupOptions groupOption, IGameTextLocalizer localizer, string tagAtBegin, string tagAtEnd, params string[] textsToInsert)
        {
            // Stays null for a group with no case below. string.Format renders a null argument as
            // empty, so only the tags remain.
            string textToApply = null;

            switch (groupOption)
            {
                case GroupOptions.Text:
                    textToApply = localizer.GetUserInterfaceText(localizedKey, textsToInsert);
                    break;
                case GroupOptions.Dialogue:
                    textToApply = localizer.GetDialogueText(localizedKey, textsToInsert);
                    break;
                case GroupOptions.Credits:
                    // Credits text takes no inserts; textsToInsert is ignored here.
                    textToApply = localizer.GetCreditsText(localizedKey);
                    break;
                case GroupOptions.Character:
                    textToApply = localizer.GetCharacterName(localizedKey, textsToInsert);
                    break;
                case GroupOptions.Stage:
                    textToApply = localizer.GetStageName(localizedKey, textsToInsert);
                    break;
                case GroupOptions.Skin:
                    textToApply = localizer.GetSkinText(localizedKey, textsToInsert);
                    break;
                default:
                    break;
            }

            // Only non-null tags are added. Example: text "Go" with tags "<b>" and "</b>" becomes
            // "<b>Go</b>"; with only "<b>" it becomes "<b>Go".
            if (tagAtBegin != null)
            {
                if (tagAtEnd != null)
                {
                    textToApply = string.Format("{1}{0}{2}", textToApply, tagAtBegin, tagAtEnd);
                }
                else
                {
                    textToApply = string.Format("{1}{0}", textToApply, tagAtBegin);
                }
            }
            else if (tagAtEnd != null)
            {
                textToApply = string.Format("{0}{1}", textToApply, tagAtEnd);
            }

            
            textMesh.text = textToApply;

            // Runs on every rebuild, so the icons match the controller current when the text was
            // built.
            buttonSpriteHandler.SetCurrentControllerUITextButtonSpriteAsset(textMesh);
            if (OnTextLocalizationChanged != null)
            {
                // Reports the stored currentLanguage, not the localizer's. Text built through
                // AssignAndUpdate carries whatever the last refresh recorded, or Unknown if none
                // has run.
                OnTextLocalizationChanged(currentLanguage, textToApply);
            }
        }

        /// <summary>
        /// playerId is not checked; the only subscription is for player 0.
        /// </summary>
        private void OnActiveControllerChanged(int playerId, ControllerType controllerType)
        {
            currentControllerType = controllerType;

            OnLanguageChanged(localizer);
        }

        /// <summary>
        /// Any new connection rebuilds the text, whatever its type or player.
        /// </summary>
        private void OnControllerConnected(ControllerType controllerType, int playerId)
        {
            OnLanguageChanged(localizer);
        }
        #endregion
    }
}
