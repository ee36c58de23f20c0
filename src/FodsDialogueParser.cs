/*
 * Reads dialogue rows, building each key from the table name, the stage in column 1 and the
 * column-0 key, and taking the text from column 2.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    // Parser for dialogue fods files we have.
    public class FodsDialogueParser : AFodsLocalizationFileParser
    {
        private const int DIALOGUE_STAGE_COLUMN_INDEX = 1;
        private const int TRANSLATION_COLUMN_INDEX = 2;
        private const String DIALOGUE_LOCALIZATION_KEY_FORMAT = "{0}_{1}_{2}";

        public FodsDialogueParser(XmlDocument xmlDocument, string dialogueSheetName) : base(xmlDocument, dialogueSheetName)
        {
        }

        public override LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage)
        {
            int rowIndex = localizationKeyToRowEntries[keyIndex].rowIndex;

            if (rowIndex < 0)
            {
                throw new Exception("No valid key index was provided");
            }

            String localizationKey = localizationKeyToRowEntries[keyIndex].localizationKey;
            String dialogueStageKey = GetDialogueStageKey(rowIndex);
            String textValue = GetLocalizationValue(rowIndex, TRANSLATION_COLUMN_INDEX);
            // With table name "Intro", stage "S1" and key "L01" the key becomes "Intro_S1_L01"; a
            // row with an empty stage cell keeps the bare key "L01".
            String fullLocalizationKey = FormatLocalizationKey(localizationKey, dialogueStageKey);
            
            return CreateLocalizationKeyValuePair(fullLocalizationKey, textValue);
        }

        private String FormatLocalizationKey(String localizationKey, String dialogueStageKey)
        {
            if (dialogueStageKey.Equals(String.Empty))
            {
                return localizationKey;
            }
            // fodsTableName is the name passed to the constructor; if that was empty the base
            // class used the first table and the prefix is empty, giving "_S1_L01".
            return String.Format(DIALOGUE_LOCALIZATION_KEY_FORMAT, fodsTableName, dialogueStageKey, localizationKey);
        }

        private String GetDialogueStageKey(int rowIndex)
        {
            return fodsTable.GetTextValueForCell(rowIndex, DIALOGUE_STAGE_COLUMN_INDEX);
        }
    }
}
