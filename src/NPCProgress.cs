/*
 * Binary save record for an NPC: its uid, its dialogue level and whether it can open, after a
 * version number.
 */
using System.IO;

namespace Reptile
{
    public class NPCProgress : ProgressableData
    {
        const int NPC_PROGRESS_VERSION = 0;
        
        /// <summary>
        /// Unlike the other progress records, the version read here is kept private.
        /// </summary>
        int version;
        /// <summary>
        /// -1 is the starting value before any dialogue level has been saved.
        /// </summary>
        public int dialogueLVL = -1;
        public bool canOpen;

        public NPCProgress()
        {
            progressableType = ProgressableType.NPC_PROGRESS;
        }
        
        public override void Write(BinaryWriter writer)
        {
            writer.Write(NPC_PROGRESS_VERSION);
            writer.Write(uid);
            writer.Write(dialogueLVL);
            writer.Write(canOpen);
        }

        public override void Read(BinaryReader reader)
        {
            version = reader.ReadInt32();

            if(version >= 0)
            {             
                uid = reader.ReadString();   
                dialogueLVL = reader.ReadInt32();
                canOpen = reader.ReadBoolean();
            }
        }
    }
}
