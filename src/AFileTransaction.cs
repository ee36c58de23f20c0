/*
 * Describes one file operation: its name, its directory and the full path built from them, whether
 * it is local, which serialization format it uses and whether it targets a save slot.
 */
using System.IO;

namespace Reptile
{
    public abstract class AFileTransaction : ATransaction
    {
        private string fileName = string.Empty;
        private string directoryName = string.Empty;
        private string fullPath = string.Empty;
        private bool isSaveSlotTransaction = false;
        private bool isLocal;
        DataSerializerFactory.FormatType formatType;

        public AFileTransaction(string fileName, string directoryName, bool isLocal, DataSerializerFactory.FormatType formatType)
        {
            this.fileName = fileName;
            this.directoryName = directoryName;
            this.formatType = formatType;
            this.isLocal = isLocal;

            // Computed once here; for example, directory "saves" and file "slot.dat" give "saves"
            // and "slot.dat" joined by the platform's path separator.
            fullPath = Path.Combine(directoryName, fileName);
        }

        public string FileName { get { return fileName; } }
        public string DirectoryName { get { return directoryName; } }
        public string FullPath { get { return fullPath; } }
        public bool IsLocal { get { return isLocal; } }
        public DataSerializerFactory.FormatType FormatType { get { return formatType; } }
        public bool IsSaveSlotTransaction { get { return isSaveSlotTransaction; } }

        public override string ToString()
        {
            return string.Format("AFileTransaction info: fileName: {0}, directoryName: {1}, fullpath: {2}\n", fileName, directoryName, fullPath) + base.ToString();
        }

        /// <summary>
        /// The flag starts false and can only be switched on; nothing in this class clears it
        /// again.
        /// </summary>
        public void SetTransactionAsSaveSlot()
        {
            isSaveSlotTransaction = true;
        }
    }
}
