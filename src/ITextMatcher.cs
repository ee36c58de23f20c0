/*
 * Tests text against a pattern, returns the exact match and supplies a formatter.
 */
using System;

namespace Reptile
{
    public interface ITextMatcher
    {
        bool IsMatch(String text);
        String GetExactMatch(String text);
        ITextFormatter GetFormatter();
    }
}
