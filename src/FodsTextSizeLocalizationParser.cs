/*
 * Reads text-size rows the same way as the plain text parser: key from column 0, value from column
 * 1, returned as an unparsed string.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    /* The parser for all text sizes, that are select by the designers.
     */
    public class FodsTextSizeLocalizationParser : AFodsLocalizationFileParser
    {
        private const int TRANSLATION_COLUMN_INDEX = 1;
        
        public FodsTextSizeLocalizationParser(XmlDocument xmlDocument, string fodsTableName) : base(xmlDocument, fodsTableName)
        {
        }

        /// <summary>
        /// No numeric parsing happens here, so a non-numeric size cell passes through unchanged;
        /// keyIndex must be below AmountOfLocalizationKeys.
        /// </summary>
        public override LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage)
        {
            int rowIndex = localizationKeyToRowEntries[keyIndex].rowIndex;

            if (rowIndex < 0)
            {
                throw new Exception("No valid key index was provided");
            }
            
            String localizationKey = localizationKeyToRowEntries[keyIndex].localizationKey;
            String textValue = GetLocalizationValue(rowIndex, TRANSLATION_COLUMN_INDEX);

            
            return CreateLocalizationKeyValuePair(localizationKey, textValue);
        }
    }
}
