/*
 * Reads plain key and text sheets, pairing each accepted column-0 key with the text in column 1 of
 * the same row.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    // Parser for the text.fods and other fods sheets found under Scripts/Reptile/LocalizationSystem/Localizations/en-US, which are mixed level 
    public class FodsTextLocalizationParser : AFodsLocalizationFileParser
    {
        private const int TRANSLATION_COLUMN_INDEX = 1;
       
        public FodsTextLocalizationParser(XmlDocument xmlDocument, string fodsTableName) : base(xmlDocument, fodsTableName)
        {
        }

        /// <summary>
        /// FodsLocalizationFileReader builds four instances for different sheets; each has its own
        /// table and entry list, so keyIndex is only meaningful for the instance whose
        /// AmountOfLocalizationKeys bounds it.
        /// </summary>
        public override LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage)
        {
            int rowIndex = localizationKeyToRowEntries[keyIndex].rowIndex;

            if (rowIndex < 0)
            {
                throw new Exception("No valid key index was provided");
            }
            
            String textValue = GetLocalizationValue(rowIndex, TRANSLATION_COLUMN_INDEX);

            return CreateLocalizationKeyValuePair(localizationKeyToRowEntries[keyIndex].localizationKey, textValue);
        }
    }
}
