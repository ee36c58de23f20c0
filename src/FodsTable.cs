/*
 * Gives indexed access to the cells of one table element from an OpenDocument flat spreadsheet.
 * Rows are collected once in the constructor. Every cell lookup then rebuilds the whole row's text
 * values from XML, expanding each cell by its table:number-columns-repeated count so that list
 * positions match column numbers. Column reads call the cell lookup once per row.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Reptile
{
    public class FodsTable
    {
        public const string FODS_XML_TABLE_NODE_NAME = "table:table";
        public const string FODS_XML_TABLE_NAME_ATTRIBUTE_NAME = "table:name";
        private const string FODS_XML_ROW_NODE_NAME = "table:table-row";
        private const string FODS_XML_CELL_NODE_NAME = "table:table-cell";
        private const string FODS_XML_CELL_TEXT_NODE_NAME = "text:p";
        private const string FODS_XML_COLUMN_REPEAT_ATTRIBUTE_NAME = "table:number-columns-repeated";

        private int amountOfRows;

        private XmlNode tableXmlNode;
        private XmlNode[] rowXmlNodes;

        public FodsTable(XmlNode tableXmlNode)
        {
            this.tableXmlNode = tableXmlNode;

            // Row index i in every method below refers to position i in this array.
            rowXmlNodes = XmlHelper.FindAllXmlNodesByName(tableXmlNode, FODS_XML_ROW_NODE_NAME);
            amountOfRows = rowXmlNodes.Length;
        }

        public int AmountOfRows
        {
            get { return amountOfRows; }
        }

        public string[] GetAllCellTextValuesForRow(int rowIndex)
        {
            List<string> textValues = new List<string>();
            XmlNode[] allRowXmlNodes = GetAllCellXmlNodesForRow(rowIndex);

            for (int i = 0; i < allRowXmlNodes.Length; i++)
            {
                string[] repeatedCellTextValues = RetrieveTextValuesForCellXmlNode(allRowXmlNodes[i]);
                textValues.AddRange(repeatedCellTextValues);
            }

            return textValues.ToArray();
        }

        private string[] RetrieveTextValuesForCellXmlNode(XmlNode cellXmlNode)
        {
            List<string> cellTextValues = new List<string>();

            // The paragraphs inside a cell are joined into one value, so a multi-line cell
            // still takes one position per repeat and later columns keep their index.
            XmlNode[] textXmlNodes = XmlHelper.FindAllXmlNodesByNameRecursive(cellXmlNode, FODS_XML_CELL_TEXT_NODE_NAME);
            // A cell with at least one text:p contributes its joined text; one without any
            // contributes empty strings, still repeated, so blank cells keep later columns at
            // their proper index.
            if (textXmlNodes.Length > 0)
            {
                AddTextCellToList(cellTextValues, textXmlNodes, cellXmlNode);
            }
            else
            {
                AddEmptyCellsToList(cellTextValues, cellXmlNode);
            }

            return cellTextValues.ToArray();
        }

        private void AddTextCellToList(List<string> cellTextValues, XmlNode[] textXmlNodes, XmlNode cellXmlNode)
        {
            int repeats = GetRepeatedCellValueCount(cellXmlNode);

            string[] paragraphTexts = new string[textXmlNodes.Length];
            for (int i = 0; i < textXmlNodes.Length; i++)
            {
                paragraphTexts[i] = textXmlNodes[i].InnerText;
            }

            // A cell with paragraphs "a" and "b" and a repeat count of 2 adds "a\nb" twice.
            string[] repeatedTextValue = CreateRepeatedCellValueArray(string.Join("\n", paragraphTexts), repeats);
            cellTextValues.AddRange(repeatedTextValue);
        }

        private void AddEmptyCellsToList(List<string> cellTextValues, XmlNode cellXmlNodeWithoutText)
        {
            int repeats = GetRepeatedCellValueCount(cellXmlNodeWithoutText);
            string[] repeatedTextValue = CreateRepeatedCellValueArray(string.Empty, repeats);
            cellTextValues.AddRange(repeatedTextValue);
        }

        private int GetRepeatedCellValueCount(XmlNode cellXmlNode)
        {
            XmlAttributeCollection attributes = cellXmlNode.Attributes;
            int repeats = 1;

            for (int i = 0; i < attributes.Count; i++)
            {
                if (attributes[i].Name.Equals(FODS_XML_COLUMN_REPEAT_ATTRIBUTE_NAME))
                {
                    // int.Parse throws on a non-numeric value; a count of 0 makes the cell take no
                    // position at all.
                    repeats = int.Parse(attributes[i].Value);
                    break;
                }
            }

            return repeats;
        }

        /// <summary>
        /// Returns amountOfRepeats copies of cellValue; a negative count throws OverflowException
        /// from the array allocation.
        /// </summary>
        private string[] CreateRepeatedCellValueArray(string cellValue, int amountOfRepeats)
        {
            string[] result = new string[amountOfRepeats];

            for (int i = 0; i < result.Length; i++)
            {
                result[i] = cellValue;
            }

            return result;
        }

        private XmlNode[] GetAllCellXmlNodesForRow(int rowIndex)
        {
            return XmlHelper.FindAllXmlNodesByNameRecursive(rowXmlNodes[rowIndex], FODS_XML_CELL_NODE_NAME);
        }

        /// <summary>
        /// Returns one value per row, row 0 included; any row with fewer than columnIndex plus one
        /// expanded cells makes the whole call throw.
        /// </summary>
        public string[] GetAllCellTextValuesForColumn(int columnIndex)
        {
            List<string> cellTextValuesInColumn = new List<string>();
            for (int i = 0; i < amountOfRows; i++)
            {
                string cellText = GetTextValueForCell(i, columnIndex);
                cellTextValuesInColumn.Add(cellText);
            }

            return cellTextValuesInColumn.ToArray();
        }

        /// <summary>
        /// For a row made of an empty cell repeated 2 times followed by a cell "x", the expanded
        /// row is ["", "", "x"], so column 2 returns "x" and column 3 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string GetTextValueForCell(int rowIndex, int columnIndex)
        {
            string[] textValuesInRow = GetAllCellTextValuesForRow(rowIndex);

            return textValuesInRow[columnIndex];
        }

    }
}
