/*
 * Stores saveable data as one format byte followed by a GZip stream of its binary form. Reading
 * checks that byte first and throws IncorrectFormatException on a mismatch.
 */
using System.IO;
using System.IO.Compression;

namespace Reptile
{
    public class CompressedGameSaveDataSerializer : ADataSerializer
    {
        /// <summary>
        /// Reused one-byte buffer for writing the format tag.
        /// </summary>
        private byte[] oneByteArray = new byte[1];


        public override void Read<T>(Stream stream, LoadTransaction<T> loadTransaction)
        {
            EnsureFormat(loadTransaction.FileName, stream, DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA);

            GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress);
            BinaryReader reader = new BinaryReader(gzipStream);
            ((ISaveable) loadTransaction.Data).Read(reader);

            gzipStream.Close();
        }

        private void EnsureFormat(string fileName, Stream stream, DataSerializerFactory.FormatType expectedFormat)
        {
            // ReadByte returns -1 at the end of the stream, which matches no format and so also
            // throws.
            DataSerializerFactory.FormatType formatType = (DataSerializerFactory.FormatType) stream.ReadByte();
            if (formatType != expectedFormat)
            {
                throw new IncorrectFormatException(fileName, formatType);
            }
        }

        public override void Write<T>(Stream stream, SaveTransaction<T> saveTransaction)
        {
            oneByteArray[0] = (byte) DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA;
            stream.Write(oneByteArray, 0, 1);

            GZipStream gzipStream = new GZipStream(stream, CompressionMode.Compress);
            BinaryWriter writer = new BinaryWriter(gzipStream);
            ((ISaveable) saveTransaction.Data).Write(writer);

            // Closing the GZip stream flushes the last compressed block; since it wasn't opened
            // with leaveOpen, it also closes the caller's stream.
            gzipStream.Close();
        }
    }
}
