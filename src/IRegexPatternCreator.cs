/*
 * Builds one regular expression pattern string from any number of symbols.
 */
namespace Reptile
{
    public interface IRegexPatternCreator
    {
        string CreateRegexPattern(params string[] symbols);
    }
}
