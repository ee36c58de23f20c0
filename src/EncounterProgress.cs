/*
 * Binary save record for an encounter: its uid, whether it can open, whether it is running,
 * whether it is completed, and the last checkpoint reached, preceded by a version.
 */
using System.IO;

namespace Reptile
{
    public class EncounterProgress : ProgressableData
    {
        const int ENCOUNTER_PROGRESS_VERSION = 0;
        
        public int version;
        public bool canOpen;
        public bool currentlyActive;
        public bool completed;
        /// <summary>
        /// -1 is the starting value before any checkpoint is stored, so 0 can stand for a real
        /// first checkpoint.
        /// </summary>
        public int currentCheckpoint = -1;

        public EncounterProgress()
        {
            progressableType = ProgressableType.ENCOUNTER_PROGRESS;
        }
        
        public override void Write(BinaryWriter writer)
        {
            writer.Write(ENCOUNTER_PROGRESS_VERSION);
            writer.Write(uid);
            writer.Write(canOpen);
            writer.Write(currentlyActive);
            writer.Write(completed);
            writer.Write(currentCheckpoint);
        }


        /// <summary>
        /// Reads the fields in exactly the order Write emits them. A negative version reads nothing
        /// further and leaves every field as it was.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            version = reader.ReadInt32();
            if (version >= 0)
            {
                uid = reader.ReadString();
                canOpen = reader.ReadBoolean();
                currentlyActive = reader.ReadBoolean();
                completed = reader.ReadBoolean();
                currentCheckpoint = reader.ReadInt32();
            }
        }
    }
}
