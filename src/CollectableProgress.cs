/*
 * Binary save record for a collectable. It holds a version number, the uid, whether the item has
 * been picked up, and whether it can be opened.
 */
using System.IO;

namespace Reptile 
{
    public class CollectableProgress : ProgressableData 
    {
        readonly int COLLECTABLE_PROGRESS_VERSION = 0;
        
        public int version;
        public bool canOpen;
        public bool pickedUp;

        public CollectableProgress() { progressableType = ProgressableType.COLLECTABLE_PROGRESS; }

        public override void Write(BinaryWriter writer) 
        {
            writer.Write(COLLECTABLE_PROGRESS_VERSION);
            writer.Write(uid);
            writer.Write(pickedUp);
            writer.Write(canOpen);
        }

        public override void Read(BinaryReader reader)
        {            
            version         = reader.ReadInt32();

            // A negative version skips the remaining fields, so uid, pickedUp and canOpen keep
            // their current values.
            if (version >= 0)
            {
                uid     = reader.ReadString();
                pickedUp        = reader.ReadBoolean();
                canOpen         = reader.ReadBoolean();
            }
        }
    }
}
