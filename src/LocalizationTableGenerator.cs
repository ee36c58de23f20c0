/*
 * Loads one localization file and turns it into a lookup table. A loader opens the file, its
 * reader supplies the groups for the requested language, and both are disposed once the table is
 * built.
 */
using UnityEngine;

namespace Reptile
{
    public class LocalizationTableGenerator
    {
        public LocalizationLookupTable GetLocalizationLookupTable(string localizationFilePath, LocalizationData localizerData, SystemLanguage systemLanguage)
        {
            ILocalizationFileLoader localizationD = new FodsDocumentLoader(localizationFilePath, localizerData);
            // A null reader means nothing was loaded, and the caller then receives null instead of
            // a table.
            ILocalizationFileReader reader = localizationD.Load();
            LocalizationLookupTable lookupTable = GenerateLocalizationLookupTable(reader, systemLanguage);

            // The table holds the group objects in its own dictionary, so the reader and the
            // loader can be disposed before returning; the reader is disposed first.
            DisposeLocalizationFileReader(reader);
            DisposeLocalizationFileLoader(localizationD);

            return lookupTable;
        }

        private LocalizationLookupTable GenerateLocalizationLookupTable(ILocalizationFileReader localizationReader, SystemLanguage systemLanguage)
        {
            if (localizationReader == null)
                return null;

            return new LocalizationLookupTable(localizationReader.GetAllLocalizationGroups(systemLanguage));
        }

        private void DisposeLocalizationFileReader(ILocalizationFileReader localizationFileReader)
        {
            if (localizationFileReader == null)
                return;

            localizationFileReader.Dispose();
        }

        private void DisposeLocalizationFileLoader(ILocalizationFileLoader localizationFileLoader)
        {
            if (localizationFileLoader == null)
                return;

            localizationFileLoader.Dispose();
        }
    }
}
