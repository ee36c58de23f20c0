/*
 * Stores the marker strings that localized text uses for replacements and for bold, button, normal
 * and highlighted markup. GetAllTextMarkupMarkers hands the four markup strings to the delimiter
 * pattern builder.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(order = 1, fileName = "FormatterData", menuName = "Reptile/Localization/Formatting data")]
    public class FormatterData : ScriptableObject
    {
        [Tooltip(@"The text marker that indicates a replacement is needed")]
        public string replacementMarker = "";

        [Tooltip(@"The text markers that indicates a bold text is needed")]
        public string boldTextMarkupMarkers = "";

        [Tooltip(@"The text markers that indicates a button replacement is needed")]
        public string buttonTextMarkupMarkers = "";

        [Tooltip(@"The text markers that indicates a normal text is needed, mostly used with the replacement marker")]
        public string normalTextMarkupMarkers = "";

        [Tooltip(@"The text markers that indicates a highlighted text is needed")]
        public string highlightTextMarkupMarkers = "";

        public string[] GetAllTextMarkupMarkers()
        {
            // Returns a new array on each call, in the fixed order bold, button, normal,
            // highlight; the replacement marker is not included.
            return new string[]
            {
                boldTextMarkupMarkers,
                buttonTextMarkupMarkers,
                normalTextMarkupMarkers,
                highlightTextMarkupMarkers
            };
        }
    }
}
