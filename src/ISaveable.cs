using System.IO;

namespace Reptile
{
    /// <summary>
    /// Data the serializers write to and read from a binary stream.
    /// </summary>
    public interface ISaveable
    {
        void Write(BinaryWriter writer);
        void Read(BinaryReader reader);
    }
}
