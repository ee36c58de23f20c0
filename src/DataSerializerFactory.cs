/*
 * Maps a format tag to its serializer; NONE and any unlisted value give null, so callers must
 * handle a missing serializer.
 */
namespace Reptile
{
    public static class DataSerializerFactory
    {
        /// <summary>
        /// The numeric value of COMPRESSED_GAME_DATA, 2, is the leading byte of compressed files.
        /// </summary>
        public enum FormatType
        {
            NONE,
            RAW_DATA,
            COMPRESSED_GAME_DATA
        }

        public static IDataSerializer CreateFormatSerializer(FormatType formatType)
        {
            switch (formatType)
            {
                case FormatType.RAW_DATA:
                {
                    return new RawDataSerializer();
                }
                
                case FormatType.COMPRESSED_GAME_DATA:
                {
                    return new CompressedGameSaveDataSerializer();
                }
                
                default:
                {
                    return null;
                }
            }
        }
    }
}
