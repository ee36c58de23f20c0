/*
 * Builds an OpenDocument flat spreadsheet in memory with one table per sheet the localizer reads,
 * writes it to a temp file and checks the lookup table LocalizationTableGenerator makes from it.
 * Table writes each row as cells, with a null cell standing for an empty cell repeated over two
 * columns. The one test covers the key rules: ordinary sheets are keyed by their first column,
 * Dialogue keys join sheet, stage and line id when a stage is given, and a missing file gives
 * null.
 */
using System.IO;
using System.Text;
using Reptile;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Every one of these ten sheets gets a table, and the test expects exactly ten
        /// localization groups back.
        /// </summary>
        private static readonly string[] Sheets = { "Text", "ButtonSize", "Dialogue", "Credits", "CharacterNames", "StageNames", "Objectives", "Email", "Notifications", "Skins" };

        private static string Table(string name, params string[][] rows)
        {
            StringBuilder table = new StringBuilder("<table:table table:name=\"" + name + "\">");
            foreach (string[] row in rows)
            {
                table.Append("<table:table-row>");
                foreach (string cell in row)
                {
                    // A null writes one empty cell with number-columns-repeated set to 2, so the
                    // reader must expand repeats to keep later columns in place.
                    table.Append(cell == null ? "<table:table-cell table:number-columns-repeated=\"2\"/>"
                        : "<table:table-cell><text:p>" + cell + "</text:p></table:table-cell>");
                }
                table.Append("</table:table-row>");
            }
            return table.Append("</table:table>").ToString();
        }

        [Fact]
        public void FodsSpreadsheetBecomesTheLookupTable()
        {
            string[] header = { "key", "stage", "text", "extra" };
            StringBuilder body = new StringBuilder();
            foreach (string sheet in Sheets)
            {
                // Dialogue rows carry id, stage, text; with stage "S1" the key becomes
                // "Dialogue_S1_L01", and with an empty stage it stays "L02". Other sheets put the
                // value in the second column, plus a slash key and a row with an empty key.
                body.Append(sheet == "Dialogue"
                    ? Table(sheet, header, new[] { "L01", "S1", "Hello there", "" }, new[] { "L02", "", "Plain line", "" })
                    : Table(sheet, header, new[] { sheet + "_KEY", sheet + " value", "", "" }, new[] { "menu/title", "skipped", "", "" }, new[] { "", null, "" }));
            }
            string fods = "<?xml version=\"1.0\"?><office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" "
                + "xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\">"
                + "<office:body><office:spreadsheet>" + body + "</office:spreadsheet></office:body></office:document>";
            // A fresh temp subdirectory, so runs never share the file.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "English.fods");
            File.WriteAllText(path, fods);

            // The localizer's sheet names as the start's core scene sets them.
            LocalizationData data = Host.CoreScene.Localization();

            LocalizationLookupTable table = new LocalizationTableGenerator().GetLocalizationLookupTable(path, data, SystemLanguage.English);

            // One group per sheet table: ten tables, ten groups.
            Assert.Equal(10, table.AmountOfLocalizationGroups);
            Assert.Equal("Text value", table.GetLocalizationValueFromSubgroup("Text", "Text_KEY"));
            Assert.Equal("Email value", table.GetLocalizationValueFromSubgroup("Email", "Email_KEY"));
            Assert.Equal("Hello there", table.GetLocalizationValueFromSubgroup("Dialogue", "Dialogue_S1_L01"));
            Assert.Equal("Plain line", table.GetLocalizationValueFromSubgroup("Dialogue", "L02"));
            // The slash key's row value "skipped" never comes back: asking for "menu/title"
            // returns the key itself.
            Assert.Equal("menu/title", table.GetLocalizationValueFromSubgroup("Text", "menu/title"));
            // A path that doesn't exist gives null instead of an exception.
            Assert.Null(new LocalizationTableGenerator().GetLocalizationLookupTable(path + ".missing", data, SystemLanguage.English));
        }
    }
}
