// Stand-in for the Unity engine: the CRC-32 checksum behind PNG chunks and Animator.StringToHash.
using System;

namespace UnityEngine
{
    internal static class Crc32
    {
        private static readonly uint[] Table = MakeTable();

        /// <summary>Continues a running checksum; start with 0xFFFFFFFF and xor the result with it at the end.</summary>
        public static uint Update(uint crc, ReadOnlySpan<byte> bytes)
        {
            foreach (byte b in bytes)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
