/*
 * Reads stage-name rows, pairing each accepted column-0 key with the name in column 1.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    // Parser for the fods sheet containing stage names. 
    public class FodsStageNamesParser : AFodsLocalizationFileParser
    {
        private const int NAME_COLUMN_INDEX = 1;
        
        public FodsStageNamesParser(XmlDocument xmlDocument, string stageSheetName) : base(xmlDocument, stageSheetName)
        {
        }

        /// <summary>
        /// The entry gives both key and row; a row whose expanded cells end before column 1 makes
        /// GetTextValueForCell throw IndexOutOfRangeException.
        /// </summary>
        public override LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage)
        {
            LocalizationKeyToRowEntry entry = localizationKeyToRowEntries[keyIndex];
            
            if (entry.rowIndex < 0)
            {
                throw new Exception("No valid key index was provided");
            }
            String textValue = fodsTable.GetTextValueForCell(entry.rowIndex, NAME_COLUMN_INDEX);
            return CreateLocalizationKeyValuePair(entry.localizationKey, textValue);
        }
    }
}
