using System;
using System.Collections.Generic;
using System.Linq;

namespace Reptile
{
    /* Represents a set of localization keys in that can be used in a Google sheet per se. The class is used to hold and retrieve
     * all the localised data from a .fods file. */
    public class LocalizationGroup
    {
        private LocalizationKeyValuePair[] localizationKeyValuePairs;
        private String groupName = String.Empty;

        public LocalizationGroup(LocalizationKeyValuePair[] localizationKeyValuePairs, String groupName)
        {
            this.localizationKeyValuePairs = localizationKeyValuePairs;
            this.groupName = groupName;
        }

        public String GroupName
        {
            get { return groupName; }
        }

        public int GroupSize
        {
            // Throws NullReferenceException when the pairs array is null, whereas
            // GetLocalizationValue handles a null array.
            get { return localizationKeyValuePairs.Length; }
        }

        /* Returns a sub set of the localizationValuePairs found in this instance. Sorted by supplied key. */
        public LocalizationGroup GetSubSetOfGroupByKey(String keySubSetFilter, String subSetGroupName)
        {
            // Filters rather than sorts: a pair is kept when its key contains the filter anywhere,
            // using an ordinal, case-sensitive comparison. The original order is kept.
            List<LocalizationKeyValuePair> localizationKeyValuePairsSubSet = new List<LocalizationKeyValuePair>();

            for (int i = 0; i < localizationKeyValuePairs.Length; i++)
            {
                if (localizationKeyValuePairs[i].key.Contains(keySubSetFilter)) // Line Contains
                {
                    localizationKeyValuePairsSubSet.Add(localizationKeyValuePairs[i]);
                }
            }

            return new LocalizationGroup(localizationKeyValuePairsSubSet.ToArray(), subSetGroupName);
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive comparison, so the first of any duplicate
        /// keys wins. A missing key or a null array returns the key itself, so the key text is
        /// shown in place of a translation.
        /// </summary>
        public String GetLocalizationValue(String localizationKey)
        {
            if (localizationKeyValuePairs == null)
            {
                return localizationKey;
            }

            for (int i = 0; i < localizationKeyValuePairs.Length; i++)
            {
                LocalizationKeyValuePair pair = localizationKeyValuePairs[i];
                if (pair.key.Equals(localizationKey))
                {
                    return pair.value;
                }
            }

            return localizationKey;
        }
    }
}
