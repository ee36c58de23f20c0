/*
 * Turns one loaded .fods XmlDocument into localization groups, one per sheet. The constructor
 * builds a fixed list of ten parsers over the same document, each bound to a sheet name from
 * LocalizationData. Each parser finds its table and indexes its keys at once, so a missing sheet
 * makes this constructor throw. GetAllLocalizationGroups then asks every parser for every key
 * index in turn and wraps the pairs in a LocalizationGroup named after that parser's table name.
 * GetAllLocalizationGroups cannot run after Dispose has released the parsers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    public class FodsLocalizationFileReader : ILocalizationFileReader, IDisposable
    {
        private AFodsLocalizationFileParser[] fodsLocalizationFileParsers;
        private XmlDocument xmlDocument;

        public FodsLocalizationFileReader(XmlDocument xmlDocument, LocalizationData localizerData)
        {
            this.xmlDocument = xmlDocument;
            CreateParsers(localizerData);
        }

        /* Initializes the fods file parsers and localises them based upon the localisationDirectoryNames array */
        private void CreateParsers(LocalizationData localizerData)
        {
            // This order fixes the order of the returned groups; FodsTextLocalizationParser serves
            // four sheets because they share the layout of key in column 0 and text in column 1.
            fodsLocalizationFileParsers = new AFodsLocalizationFileParser[]
            {
                new FodsTextLocalizationParser(xmlDocument, localizerData.localizationTextName),
                new FodsTextSizeLocalizationParser(xmlDocument, localizerData.localizationButtonSizeName),
                new FodsDialogueParser(xmlDocument, localizerData.localizationDialoguesName),
                new FodsCreditsParser(xmlDocument, localizerData.localizationCreditsName),
                new FodsCharacterNamesParser(xmlDocument, localizerData.localizationCharacterNamesName),
                new FodsStageNamesParser(xmlDocument, localizerData.localizationStageNamesName),
                new FodsObjectiveTextParser(xmlDocument, localizerData.localizationObjectiveTextName),
                new FodsTextLocalizationParser(xmlDocument, localizerData.localizationEmailTextName),
                new FodsTextLocalizationParser(xmlDocument, localizerData.localizationNotificationTextName),
                new FodsTextLocalizationParser(xmlDocument, localizerData.localizationSkinTextName),

            };
        }

        public void Dispose()
        {
            xmlDocument = null;
            DisposeParsers();
        }

        private void DisposeParsers()
        {
            // A second Dispose call throws, because the array is null after the first.
            for (int i = 0; i < fodsLocalizationFileParsers.Length; i++)
            {
                fodsLocalizationFileParsers[i].Dispose();
                fodsLocalizationFileParsers[i] = null;
            }

            fodsLocalizationFileParsers = null;
        }

        /* Returns all the data in all tables in the loaded fods file in a group */
        public LocalizationGroup[] GetAllLocalizationGroups(SystemLanguage systemLanguage)
        {
            List<LocalizationGroup> allGroupsList = new List<LocalizationGroup>();

            for (int i = 0; i < fodsLocalizationFileParsers.Length; i++)
            {
                // The group name is the sheet name taken from LocalizationData, or empty if that
                // name was empty.
                LocalizationGroup localizationGroup = new LocalizationGroup(
                    GetLocalizationPairsFromParser(fodsLocalizationFileParsers[i], systemLanguage),
                    fodsLocalizationFileParsers[i].Name);
                allGroupsList.Add(localizationGroup);
            }

            return allGroupsList.ToArray();
        }

        private LocalizationKeyValuePair[] GetLocalizationPairsFromParser(
            AFodsLocalizationFileParser fodsLocalizationParser, SystemLanguage systemLanguage)
        {
            List<LocalizationKeyValuePair> localizationKeyValuePairsList = new List<LocalizationKeyValuePair>();

            // i runs over accepted keys, not sheet rows; each call expands one or more rows of
            // XML, so cost grows with key count times row width.
            for (int i = 0; i < fodsLocalizationParser.AmountOfLocalizationKeys; i++)
            {
                LocalizationKeyValuePair localizationKeyValuePair =
                    fodsLocalizationParser.GetKeyValueForLanguage(i, systemLanguage);
                localizationKeyValuePairsList.Add(localizationKeyValuePair);
            }

            return localizationKeyValuePairsList.ToArray();
        }
    }
}
