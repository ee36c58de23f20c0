/*
 * Reads character-name rows, pairing the key from column 0 with the name from column 1 of the same
 * row, and offers a helper that takes a number from the end of a key.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    // Parser for the fods sheet containing character names. 
    public class FodsCharacterNamesParser : AFodsLocalizationFileParser
    {
        private const int NAME_COLUMN_INDEX = 1;
        
        public FodsCharacterNamesParser(XmlDocument xmlDocument, string characterSheetName) : base(xmlDocument, characterSheetName)
        {
        }

        public override LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage)
        {
            // keyIndex must be below AmountOfLocalizationKeys; the entry supplies both the row to
            // read and the key to return.
            LocalizationKeyToRowEntry entry = localizationKeyToRowEntries[keyIndex];
            
            if (entry.rowIndex < 0)
            {
                throw new Exception("No valid key index was provided");
            }
            String textValue = fodsTable.GetTextValueForCell(entry.rowIndex, NAME_COLUMN_INDEX);
            return CreateLocalizationKeyValuePair(entry.localizationKey, textValue);
        }

        public static int GetCharacterIDFromCharacterString(String characterNameKey)
        {
            int characterID = 0;

            // Only keys of exactly 12 characters are parsed. Their last three characters go
            // through Convert.ToInt32, so a key ending in "042" gives 42. Other lengths give 0,
            // and a non-digit ending throws FormatException.
            if (characterNameKey.Length == 12)
            {
                characterID = Convert.ToInt32(characterNameKey.Substring(characterNameKey.Length - 3));
            }

            return characterID;
        }
    }
}
