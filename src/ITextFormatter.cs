/*
 * Formats a text by combining it with a second text to insert.
 */
namespace Reptile
{
    public interface ITextFormatter
    {
        string FormatText(string textToFormat, string textToInsert);
    }
}
