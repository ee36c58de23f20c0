/*
 * Reads credit rows as one colon-joined string per accepted row. Rows are chosen by the base
 * class's column-0 rule, so a row whose first cell is empty or contains a slash is left out.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    // Parser for the credits fods sheet.
    public class FodsCreditsParser : AFodsLocalizationFileParser
    {
        public const int TITLES_COLUMN_INDEX = 0;
        public const int NAMES_COLUMN_INDEX = 1;
        public const int POSITION_COLUMN_INDEX = 2;
        public const int ACCUMULATION_COLUMN_INDEX = 3;

        public FodsCreditsParser(XmlDocument xmlDocument, string creditsSheetName) : base(xmlDocument, creditsSheetName)
        {
        }

        public override LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage)
        {
            int rowIndex = localizationKeyToRowEntries[keyIndex].rowIndex;

            if (rowIndex < 0)
            {
                throw new Exception("No valid key index was provided");
            }


            // Columns 0 to 3 are joined with ":", so cells "a", "b", "c" and "d" give "a:b:c:d";
            // each of the four calls expands the row again, and a row with fewer than four
            // expanded cells throws.
            String textValue = fodsTable.GetTextValueForCell(rowIndex, 0) + ":" +
                               fodsTable.GetTextValueForCell(rowIndex, 1) + ":" +
                               fodsTable.GetTextValueForCell(rowIndex, 2) + ":" +
                               fodsTable.GetTextValueForCell(rowIndex, 3);

            // The key is the sheet row index as text, for example "7", not the column-0 value.
            String key = rowIndex.ToString();
            return CreateLocalizationKeyValuePair(key, textValue);
        }
    }
}
