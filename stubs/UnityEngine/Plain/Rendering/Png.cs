// Stand-in for the Unity engine: the PNG reading and writing behind Texture2D.EncodeToPNG and LoadImage (8-bit images, not interlaced).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Encode writes the signature, an IHDR, one IDAT holding the zlib-deflated rows, each row led
    /// by filter byte 0, and an empty IEND, each chunk framed by WriteChunk with its length, type
    /// and CRC. TryDecode walks the chunks up to IEND, keeps the header fields, palette, tRNS and
    /// the joined IDAT bodies, then inflates the data row by row. Unfilter rebuilds each row from
    /// the row above it, and the raw gray, RGB, palette, gray-alpha or RGBA pixels are then widened
    /// to RGBA. Malformed chunks, unsupported formats and bad compressed data give false instead of
    /// throwing.
    /// </summary>
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Writes rows top to bottom; channels is 3 (RGB) or 4 (RGBA), rows packed with no padding.</summary>
        public static byte[] Encode(int width, int height, int channels, byte[] topDownPixels)
        {
            using MemoryStream output = new MemoryStream();
            output.Write(Signature, 0, Signature.Length);

            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = (byte)(channels == 4 ? 6 : 2);
            WriteChunk(output, "IHDR", header);

            using (MemoryStream compressed = new MemoryStream())
            {
                using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
                {
                    int stride = width * channels;
                    for (int y = 0; y < height; y++)
                    {
                        zlib.WriteByte(0);
                        zlib.Write(topDownPixels, y * stride, stride);
                    }
                }
                WriteChunk(output, "IDAT", compressed.ToArray());
            }
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        /// <summary>Reads an 8-bit PNG into RGBA rows, top to bottom; false when the data is no PNG this reader handles.</summary>
        public static bool TryDecode(byte[] data, out int width, out int height, out byte[] topDownRgba)
        {
            width = 0;
            height = 0;
            topDownRgba = null;
            if (data == null || data.Length < Signature.Length || !data.AsSpan(0, Signature.Length).SequenceEqual(Signature))
            {
                return false;
            }

            int colorType = -1;
            byte[] palette = null;
            byte[] paletteAlpha = null;
            MemoryStream imageData = new MemoryStream();
            int position = Signature.Length;
            while (position + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, position);
                string type = Encoding.ASCII.GetString(data, position + 4, 4);
                int start = position + 8;
                if (length < 0 || start + length > data.Length)
                {
                    return false;
                }
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadBigEndian(data, start);
                        height = (int)ReadBigEndian(data, start + 4);
                        colorType = data[start + 9];
                        // Only 8 bits per channel and no interlacing.
                        if (data[start + 8] != 8 || data[start + 12] != 0)
                        {
                            return false;
                        }
                        break;
                    case "PLTE":
                        palette = data.AsSpan(start, length).ToArray();
                        break;
                    case "tRNS":
                        paletteAlpha = data.AsSpan(start, length).ToArray();
                        break;
                    case "IDAT":
                        imageData.Write(data, start, length);
                        break;
                }
                if (type == "IEND")
                {
                    break;
                }
                position = start + length + 4;
            }

            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || width <= 0 || height <= 0 || (colorType == 3 && palette == null))
            {
                return false;
            }

            int stride = width * channels;
            byte[] raw = new byte[stride * height];
            try
            {
                imageData.Position = 0;
                using ZLibStream zlib = new ZLibStream(imageData, CompressionMode.Decompress);
                byte[] previous = new byte[stride];
                byte[] row = new byte[stride];
                for (int y = 0; y < height; y++)
                {
                    int filter = zlib.ReadByte();
                    zlib.ReadExactly(row, 0, stride);
                    Unfilter(filter, row, previous, channels);
                    Buffer.BlockCopy(row, 0, raw, y * stride, stride);
                    (previous, row) = (row, previous);
                }
            }
            catch (Exception exception) when (exception is InvalidDataException || exception is EndOfStreamException || exception is ArgumentException)
            {
                return false;
            }

            topDownRgba = new byte[width * height * 4];
            for (int i = 0; i < width * height; i++)
            {
                int o = i * 4;
                int s = i * channels;
                switch (colorType)
                {
                    case 0:
                        topDownRgba[o] = topDownRgba[o + 1] = topDownRgba[o + 2] = raw[s];
                        topDownRgba[o + 3] = 255;
                        break;
                    case 2:
                        Buffer.BlockCopy(raw, s, topDownRgba, o, 3);
                        topDownRgba[o + 3] = 255;
                        break;
                    case 3:
                        int entry = raw[s];
                        if (entry * 3 + 2 >= palette.Length)
                        {
                            return false;
                        }
                        Buffer.BlockCopy(palette, entry * 3, topDownRgba, o, 3);
                        topDownRgba[o + 3] = paletteAlpha != null && entry < paletteAlpha.Length ? paletteAlpha[entry] : (byte)255;
                        break;
                    case 4:
                        topDownRgba[o] = topDownRgba[o + 1] = topDownRgba[o + 2] = raw[s];
                        topDownRgba[o + 3] = raw[s + 1];
                        break;
                    default:
                        Buffer.BlockCopy(raw, s, topDownRgba, o, 4);
                        break;
                }
            }
            return true;
        }

        private static void Unfilter(int filter, byte[] row, byte[] previous, int bytesPerPixel)
        {
            for (int i = 0; i < row.Length; i++)
            {
                int left = i >= bytesPerPixel ? row[i - bytesPerPixel] : 0;
                int up = previous[i];
                int upLeft = i >= bytesPerPixel ? previous[i - bytesPerPixel] : 0;
                int predictor = filter switch
                {
                    0 => 0,
                    1 => left,
                    2 => up,
                    3 => (left + up) / 2,
                    4 => Paeth(left, up, upLeft),
                    _ => throw new InvalidDataException("Unknown PNG filter " + filter),
                };
                row[i] = (byte)(row[i] + predictor);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream output, string type, byte[] body)
        {
            byte[] header = new byte[8];
            WriteBigEndian(header, 0, (uint)body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, header, 4);
            output.Write(header, 0, 8);
            output.Write(body, 0, body.Length);

            uint crc = 0xFFFFFFFFu;
            crc = Crc32.Update(crc, header.AsSpan(4, 4));
            crc = Crc32.Update(crc, body);
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            output.Write(crcBytes, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadBigEndian(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        }
    }
}
