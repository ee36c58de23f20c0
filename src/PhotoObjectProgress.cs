/*
 * Binary save record for a photo target: its uid and whether it has been photographed, after a
 * version number.
 */
using System.IO;

namespace Reptile 
{
    public class PhotoObjectProgress : ProgressableData
    {
        readonly int PHOTO_OBJECT_PROGRESS_VERSION = 0;
        
        public int version;
        public bool hasPhotographedObject;

        public PhotoObjectProgress() {
            progressableType = ProgressableType.PHOTO_PROGRESS;
        }

        /// <summary>
        /// Read and Write appear in reverse order but share one layout: version, uid, then the
        /// photographed flag.
        /// </summary>
        public override void Read(BinaryReader reader) 
        {
            version     = reader.ReadInt32();

            if (version >= 0)
            {
                uid         = reader.ReadString();
                hasPhotographedObject = reader.ReadBoolean();
            }
        }

        public override void Write(BinaryWriter writer) 
        {
            writer.Write(PHOTO_OBJECT_PROGRESS_VERSION);
            writer.Write(uid);
            writer.Write(hasPhotographedObject);
        }
    }
}
