/*
 * Reads and writes saveable data as plain UTF-8 binary with no format byte, unlike the compressed
 * serializer. Closing the reader or writer also closes the given stream.
 */
using System.IO;
using System.Text;

namespace Reptile
{
    public class RawDataSerializer : ADataSerializer
    {
        public override void Read<T>(Stream stream, LoadTransaction<T> loadTransaction)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            ((ISaveable) loadTransaction.Data).Read(reader);
            
            reader.Close();
        }

        public override void Write<T>(Stream stream, SaveTransaction<T> saveTransaction)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            ((ISaveable) saveTransaction.Data).Write(writer);
            
            writer.Close();
        }
    }
}
