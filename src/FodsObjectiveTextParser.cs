/*
 * Reads objective-text rows, pairing each accepted column-0 key with the text in column 1 of the
 * same row.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    public class FodsObjectiveTextParser : AFodsLocalizationFileParser
    {
        private const int TEXT_COLUMN_INDEX = 1;
        
        public FodsObjectiveTextParser(XmlDocument xmlDocument, string objectiveTextSheetName) : base(xmlDocument, objectiveTextSheetName)
        {
        }

        /// <summary>
        /// keyIndex must lie between 0 and AmountOfLocalizationKeys minus one; a larger value
        /// throws from the array access before the row check is reached.
        /// </summary>
        public override LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage)
        {
            LocalizationKeyToRowEntry entry = localizationKeyToRowEntries[keyIndex];
            
            if (entry.rowIndex < 0)
            {
                throw new Exception("No valid key index was provided");
            }
            String textValue = fodsTable.GetTextValueForCell(entry.rowIndex, TEXT_COLUMN_INDEX);
            return CreateLocalizationKeyValuePair(entry.localizationKey, textValue);
        }
    }
}
