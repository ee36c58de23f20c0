using System;
using System.Net.Mime;
using System.Text.RegularExpressions;
using Rewired;
using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// Runs one regex over the text and hands each match to the matchers. The insert list and
    /// counter are per-call instance state, so one instance must not format two texts at once.
    /// </summary>
    public class RegexGameTextFormatter : AGameTextFormatter
    {
        // We need to break from the closure for the regex methods. Regex methods dont take any strings as arguments.
        // Therefore we need to use this class variable. 
        String[] textsToInsert;
        string regexPattern = String.Empty;
        int textsInserted = 0;
        Regex regex;
        MatchEvaluator matchEvaluator;

        public RegexGameTextFormatter(FormatterData formatterData, ITextMatcher[] matchers) : base(formatterData, matchers)
        {
            // The pattern comes from formatterData only when it implements IRegexPatternCreator.
            regexPattern = CreateRegexPattern();
            regex = new Regex(regexPattern);
            matchEvaluator = EvaluateRegexMatches;
        }

        private String CreateRegexPattern()
        {
            if (formatterData is IRegexPatternCreator)
            {
                return (formatterData as IRegexPatternCreator).CreateRegexPattern();
            }

            else HandleNoRegexFormatterFound();
            return String.Empty;
        }

        private void HandleNoRegexFormatterFound()
        {
            
        }

        /* Takes a String and formats it. 
         * Returns a formatted string.
         * 
         * If the string contains replacement markers [] will insert the given texts at those places as is
         * 
         * textToFormat will be processed as is. Therefore no regardles if the string has replacement markers it will be formatted despite not having any text to insert.
         */
        public override String FormatGameText(String textToFormat, String[] textsToInsert)
        {
            // MatchEvaluator receives only the Match, so the texts to insert are kept in fields
            // for the duration of Replace. The counter restarts on each call.
            SetTextsToInsert(textsToInsert);
            
            String result = regex.Replace(textToFormat, matchEvaluator);
            
            ResetTextsToInsert();
            return result;
        }

        private string EvaluateRegexMatches(Match match)
        {
            return FormatMatchesInText(match.Value);
        }
        
        protected override String ReplaceMarkerInMatch(String matchFound)
        {
            // Texts are used in match order, one per match that contains the marker. With 2 texts
            // and 3 marked matches, the third match keeps its marker. A null array throws here
            // once a marked match occurs.
            if (textsInserted >= textsToInsert.Length)
            {
                return matchFound;
            }
           
            // Every marker in this one match gets the same text, and the counter advances only
            // once.
            String replacedMarkers = matchFound.Replace(replacementMarker, textsToInsert[textsInserted]);
            textsInserted++;

            return replacedMarkers;
        }

        private void SetTextsToInsert(String[] textsToInsert)
        {
            textsInserted = 0;
            this.textsToInsert = textsToInsert;
        }
        
        private void ResetTextsToInsert()
        {
            textsToInsert = null;
        }

    }
}
