/*
 * Turns one named table of a .fods spreadsheet document into an ordered list of localization keys,
 * each tied to the row it came from. The constructor finds the table node and wraps it in a
 * FodsTable. It then scans column 0, skips row 0 and any empty or slash-containing value, and
 * records each remaining key with its row index. Subclasses implement GetKeyValueForLanguage,
 * which callers invoke with indexes from 0 up to AmountOfLocalizationKeys minus one, reading other
 * columns of the same row through fodsTable or GetLocalizationValue. Dispose releases only the
 * table reference.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.U2D;

namespace Reptile
{
    /* The base parser class for localization .fods files. Will create a table based upon the content of the file. Can forward localised text. */
    public abstract class AFodsLocalizationFileParser : ILocalizationFileParser, IDisposable
    {
        /// <summary>
        /// Row 0 is the description row and never becomes a key, even when its first cell would
        /// pass the key checks.
        /// </summary>
        private const int DESCRIPTION_ROW_INDEX = 0;
        /// <summary>
        /// Column 0 holds the keys; subclasses read their values from other columns of the same
        /// row.
        /// </summary>
        private const int LOCALIZATION_KEYS_COLUMN_INDEX = 0;

        /// <summary>
        /// An empty name selects the first table node found in the document instead of one matched
        /// by its name attribute.
        /// </summary>
        protected String fodsTableName = String.Empty;

        protected FodsTable fodsTable;
        /// <summary>
        /// Filled once in the constructor and in row order, so index 0 is the first accepted row
        /// below the description row.
        /// </summary>
        protected LocalizationKeyToRowEntry[] localizationKeyToRowEntries;

        private int amountOfLocalizationKeys;
        private XmlDocument xmlDocument;

        public AFodsLocalizationFileParser(XmlDocument xmlDocument, String fodsTableName)
        {
            this.xmlDocument = xmlDocument;
            this.fodsTableName = fodsTableName;

            // The table must exist before key generation, which reads column 0 from it; if no
            // matching table is found the constructor throws, so a parser is never left half
            // built.
            CreateFodsTable();
            GenerateLocalizationKeyToRowEntries();
        }

        public int AmountOfLocalizationKeys
        {
            get { return amountOfLocalizationKeys; }
        }

        public String Name
        {
            get { return fodsTableName; }
        }

        /// <summary>
        /// Only the table is released; a GetKeyValueForLanguage call after this fails with a null
        /// reference, since the shown subclasses all read cells through fodsTable.
        /// </summary>
        public void Dispose()
        {
            fodsTable = null;
        }

        private void CreateFodsTable()
        {
            XmlNode xmlNode = RetrieveXmlTableNodeByName();

            if (xmlNode == null)
            {
                throw new Exception("Could not find table in .fods file with name: " + fodsTableName);
            }

            fodsTable = new FodsTable(xmlNode);
        }

        private XmlNode RetrieveXmlTableNodeByName()
        {
            // With a name, the match is on the table:name attribute, so a sheet whose name differs
            // makes the constructor throw.
            if (fodsTableName.Equals(String.Empty))
            {
                return XmlHelper.FindXmlNodeByNameRecursive(xmlDocument, FodsTable.FODS_XML_TABLE_NODE_NAME);
            }
            return XmlHelper.FindXmlNodeByNameWithAttributeValue(xmlDocument, FodsTable.FODS_XML_TABLE_NODE_NAME,
                FodsTable.FODS_XML_TABLE_NAME_ATTRIBUTE_NAME, fodsTableName);
        }

        /* Takes all text values found in table at index 0 in a row and create records for each keys found in that table along with the row indexes */
        private void GenerateLocalizationKeyToRowEntries()
        {
            // Values come from every row including row 0, so array position equals row index in
            // the filtering that follows.
            string[] allTextValuesInColumn = fodsTable.GetAllCellTextValuesForColumn(LOCALIZATION_KEYS_COLUMN_INDEX);
            this.localizationKeyToRowEntries = CreateLocalizationKeyToRowEntries(allTextValuesInColumn);
            amountOfLocalizationKeys = localizationKeyToRowEntries.Length;
        }

        /* Iterates over the localizationColumnTextValues and creates entries that link the localizationKey found in the text value with the row index */
        private LocalizationKeyToRowEntry[] CreateLocalizationKeyToRowEntries(string[] localizationColumnTextValues)
        {
            List<LocalizationKeyToRowEntry> localizationKeyToRowEntryList = new List<LocalizationKeyToRowEntry>();
            for (int i = 0; i < localizationColumnTextValues.Length; i++)
            {
                // For column values ["a", "", "b", "c/d"], row 0 is skipped by position, "" and
                // "c/d" by IsValidLocalizationKey, and the single entry is (b, 2).
                if (IsRowDescriptor(i) == false &&
                    IsValidLocalizationKey(localizationColumnTextValues[i]))
                {
                    AddEntryToLocalizationKeyToRowList(localizationKeyToRowEntryList,
                        localizationColumnTextValues[i], i);
                }
            }

            return localizationKeyToRowEntryList.ToArray();
        }

        private bool IsRowDescriptor(int index)
        {
            return index == DESCRIPTION_ROW_INDEX;
        }

        /// <summary>
        /// A slash anywhere in the value rejects the row, so a cell like "x/y" never becomes a key;
        /// FodsTable yields empty strings rather than null for textless cells.
        /// </summary>
        private bool IsValidLocalizationKey(String textValue )
        {
            bool isEmptystring = textValue.Equals(String.Empty);
            bool hasForwardSlash = textValue.Contains("/");

            if (isEmptystring || hasForwardSlash)
            {
                return false;
            }

            return true;
        }

        private void AddEntryToLocalizationKeyToRowList(List<LocalizationKeyToRowEntry> localizationKeyToRowEntryList, string localizationKey, int rowIndex)
        {
            LocalizationKeyToRowEntry localizationKeyToRowEntry = CreateLocalizationKeyToRowEntry(localizationKey, rowIndex);
            localizationKeyToRowEntryList.Add(localizationKeyToRowEntry);
        }

        private LocalizationKeyToRowEntry CreateLocalizationKeyToRowEntry(string localizationKey, int rowIndex)
        {
            LocalizationKeyToRowEntry localizationKeyToRowEntry;
            localizationKeyToRowEntry.localizationKey = localizationKey;
            localizationKeyToRowEntry.rowIndex = rowIndex;

            return localizationKeyToRowEntry;
        }

        /// <summary>
        /// keyIndex indexes localizationKeyToRowEntries, not sheet rows; it must lie in 0 to
        /// AmountOfLocalizationKeys minus one or the array access throws.
        /// </summary>
        public abstract LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage);

        protected LocalizationKeyValuePair CreateLocalizationKeyValuePair(String localizationKey, String localizationValue)
        {
            LocalizationKeyValuePair localizationKeyValuePair;
            localizationKeyValuePair.key = localizationKey;
            localizationKeyValuePair.value = localizationValue;

            return localizationKeyValuePair;
        }

        /// <summary>
        /// Rebuilds and expands the whole row from XML on every call, then picks the column; a
        /// column past the row's last expanded cell throws.
        /// </summary>
        protected String GetLocalizationValue(int rowIndex, int columnIndex)
        {
            return fodsTable.GetTextValueForCell(rowIndex, columnIndex);
        }

        public struct LocalizationKeyToRowEntry
        {
            public String localizationKey;
            public int rowIndex;
        }
    }
}
