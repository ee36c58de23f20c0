/*
 * Declares the game's text localizer. It holds the current and default languages and raises an
 * event when the language changes. It returns localized strings by key for dialogue, character and
 * stage names, objectives, emails, notifications, skins, the user interface and credits, and
 * converts languages both ways between SystemLanguage and a name.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public interface IGameTextLocalizer : IDisposable
    {
        event OnLanguageChangedHandler OnLanguageChanged;
        
        SystemLanguage Language { get; }
        SystemLanguage DefaultLanguage { get;  }

        IGameTextLocalizer.LanguagesLocalizedOptionText AllAvailableLanguages { get; }
        
        string GetText(string localizationKey);
        /// <summary>
        /// With params, a caller may pass no insert strings, and textsToInsert is then an empty
        /// array rather than null.
        /// </summary>
        string GetDialogueText(string localizationKey, params string[] textsToInsert);
        string GetCharacterName(string localizationKey, params string[] textsToInsert);
        /// <summary>
        /// Character names can be looked up by string key, by int ID or by Characters value.
        /// </summary>
        string GetCharacterName(int localizationKeyID);
        string GetCharacterName(Characters localizationKeyID);

        /// <summary>
        /// Compares a Characters value with an int ID.
        /// </summary>
        bool CharacterEqualsCharacterID(Characters character, int characterID);
        
        string GetStageName(string localizationKey, params string[] textsToInsert);
        string GetStageName(Stage stageID);
        string GetStageNameKey(Stage stageID);

        string GetObjectiveText(Story.ObjectiveID objectiveID);

        string GetEmailText(string localizationKey, params string[] textsToInsert);

        string GetNotificationText(string localizationKey, params string[] textsToInsert);

        string GetSkinText(string localizationKey, params string[] textsToInsert);
        /// <summary>
        /// Returns a button size as an int for a key.
        /// </summary>
        int GetButtonSize(string localizationKey);
        
        string GetUserInterfaceText(string localizationKey, params string[] textsToInsert);
        
        /// <summary>
        /// index defaults to 0 when omitted.
        /// </summary>
        string GetCreditsText(string localizationKey, int index = 0);
        
        void UpdateLocalization(SystemLanguage systemLanguage);
        /// <summary>
        /// Takes a language name rather than a SystemLanguage and reports through a bool.
        /// </summary>
        bool ApplyNewLocalizationLanguage(string languageName);
        string ConvertToLanguageName(SystemLanguage systemLanguage);
        SystemLanguage ConvertToLanguage(string languageName);
        
        TextMeshProButtonGlyphFormatter GetButtonGlyphTextFormatter();
        
        /// <summary>
        /// Because this is a struct, callers receive copies of the two array references, but not
        /// copies of the arrays.
        /// </summary>
        public struct LanguagesLocalizedOptionText
        {
            public string[] languagesNames;
            public string[] languagesApplyText;
        }
    }
}
