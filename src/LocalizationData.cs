/*
 * Groups the settings the localizer needs to load text: the formatter data, the name of each
 * localization group it reads from, and the subdirectory and extension used to build language file
 * paths. Each group name must match a group name inside the loaded file, or lookups in that group
 * return the key itself.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(order = 0, fileName = "LocalizationData", menuName = "Reptile/Localization/Localization data")]
    public class LocalizationData : ScriptableObject
    {
        [Tooltip(@"Object containing formatting data; how to format and interpret texts that are retrieved from the localization")]
        public FormatterData formatterData;

        [Tooltip(@"Localization name to retrieve button texts from")]
        public string localizationTextName = string.Empty;

        [Tooltip(@"Localization name to retrieve dialogues from")]
        public string localizationDialoguesName = string.Empty;

        [Tooltip(@"Localization name to retrieve button sizes from")]
        public string localizationButtonSizeName = string.Empty;

        [Tooltip(@"Localization name to retrieve credits from")]
        public string localizationCreditsName = string.Empty;

        /// <summary>
        /// Appended directly after the language name, so with ".txt" the English file is
        /// English.txt.
        /// </summary>
        [Tooltip(@"Localization file extension including '.'")]
        public string localizationFileExtension = string.Empty;

        [Tooltip(@"Localization name to retrieve characters names from")]
        public string localizationCharacterNamesName = string.Empty;

        [Tooltip(@"Localization name to retrieve stage names from")]
        public string localizationStageNamesName = string.Empty;

        [Tooltip(@"Localization name to retrieve objective text from")]
        public string localizationObjectiveTextName = string.Empty;

        [Tooltip(@"Localization name to retrieve email messages and subject text from")]
        public string localizationEmailTextName = string.Empty;

        [Tooltip(@"Localization name to retrieve notification text from")]
        public string localizationNotificationTextName = string.Empty;

        /// <summary>
        /// Read by the skin text lookup to pick its group.
        /// </summary>
        [Tooltip(@"Localization name to retrieve email messages and subject text from")]
        public string localizationSkinTextName = string.Empty;

        /// <summary>
        /// Joined under the streaming assets folder, both when a language file is loaded and when
        /// available language files are listed.
        /// </summary>
        [Tooltip(@"Localization sub-directory")]
        public string localizationSubdirectory = string.Empty;
    }
}
