/*
 * Base for formatters that wrap text in TextMeshPro rich-text tags: FormatText hands the text to
 * the subclass's CreateTag and returns whatever it builds.
 */
namespace Reptile
{
    /* 
     * Text formatter for TextMeshPro Text formatting
     */
    public abstract class ATextMeshProFormatter : ITextFormatter
    {
        
        protected abstract string CreateTag(string textToFormat);
        protected bool hasInsertedText = false;

        public bool HasInsertedText
        {
            get { return hasInsertedText; }
        }

        public string FormatText(string textToFormat, string textToInsert)
        {
            textToFormat = CreateTag(textToFormat);

            return textToFormat;
        }

    }
}
