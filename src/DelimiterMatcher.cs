/*
 * Recognises text framed by a single-character start and end delimiter, strips that frame, and
 * hands back the formatter tied to it.
 */
using System;

namespace Reptile
{
    public class DelimiterMatcher : ITextMatcher
    {
        private ITextFormatter textFormatter;

        private String startDelimiter = String.Empty;
        private String endDelimiter = String.Empty;

        public DelimiterMatcher(ITextFormatter textFormatter, String delimiters)
        {
            this.textFormatter = textFormatter;
            this.startDelimiter = GetStartDelimiter(delimiters);
            this.endDelimiter = GetEndDelimiter(delimiters);
        }

        /// <summary>
        /// delimiters must have at least two characters: the first is the start and the second the
        /// end, so "[]" gives "[" and "]"; shorter input makes Substring throw.
        /// </summary>
        private String GetStartDelimiter(String delimiters)
        {
            return delimiters.Substring(0, 1);
        }

        private String GetEndDelimiter(String delimiters)
        {
            return delimiters.Substring(1, 1);
        }

        public String GetExactMatch(String text)
        {
            return text.Substring(1, text.Length - 2);
        }

        public ITextFormatter GetFormatter()
        {
            return textFormatter;
        }

        public bool IsMatch(String text)
        {
            // For "[Jump]", IndexOf("[") is 0 and LastIndexOf("]") is 5, the length minus one, so
            // it matches and GetExactMatch returns "Jump".
            return (text.IndexOf(startDelimiter) == 0) && (text.LastIndexOf(endDelimiter) == (text.Length - 1));
        }
    }
    
}
