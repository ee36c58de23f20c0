/*
 * Central text localizer. It loads a lookup table for the current language from a file under the
 * streaming assets folder, answers key lookups per named group, and passes raw values through a
 * regex formatter that handles inserted texts and bold, button, normal and highlight markup. The
 * constructor builds the language list and the formatter before loading the first table. Switching
 * languages discards the old table, loads the new one with a fallback to the default language, and
 * then raises OnLanguageChanged. Fixed arrays map character, stage and objective enum values to
 * localization keys, each offset by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

namespace Reptile
{
    public class TextMeshProGameTextLocalizer : IGameTextLocalizer, IDisposable, IEditorGameTextLocalizer
    {
        /// <summary>
        /// Raised only after the new table is in place, with this localizer as the argument, so
        /// handlers can read text at once.
        /// </summary>
        public event OnLanguageChangedHandler OnLanguageChanged;

        /// <summary>
        /// After a fallback to the default file this still reports the requested language.
        /// </summary>
        public SystemLanguage Language
        {
            get
            {
                return localizationLanguage;
            }
        }

        public SystemLanguage DefaultLanguage
        {
            get
            {
                return this.defaultLanguage;
            }
        }

        /// <summary>
        /// Filled once in the constructor and not refreshed on a language change.
        /// </summary>
        public IGameTextLocalizer.LanguagesLocalizedOptionText AllAvailableLanguages
        {
            get
            {
                return allAvailableLanguages;
            }
        }

        public TextMeshProGameTextLocalizer(SystemLanguage localizationLanguage, SystemLanguage defaultLanguage, LocalizationData localizerData,
            PlatformLanguages platformLanguages, ButtonSpriteData buttonSpriteData, GameInput gameInput)
        {
            // Fields are assigned first because the steps below read localizerData,
            // buttonSpriteData, gameInput and platformLanguages.
            this.defaultLanguage = defaultLanguage;
            this.localizerData = localizerData;
            this.buttonSpriteData = buttonSpriteData;
            this.gameInput = gameInput;
            this.platformLanguages = platformLanguages;

            // The language list comes from platformLanguages when it is given, otherwise from the
            // files on disk.
            allAvailableLanguages = FindAllAvailableLanguages();
            CreateTextFormatterForLocalizer();

            // A requested language missing from the platform list is replaced by the default
            // before any file is read.
            if (IsLanguageAvailable(localizationLanguage))
                UpdateLocalization(localizationLanguage);
            else
                UpdateLocalization(defaultLanguage);

            // The enum key tables are filled last; no handler can be attached while the
            // constructor runs, so nothing reads them during the first load.
            InitStageNameLookupTable();
            InitCharacterNameLookupTable();
            InitObjectiveTextLookupTable();
        }

        /// <summary>
        /// After disposal the formatter and the table are null, so any further text request throws.
        /// </summary>
        public void Dispose()
        {
            localizerData = null;

            gameTextFormatter.Dispose();
            gameTextFormatter = null;

            DisposeCurrentLocalizationLookupTable();
        }

        public TextMeshProButtonGlyphFormatter GetButtonGlyphTextFormatter()
        {
            // Returns the same button glyph formatter instance that the regex formatter uses for
            // button markup.
            return buttonGlyphTextFormatter;
        }

        private void DisposeCurrentLocalizationLookupTable()
        {
            if (localizationLookupTable != null)
                localizationLookupTable.Dispose();

            localizationLookupTable = null;
        }

        private void CreateTextFormatterForLocalizer()
        {
            ITextMatcher[] textMatchers = new ITextMatcher[4];

            // The glyph formatter is kept in a field so that GetButtonGlyphTextFormatter can share
            // it; it gets its own sprite handler, separate from the static one in
            // LocalizedTMProText.
            buttonGlyphTextFormatter = new TextMeshProButtonGlyphFormatter(gameInput, new TextMeshProButtonSpriteHandler(buttonSpriteData, gameInput));
            // Matchers follow the same order as GetAllTextMarkupMarkers: bold, button, normal,
            // highlight. localizerData.formatterData must be set before this runs.
            textMatchers[0] = new DelimiterMatcher(new TextMeshProBoldFormatter(), localizerData.formatterData.boldTextMarkupMarkers);
            textMatchers[1] = new DelimiterMatcher(buttonGlyphTextFormatter, localizerData.formatterData.buttonTextMarkupMarkers);
            textMatchers[2] = new DelimiterMatcher(new TextMeshProNormalFormatter(), localizerData.formatterData.normalTextMarkupMarkers);
            textMatchers[3] = new DelimiterMatcher(new TextMeshProHighlightFormatter(), localizerData.formatterData.highlightTextMarkupMarkers);
            gameTextFormatter = new RegexGameTextFormatter(localizerData.formatterData, textMatchers);
        }

        public void UpdateLocalization(SystemLanguage localizationLanguage)
        {
            // Asking for the current language does nothing and raises no event.
            if (this.localizationLanguage == localizationLanguage)
                return;

            // The old table is released before the new one is generated, so the field is null
            // while loading.
            DisposeCurrentLocalizationLookupTable();
            this.localizationLanguage = localizationLanguage;

            GenerateLocalization();

            if (OnLanguageChanged != null)
                OnLanguageChanged(this);
        }

        public bool ApplyNewLocalizationLanguage(string languageName)
        {
            SystemLanguage newLanguage = ConvertToLanguage(languageName);
            // Names not in the platform list are rejected without touching the current language.
            if (newLanguage == SystemLanguage.Unknown)
            {
                return false;
            }
            UpdateLocalization(newLanguage);
            return true;
        }
        
        public string ConvertToLanguageName(SystemLanguage systemLanguage)
        {
            // availableLanguages and availableLanguagesNames are parallel arrays matched by index;
            // a language that is not listed gives an empty string.
            for (int i = 0; i < platformLanguages.availableLanguages.Length; i++)
            {
                if (platformLanguages.availableLanguages[i] == systemLanguage)
                    return platformLanguages.availableLanguagesNames[i];
            }
            return string.Empty;
        }

        public SystemLanguage ConvertToLanguage(string languageName)
        {
            // Uses an exact, case-sensitive match against the display names: a match at index 2
            // returns availableLanguages[2], and no match gives Unknown.
            for (int i = 0; i < platformLanguages.availableLanguagesNames.Length; i++)
            {
                if (platformLanguages.availableLanguagesNames[i].Equals(languageName))
                    return platformLanguages.availableLanguages[i];
            }
            return SystemLanguage.Unknown;
        }

        private void GenerateLocalization()
        {
            localizationLookupTable = GenerateLocalizationTable(localizationLanguage);

            // If the file for the language yields no table, the default language is tried; if that
            // also fails, the field stays null.
            if (localizationLookupTable == null)
                localizationLookupTable = HandleNoLocalizationFoundForLanguage(localizationLanguage);
        }

        private LocalizationLookupTable GenerateLocalizationTable(SystemLanguage language)
        {
            // The enum name becomes the file name: English with subdirectory "Loc" and extension
            // ".txt" gives <streaming assets>/Loc/English.txt.
            string localizationFilePath = Path.Combine(Application.streamingAssetsPath, localizerData.localizationSubdirectory,
               language + localizerData.localizationFileExtension);
            LocalizationTableGenerator tableGenerator = new LocalizationTableGenerator();

            LocalizationLookupTable lookupTable = tableGenerator.GetLocalizationLookupTable(localizationFilePath, localizerData, localizationLanguage);

            DisposeLocalizationTableGenerator(tableGenerator);

            return lookupTable;
        }

        private void DisposeLocalizationTableGenerator(LocalizationTableGenerator localizationTableGenerator)
        {
            localizationTableGenerator = null;
        }

        private LocalizationLookupTable HandleNoLocalizationFoundForLanguage(SystemLanguage systemLanguage)
        {
            return CreateDefaultLocalizationTable();
        }

        private LocalizationLookupTable CreateEmptyLocalizationTable()
        {
            return new LocalizationLookupTable(new LocalizationGroup[0]);
        }

        private LocalizationLookupTable CreateDefaultLocalizationTable()
        {
            return GenerateLocalizationTable(defaultLanguage);
        }

        public int GetButtonSize(string localizationKey)
        {
            // The value is parsed as an integer pixel size, so "48" gives 48; a value that is not
            // an integer, such as the key itself when the group is missing, gives 0.
            string buttonSize = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationButtonSizeName, localizationKey);
            int buttonPixelSize = 0;
            int.TryParse(buttonSize, out buttonPixelSize);
            return buttonPixelSize;
        }
        
        public string GetRawUserInterfaceTextValue(string localizationKey)
        {
            return localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationTextName, localizationKey);
        }

        public string GetUserInterfaceText(string localizationKey, params string[] textsToInsert)
        {
            // The raw value comes from the UI text group and is then run through the formatter
            // with the inserted texts; the other formatted getters below follow the same pattern,
            // each with its own group.
            string rawLocalizationText = GetRawUserInterfaceTextValue(localizationKey);
            return ReplaceAllTextMarkersWithText(rawLocalizationText, textsToInsert);
        }

        public string GetRawDialogueTextValue(string localizationKey)
        {
            return localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationDialoguesName, localizationKey);
        }

        public string GetDialogueText(string localizationKey, params string[] textsToInsert)
        {
            string rawLocalizationText = GetRawDialogueTextValue(localizationKey);
            return ReplaceAllTextMarkersWithText(rawLocalizationText, textsToInsert);
        }

        public string GetRawEmailTextValue(string localizationKey)
        {
            return localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationEmailTextName, localizationKey);
        }

        public string GetEmailText(string localizationKey, params string[] textsToInsert)
        {
            string rawLocalizationText = GetRawEmailTextValue(localizationKey);
            return ReplaceAllTextMarkersWithText(rawLocalizationText, textsToInsert);
        }

        public string GetNotificationText(string localizationKey, params string[] textsToInsert)
        {
            // Notification and skin texts read their groups directly but are formatted the same
            // way.
            string rawLocalizationText = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationNotificationTextName, localizationKey);
            return ReplaceAllTextMarkersWithText(rawLocalizationText, textsToInsert);
        }

        public string GetSkinText(string localizationKey, params string[] textsToInsert)
        {
            string rawLocalizationText = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationSkinTextName, localizationKey);
            return ReplaceAllTextMarkersWithText(rawLocalizationText, textsToInsert);
        }

        public string GetCharacterName(string localizationKey, params string[] textsToInsert)
        {
            string characterName = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationCharacterNamesName, localizationKey);
            return ReplaceAllTextMarkersWithText(characterName, textsToInsert);
        }

        public string GetCharacterName(int localizationKeyID)
        {
            // Keys are CHARACTER followed by at least three digits: 7 gives CHARACTER007 and 1234
            // gives CHARACTER1234.
            string localizationKey = String.Format("CHARACTER{0:000}", localizationKeyID);
            return GetCharacterName(localizationKey);
        }

        public string GetCharacterName(Characters character)
        {
            // A Characters value whose slot was never filled gives a null key, and one past the
            // array's end throws.
            string localizationKey = characterNameLookup[(int)character + 1];
            return GetCharacterName(localizationKey);
        }

        public bool CharacterEqualsCharacterID(Characters character, int characterID)
        {
            string localizationKey = characterNameLookup[(int)character + 1];
            // Compares the last three characters of the key as a number, so CHARACTER024 matches
            // ID 24.
            return Convert.ToInt32(localizationKey.Substring(localizationKey.Length - 3, 3)) == characterID;
        }

        /// <summary>
        /// Separated to easy sync with Characters
        /// </summary>
        private void InitCharacterNameLookupTable()
        {
            // Every enum value is shifted up by one when indexing, so the length must be at least
            // the largest index used plus one; adding a Characters member means growing the array
            // and adding its key here. The two slots after random_forRNG_do_not_use + 1 hold extra
            // keys beyond that member.
            characterNameLookup = new string[27];
            characterNameLookup[(int)Characters.NONE + 1] = "CHARACTER000";
            characterNameLookup[(int)Characters.player + 1] = "CHARACTER006";
            characterNameLookup[(int)Characters.wife + 1] = "CHARACTER010";
            characterNameLookup[(int)Characters.beat + 1] = "CHARACTER024";
            characterNameLookup[(int)Characters.deckerSmuggler + 1] = "CHARACTER004";
            characterNameLookup[(int)Characters.deckerTough + 1] = "CHARACTER003";
            characterNameLookup[(int)Characters.deckerT + 1] = "CHARACTER005";
            characterNameLookup[(int)Characters.barry + 1] = "CHARACTER026";
            characterNameLookup[(int)Characters.jbFlood + 1] = "CHARACTER012";
            characterNameLookup[(int)Characters.jbFloodBruised + 1] = "CHARACTER015";
            characterNameLookup[(int)Characters.jbFurst + 1] = "CHARACTER007";
            characterNameLookup[(int)Characters.jbMetro + 1] = "CHARACTER011";
            characterNameLookup[(int)Characters.jbFuture + 1] = "CHARACTER013";
            characterNameLookup[(int)Characters.jbCasual + 1] = "CHARACTER002";
            characterNameLookup[(int)Characters.prince + 1] = "CHARACTER008";
            characterNameLookup[(int)Characters.prisonGuard1 + 1] = "CHARACTER016";
            characterNameLookup[(int)Characters.prisonGuard2 + 1] = "CHARACTER021";
            characterNameLookup[(int)Characters.prisonGuard3 + 1] = "CHARACTER020";
            characterNameLookup[(int)Characters.bossCop + 1] = "CHARACTER030";
            characterNameLookup[(int)Characters.bossCrew + 1] = "CHARACTER031";
            characterNameLookup[(int)Characters.garret + 1] = "CHARACTER028";
            characterNameLookup[(int)Characters.ivy + 1] = "CHARACTER014";
            characterNameLookup[(int)Characters.mema + 1] = "CHARACTER025";
            characterNameLookup[(int)Characters.memaCyber + 1] = "CHARACTER027";
            characterNameLookup[(int)Characters.random_forRNG_do_not_use + 1] = "CHARACTER002";
            characterNameLookup[(int)Characters.random_forRNG_do_not_use + 2] = "CHARACTER012";
            characterNameLookup[(int)Characters.random_forRNG_do_not_use + 3] = "CHARACTER022";
        }

        public string GetStageName(string localizationKey, params string[] textsToInsert)
        {
            string stageName = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationStageNamesName, localizationKey);
            return ReplaceAllTextMarkersWithText(stageName, textsToInsert);
        }

        public string GetStageName(Stage stageID)
        {
            // A stage with no key in the table gives an empty string and no lookup is made.
            string localizationKey = GetStageNameKey(stageID);
            if (localizationKey == null)
            {
                return "";
            }
            string stageName = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationStageNamesName, localizationKey);
            // Runs through the formatter with one empty insertion text.
            return ReplaceAllTextMarkersWithText(stageName, new string[] { "" });
        }

        public string GetStageNameKey(Stage stageID)
        {
            // Stage values are shifted by one to index the table; a stage with no entry returns
            // null.
            return stageNameLookup[(int)stageID + 1];
        }

        /// <summary>
        /// Separated to easy sync with Stage enum
        /// </summary>
        private void InitStageNameLookupTable()
        {
            // Uses the same offset-by-one layout as the character table. NONE, the two test
            // stages, introStory and OMIT_INDEX share S00, and crew_recolor reuses S02 like
            // downTown.
            stageNameLookup = new string[15];
            stageNameLookup[(int)Stage.NONE + 1] = "S00";
            stageNameLookup[(int)Stage.ingameTest + 1] = "S00";
            stageNameLookup[(int)Stage.uiTest + 1] = "S00";
            stageNameLookup[(int)Stage.introStory + 1] = "S00";
            stageNameLookup[(int)Stage.OMIT_INDEX + 1] = "S00";
            stageNameLookup[(int)Stage.simon_assembly + 1] = "S01";
            stageNameLookup[(int)Stage.downTown + 1] = "S02";
            stageNameLookup[(int)Stage.foundation + 1] = "S03";
            stageNameLookup[(int)Stage.factory + 1] = "S04";
            stageNameLookup[(int)Stage.juliett + 1] = "S05";
            stageNameLookup[(int)Stage.empire + 1] = "S06";
            stageNameLookup[(int)Stage.metroExterior + 1] = "S07";
            stageNameLookup[(int)Stage.mall + 1] = "S08";
            stageNameLookup[(int)Stage.crew_recolor + 1] = "S02";
        }

        public string GetObjectiveText(Story.ObjectiveID objectiveID)
        {
            // Unlike the other text getters, the result is returned raw, without the formatter.
            string localizationKey = objectiveTextLookup[(int)objectiveID + 1];
            string objectiveText = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationObjectiveTextName, localizationKey);
            return objectiveText;
        }

        /// <summary>
        /// Separated to easy sync with Story.ObjectiveID
        /// </summary>
        private void InitObjectiveTextLookupTable()
        {
            // Offset-by-one table from objective IDs to the keys O00 to O19.
            objectiveTextLookup = new string[20];
            objectiveTextLookup[(int)Story.ObjectiveID.NONE + 1] = "O00";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt1 + 1] = "O01";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt2 + 1] = "O02";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt3 + 1] = "O03";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt4 + 1] = "O04";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt5 + 1] = "O05";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt6 + 1] = "O06";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt7 + 1] = "O07";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt8 + 1] = "O08";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt9 + 1] = "O09";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt10 + 1] = "O10";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt11 + 1] = "O11";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt12 + 1] = "O12";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt13 + 1] = "O13";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt14 + 1] = "O14";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt15 + 1] = "O15";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt16 + 1] = "O16";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt17 + 1] = "O17";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt18 + 1] = "O18";
            objectiveTextLookup[(int)Story.ObjectiveID.museumPt19 + 1] = "O19";
        }

        public string GetText(string localizationKey)
        {
            // Searches every group instead of one named group; the lookup table decides which
            // group wins.
            return localizationLookupTable.GetLocalizationValue(localizationKey);
        }

        /// <summary>
        /// All formatted getters go through this single formatter, built in
        /// CreateTextFormatterForLocalizer.
        /// </summary>
        private string ReplaceAllTextMarkersWithText(string localizationValue, string[] textsToInsert)
        {
            return gameTextFormatter.FormatGameText(localizationValue, textsToInsert);
        }

        public LocalizationGroup GetDialogueLocalizationGroup(string sceneName)
        {
            // Takes the subset of the dialogue group for a scene, passing the scene name and a
            // second key: for scene Intro and dialogue group Dialogues that key is
            // Intro_Dialogues. A missing dialogue group throws here.
            LocalizationGroup dialogueGroup = localizationLookupTable.GetLocalizationGroup(localizerData.localizationDialoguesName).GetSubSetOfGroupByKey(sceneName, sceneName + "_" + localizerData.localizationDialoguesName);
            return dialogueGroup;
        }

        public LocalizationGroup GetTextLocalizationGroup()
        {
            LocalizationGroup textGroup = localizationLookupTable.GetLocalizationGroup(localizerData.localizationTextName);
            return textGroup;
        }

        public LocalizationGroup GetLocalizationGroup(string localizationGroupName)
        {
            // Any group name from the file can be fetched, not only those named in localizerData;
            // a missing group gives null.
            return localizationLookupTable.GetLocalizationGroup(localizationGroupName);
        }

        public int GetCreditsGroupLength()
        {
            // Throws if no credits group exists, because GroupSize is read from a null group.
            return localizationLookupTable.GetLocalizationGroup(localizerData.localizationCreditsName).GroupSize;
        }

        public string GetCreditsText(string localizationKey, int index = 0)
        {
            // The raw credits value is not passed through the formatter; only the splitting below
            // is applied.
            string rawValue = localizationLookupTable.GetLocalizationValueFromSubgroup(localizerData.localizationCreditsName, localizationKey);
            // Indices 0 to 3 pick one colon-separated field, so "Name:Role:Team" with index 2
            // gives "Team", and a field that does not exist throws. Any other index keeps all
            // fields, one per line.
            switch (index)
            {
                case 0:
                    rawValue = rawValue.Split(':')[0];
                    break;
                case 1:
                    rawValue = rawValue.Split(':')[1];
                    break;
                case 2:
                    rawValue = rawValue.Split(':')[2];
                    break;
                case 3:
                    rawValue = rawValue.Split(':')[3];
                    break;
                default:
                    rawValue = rawValue.Replace(':','\n');
                    break;
            }
            // Semicolons become line breaks in every case.
            return rawValue.Replace(';', '\n');
        }

        private IGameTextLocalizer.LanguagesLocalizedOptionText FindAllAvailableLanguages()
        {
            IGameTextLocalizer.LanguagesLocalizedOptionText languagesText = new IGameTextLocalizer.LanguagesLocalizedOptionText();
            // Without platform languages the list comes from the files found on disk, and the
            // apply texts are left as nulls of matching length.
            if (platformLanguages == null)
            {
                languagesText.languagesNames = GetAvailableLanguagesFromStreamingAssets();
                languagesText.languagesApplyText = new string[languagesText.languagesNames.Length];
            }
            else
            {
                List<string> availableLanguages = new List<string>();
                List<string> availableLanguagesApplyText = new List<string>();
                // The three platform arrays are read by the same index, so the names and apply
                // text arrays must be at least as long as availableLanguages.
                for (int i = 0; i < platformLanguages.availableLanguages.Length; i++)
                {
                    availableLanguages.Add(platformLanguages.availableLanguagesNames[i]);
                    availableLanguagesApplyText.Add(platformLanguages.availableLanguagesApplyText[i]);
                }
                languagesText.languagesNames = availableLanguages.ToArray();
                languagesText.languagesApplyText = availableLanguagesApplyText.ToArray();
            }
            
            return languagesText;
        }

        private bool IsLanguageAvailable(SystemLanguage systemLanguage)
        {
            bool isLanguageAvailable = false;
            for (int i = 0; i < platformLanguages.availableLanguages.Length; i++)
            {
                if (platformLanguages.availableLanguages[i] == systemLanguage)
                    isLanguageAvailable = true;
            }
            return isLanguageAvailable;
        }

        private string[] GetAvailableLanguagesFromStreamingAssets()
        {
            string dirToLoad = Path.Combine(Application.streamingAssetsPath, Core.Instance.localizerData.localizationSubdirectory);
            // Only files directly in the localization subdirectory are listed; nested folders are
            // not searched.
            string[] languageFilesDirectories = Directory.GetFiles(dirToLoad, "*");

            List<string> availableSupportedLanguages = new List<string>(languageFilesDirectories.Length);

            for (int i = 0; i < languageFilesDirectories.Length; i++)
            {
                string directoryName = Path.GetFileNameWithoutExtension(languageFilesDirectories[i]);
                SystemLanguage currentLanguage = SystemLanguage.Afrikaans; // It will simply get overwritten

                // Only names that parse as a SystemLanguage member, case-sensitive, are kept, so
                // English.txt is kept and english.txt is not. Enum.TryParse also accepts plain
                // numbers, so a file named 10 would be kept too.
                if (Enum.TryParse(directoryName, false, out currentLanguage))
                {
                    availableSupportedLanguages.Add(directoryName);
                }
            }

            return availableSupportedLanguages.ToArray();
        }

        #region Private fields
        private LocalizationData localizerData;
        private ButtonSpriteData buttonSpriteData;
        private GameInput gameInput;
        /// <summary>
        /// Replaced on every language change, and null while a new table loads or after Dispose.
        /// </summary>
        private LocalizationLookupTable localizationLookupTable;
        private IGameTextFormatter gameTextFormatter;
        private TextMeshProButtonGlyphFormatter buttonGlyphTextFormatter;
        private PlatformLanguages platformLanguages;

        private IGameTextLocalizer.LanguagesLocalizedOptionText allAvailableLanguages;

        /// <summary>
        /// Starts as Unknown so that the first UpdateLocalization call is not skipped by the
        /// same-language check, unless it asks for Unknown.
        /// </summary>
        private SystemLanguage localizationLanguage = SystemLanguage.Unknown;
        private SystemLanguage defaultLanguage = SystemLanguage.Unknown;

        /// <summary>
        /// Indexed by enum value plus one and filled once in the constructor.
        /// </summary>
        private string[] stageNameLookup;
        private string[] characterNameLookup;
        private string[] objectiveTextLookup;
        #endregion
    }
}
