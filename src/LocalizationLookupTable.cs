/*
 * Indexes localization groups by group name, so text can be fetched either from one named group or
 * by searching all groups. The table is built once from the array the file reader produces; after
 * Dispose the dictionary is gone and any further lookup throws.
 */
using System;
using System.Collections.Generic;

namespace Reptile
{
    public class LocalizationLookupTable : IDisposable
    {
        #region Private fields
        private Dictionary<string, LocalizationGroup> localizationGroupsDict;
        #endregion

        public LocalizationLookupTable(LocalizationGroup[] localizationGroups)
        {
            // A null array is refused outright, while an empty array gives a valid table with no
            // groups.
            if (localizationGroups == null)
                throw new Exception("No localization groups are provided, was the localization file provided correctly?");

            CreateDictionary(localizationGroups);
        }

        public void Dispose()
        {
            localizationGroupsDict = null;
        }

        private void CreateDictionary(LocalizationGroup[] localizationGroups)
        {
            localizationGroupsDict = new Dictionary<string, LocalizationGroup>();
            for (int i = 0; i < localizationGroups.Length; i++)
            {
                // Add throws on a duplicate group name, so two groups with the same name abort
                // construction.
                localizationGroupsDict.Add(localizationGroups[i].GroupName, localizationGroups[i]);
            }
        }

        public int AmountOfLocalizationGroups
        {
            get
            {
                return localizationGroupsDict.Count;
            }
        }

        public string GetLocalizationValueFromSubgroup(string groupName, string localizationKey)
        {
            // An unknown group name yields null here, and the helper below then returns the key
            // unchanged.
            LocalizationGroup localizationGroup = GetLocalizationGroup(groupName);
            return GetLocalizationValueFromGroup(localizationGroup, localizationKey);
        }

        public LocalizationGroup GetLocalizationGroup(string groupName)
        {
            LocalizationGroup localizationGroup;
            localizationGroupsDict.TryGetValue(groupName, out localizationGroup);
            return localizationGroup;
        }

        public string GetLocalizationValue(string localizationKey)
        {
            // Default value will be the localization key if no localization is found
            string localizationValue = localizationKey;

            // Loop all of the localization subgroups and try to find a value from all of the groups
            foreach (KeyValuePair<string, LocalizationGroup> kvp in localizationGroupsDict)
            {
                // Stops at the first non-empty result in dictionary enumeration order. If every
                // group returns empty, the result is that of the last group visited; only an empty
                // table keeps the key as the value.
                localizationValue = GetLocalizationValueFromGroup(kvp.Value, localizationKey);
                if (!localizationValue.Equals(string.Empty))
                    break;
            }

            return localizationValue;
        }

        private string GetLocalizationValueFromGroup(LocalizationGroup localizationGroup, string localizationKey)
        {
            if (localizationGroup == null)
                return localizationKey;

            return localizationGroup.GetLocalizationValue(localizationKey);
        }
    }
}
