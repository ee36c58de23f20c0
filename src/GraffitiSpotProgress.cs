/*
 * Binary save record for a graffiti spot. It holds the uid, whether the spot is open, the art
 * identifier and crew for the top and bottom slots, and a first-time flag, after a version number.
 */
using System.IO;

namespace Reptile
{
    public class GraffitiSpotProgress : ProgressableData
    {
        const int GRAFFITISPOT_PROGRESS_VERSION = 0;
        
        public int         version;
        
        public Crew        topCrew;
        public Crew        bottomCrew;

        /// <summary>
        /// A fresh record starts open, with firstTime set and both art strings empty, which gives
        /// defaults before any save exists.
        /// </summary>
        public bool        isOpen        = true;
        public string      topGraffitiArt    = string.Empty;
        public string      bottomGraffitiArt    = string.Empty;
        public bool        firstTime = true;

        public GraffitiSpotProgress()
        {
            progressableType = ProgressableType.GRAFFITI_SPOT_PROGRESS;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(GRAFFITISPOT_PROGRESS_VERSION);
            
            writer.   Write(uid);
            writer.   Write(isOpen);
            writer.   Write(topGraffitiArt);
            writer.   Write(bottomGraffitiArt);
            // Crews are stored as their numeric enum values and cast back in Read, so saved data
            // depends on the order of the Crew enum.
            writer.   Write((int) topCrew);
            writer.   Write((int) bottomCrew);
            writer.   Write(firstTime);
        }

        /// <summary>
        /// Mirrors Write's order: uid, open flag, top and bottom art, top and bottom crew, then
        /// firstTime. Any change to one side must be matched on the other.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            version         = reader.ReadInt32();

            if (version >= 0)
            {
                uid                 = reader.ReadString();
                
                isOpen              = reader.ReadBoolean();
                topGraffitiArt          = reader.ReadString();
                bottomGraffitiArt          = reader.ReadString();
                
                topCrew             = (Crew) reader.ReadInt32();
                bottomCrew          = (Crew)  reader.ReadInt32();
                firstTime           = reader.ReadBoolean();
            }
        }
    }
}
