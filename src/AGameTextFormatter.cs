/*
 * Holds the shared steps for turning one matched piece of game text into formatted text. A
 * subclass finds candidate matches and passes each to FormatMatchesInText, which tries the
 * matchers in array order and uses the first whose IsMatch accepts it. If the match contains the
 * replacement marker, the subclass's ReplaceMarkerInMatch substitutes text first. The matcher then
 * strips its delimiters and its formatter produces the output.
 */
using System;

namespace Reptile
{
    /* 
     * Formats the text in MonoBehaviours
     */
    public abstract class AGameTextFormatter : IGameTextFormatter, IDisposable
    {
        protected ITextMatcher[] matchers;
        // For some weird reason the marker needs to be copied. Apparently you can't use it from within the formatterData. Or it doesn't have the updated value. Not sure.
        protected String replacementMarker = String.Empty;
        protected FormatterData formatterData;

        public abstract string FormatGameText(String textToFormat, String[] textsToInsert);

        public AGameTextFormatter(FormatterData formatterData, ITextMatcher[] matchers)
        {
            this.matchers = matchers;
            this.replacementMarker = formatterData.replacementMarker;
            this.formatterData = formatterData;
        }

        /// <summary>
        /// After this, FormatMatchesInText throws because matchers is null.
        /// </summary>
        public void Dispose()
        {
            matchers = null;
            formatterData = null;
        }

        /// <summary>
        /// A match that no matcher accepts yields an empty string, so in RegexGameTextFormatter
        /// that matched span is removed from the result.
        /// </summary>
        protected String FormatMatchesInText(String match)
        {
            for (int i = 0; i < matchers.Length; i++)
            {
                if (matchers[i].IsMatch(match))
                {
                    return FormatMatch(matchers[i], match);
                }
            }

            return String.Empty;
        }

        private String FormatMatch(ITextMatcher matcher, String match)
        {
            // If replacementMarker is empty, Contains returns true for every match, so every match
            // takes the replacement path.
            if (match.Contains(replacementMarker))
            {
                return FormatReplacement(matcher, match);
            }
            else
            {
                return FormatAsExactMatch(matcher, match);
            }
        }

        private String FormatReplacement(ITextMatcher matcher, String matchWithMarker)
        {
            String matchFound = ReplaceMarkerInMatch(matchWithMarker);

            return FormatAsExactMatch(matcher, matchFound);
        }

        protected abstract String ReplaceMarkerInMatch(String textMatchWithMarker);

        private String FormatAsExactMatch(ITextMatcher matcher, String match)
        {
            String exactMatch = matcher.GetExactMatch(match);
            ITextFormatter formatter = matcher.GetFormatter();

            return FormatText(formatter, exactMatch);
        }

        private String FormatText(ITextFormatter formatter, String matchFound)
        {
            return formatter.FormatText(matchFound, string.Empty);
        }
    }

}
