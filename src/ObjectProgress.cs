/*
 * Save record for a scene object. The main record holds the uid and the active and triggered
 * flags. A discovered flag is carried in a separate version-one section, written and read by their
 * own methods.
 */
using System.IO;

namespace Reptile 
{
    public class ObjectProgress : ProgressableData
    {
        /// <summary>
        /// Write puts 1 at the head of the record, and that value lets ReadVersionOne know the
        /// extra byte is present.
        /// </summary>
        const int OBJECT_PROGRESS_VERSION = 1;
        
        public int version;
        public bool isActive;
        public bool isTriggered;
        public bool isDiscovered;

        public ObjectProgress() {
            progressableType = ProgressableType.OBJECT_PROGRESS;
        }

        public override void Write(BinaryWriter writer) 
        {
            writer.Write(OBJECT_PROGRESS_VERSION);
            writer.Write(uid);
            writer.Write(isActive);
            writer.Write(isTriggered);
        }


        public override void Read(BinaryReader reader) 
        {           
            version     = reader.ReadInt32();

            if (version >= 0)
            {
                uid         = reader.ReadString();
                isActive    = reader.ReadBoolean();
                isTriggered = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Write leaves isDiscovered out. When used, WriteVersionOne has to follow Write, and
        /// ReadVersionOne has to follow Read, so both sides of the stream line up.
        /// </summary>
        public void WriteVersionOne(BinaryWriter writer)
        {
            writer.Write(isDiscovered);
        }

        public void ReadVersionOne(BinaryReader reader)
        {
            // Checks the version that Read stored, so Read must run first. With version 0 data no
            // byte is read and isDiscovered is unchanged.
            if(version >= 1)
            {
                isDiscovered = reader.ReadBoolean();
            }
        }
    }
}
