/*
 * Holds a phone picture as raw bytes. Write stores the array as-is, with no length prefix. Read
 * refills the array from the constructor in 4-byte chunks until a read returns nothing, then trims
 * it to the bytes actually read.
 */
using System.IO;

namespace Reptile
{
    public class PhonePictureData : ISaveable
    {
        byte[] pictureData;
        internal string pictureFilename = string.Empty;
        
        public PhonePictureData(byte[] pictureData)
        {
            this.pictureData = pictureData;
        }

        public byte[] GetPictureData()
        {
            return pictureData;
        }

        public void Read(BinaryReader reader)
        {
            int totalSize = 0;
            int chunkSize = 4;
            
            byte[] readResult = new byte[chunkSize];
            do
            {
                readResult = reader.ReadBytes(chunkSize);
                for (int i = 0; i < readResult.Length; i++)
                {
                    // Writes into the array given to the constructor, so that array must be at
                    // least as long as the bytes left in the stream.
                    pictureData[totalSize + i] = readResult[i];
                }

                totalSize += readResult.Length;

            } while (readResult.Length != 0);
            
            
            // Copies out only the bytes read. For example, 10 bytes come in as chunks of 4, 4 and
            // 2 and then an empty read, so totalSize is 10.
            byte[] finalPictureData = new byte[totalSize];
            for (int i = 0; i < totalSize; i++)
            {
                finalPictureData[i] = pictureData[i];
            }

            pictureData = finalPictureData;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(pictureData);
        }
    }
}
