using System;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Reptile
{
    //https://forum.unity.com/threads/solved-reading-text-from-streamingassets.692462/
    public class FodsDocumentLoader : ILocalizationFileLoader
    {
        /// <summary>
        /// Inserted before the first '.' of the path, so "Loc/text.fods" becomes
        /// "Loc/text_copy.fods".
        /// </summary>
        private const String FILE_COPY_NAME_AFFIX = "_copy";

        private String filePath = String.Empty;
        private LocalizationData localizerData;
        private bool hasFileCopy = false;

        public FodsDocumentLoader(String filePath, LocalizationData localizerData)
        {
            this.filePath = filePath;
            this.localizerData = localizerData;
        }

        /// <summary>
        /// The copy is deleted only if Load created one.
        /// </summary>
        public void Dispose()
        {
            if (hasFileCopy)
            {
                DeleteFileCopy();
            }

            localizerData = null;
        }

        private void DeleteFileCopy()
        {
            File.Delete(CreateCopyFileDestination(filePath));
        }

        /*
         * Loads all the .fods files text information as a Xml file. The content gets loaded into the xmlDocument
         * returns a reader for the loaded file, or null if it could not be loaded.
         */
        public ILocalizationFileReader Load()
        {
            // Returns null when the file does not exist or its XML fails to load.
            XmlDocument xmlDocument = new XmlDocument();
            bool pathFound = CheckFilePath();
            bool loadedXml = false;

            if (pathFound)
            {
                loadedXml = LoadXmlFromFile(xmlDocument);
            }

            ILocalizationFileReader localizationSheetReader = null;

            if (loadedXml)
            {
                localizationSheetReader = new FodsLocalizationFileReader(xmlDocument, localizerData);
            }
            
            return localizationSheetReader;
        }

        private bool CheckFilePath()
        {
            return File.Exists(filePath);
        }

        private bool LoadXmlFromFile(XmlDocument xmlDocument)
        {
            bool result = true;

            MemoryStream memoryStream = LoadXmlMemoryStream(filePath);

            try
            {
                // With no resolver, external DTDs and entities are not fetched while the document
                // loads.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(memoryStream);
            }
            catch (System.Exception exception)
            {
                result = false;
                ShowException(exception);
            }
          
            return result;
        }

        private void ShowException(System.Exception exception)
        {
            
        }

        // If we can't access the file we create a copy of it and read that instead.
        private MemoryStream LoadXmlMemoryStream(string filePath)
        {
            byte[] fileBytes = new byte[] {};
            try
            {
                // The bytes are read into memory first, so the file is not held open while the XML
                // is parsed.
                fileBytes = File.ReadAllBytes(filePath);
            }
            catch (System.Exception exception)
            {
                // Any exception other than IOException leaves the bytes empty. Loading an empty
                // stream then fails, and Load returns null.
                if (exception is IOException) // In case the file has been mounted in a build we can't edit the file. Therefore we copy it and work on that file instead. This is just a debugging feature.
                {
                    fileBytes = OpenCopyOfLocalizationFile(filePath);
                }
            }


            MemoryStream stream = new MemoryStream(fileBytes);
            return stream;
        }

        private byte[] OpenCopyOfLocalizationFile(String filePathToCopyFrom)
        {
            string filePath = CreateCopyFileDestination(filePathToCopyFrom);
            // Overwrites any earlier copy. Exceptions from File.Copy are not caught here and
            // propagate out of Load.
            File.Copy(filePathToCopyFrom, filePath, true);
            byte[] fileBytes = new byte[] {};
            
            try
            {
                // The flag is set before reading, so Dispose deletes the copy even if reading it
                // fails.
                hasFileCopy = true;
                fileBytes = File.ReadAllBytes(filePath);
            }
            catch (System.Exception)
            {
                
            }

            return fileBytes;
        }
        
        private String CreateCopyFileDestination(String filePath)
        {
            int indexBeforeFileExtension = filePath.IndexOf('.');

            if (indexBeforeFileExtension < 0)
            {
                indexBeforeFileExtension = 0;
            }

            return filePath.Insert(indexBeforeFileExtension, FILE_COPY_NAME_AFFIX);
        }
    }
}
