/*
 * Builds a regex pattern from pairs of delimiter characters. The caller's symbols and every text
 * markup marker from the base formatting data are split into opening and closing characters, each
 * is escaped with a backslash, and the results are inserted into delimiterRegexPattern as {0} and
 * {1}.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(order = 2, fileName = "DelimiterRegexFormatterData", menuName = "Reptile/Localization/Delimter regex formatting data")]
    public class DelimiterRegexFormatterData : FormatterData, IRegexPatternCreator
    {
        [Tooltip(@"The format of the regex pattern used to determine how to format texts, add '{0}', '{1}', etc to indicate symbol insertion. " +
                  "Example: \"[{0}][{1}]\"")]
        public string delimiterRegexPattern = "";

        public string CreateRegexPattern(params string[] symbols)
        {
            string[] symbolsPatterns = GetAllSymbolsForRegex(symbols);
            string startDelimiters = string.Empty;
            string endDelimiters = string.Empty;

            // Every entry must be at least two characters long, or Substring throws. For the pairs
            // "()" and "[]", startDelimiters becomes \(\[ and endDelimiters becomes \)\], so the
            // pattern "[{0}][{1}]" yields [\(\[][\)\]].
            for (int i = 0; i < symbolsPatterns.Length; i++)
            {
                startDelimiters += @"\" + GetStartDelimiter(symbolsPatterns[i]);
                endDelimiters += @"\" + GetEndDelimiter(symbolsPatterns[i]);
            }

            return string.Format(delimiterRegexPattern, startDelimiters, endDelimiters);
        }

        private string[] GetAllSymbolsForRegex(string[] symbols)
        {
            // The caller's symbols come first, followed by the four markup pairs.
            System.Collections.Generic.List<string> symbolsList = new System.Collections.Generic.List<string>(symbols);
            string[] markupSymbols = GetAllTextMarkupMarkers();
            symbolsList.AddRange(markupSymbols);
            return symbolsList.ToArray();
        }

        private string GetStartDelimiter(string delimiters)
        {
            return delimiters.Substring(0, 1);
        }

        private string GetEndDelimiter(string delimiters)
        {
            return delimiters.Substring(1, 1);
        }
    }
}
