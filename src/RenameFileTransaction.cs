/*
 * Describes renaming one storage file: it keeps both full paths and their file-name parts, and
 * starting it passes it to the storage's platform rename.
 */
using System.IO;

namespace Reptile
{
    public class RenameFileTransaction : ATransaction
    {
        private string newFileName;
        private string oldFileName;

        private string newFilePath;
        private string oldFilePath;

        public RenameFileTransaction(string oldFilePath, string newFilePath)
        {
            this.oldFilePath = oldFilePath;
            this.newFilePath = newFilePath;

            // File names are taken once, at construction, with Path.GetFileName; for example, a
            // path ending in saves/slot0.sav gives slot0.sav.
            newFileName = Path.GetFileName(newFilePath);
            oldFileName = Path.GetFileName(oldFilePath);
        }

        public string OldFilePath => oldFilePath;
        public string NewFilePath => newFilePath;
        
        public string NewFileName => newFileName;
        public string OldFileName => oldFileName;

        public override void StartTransaction(AStorage storage)
        {
            storage.PlatformRenameFile(this);
        }
    }
}
