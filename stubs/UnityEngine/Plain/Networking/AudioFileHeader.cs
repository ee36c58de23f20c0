// Stand-in for the Unity engine: reading the length and format of a WAV or Ogg Vorbis file for a loaded AudioClip (the sound itself is not decoded).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    internal static class AudioFileHeader
    {
        public static bool TryRead(byte[] bytes, AudioType type, out int samples, out int channels, out int frequency)
        {
            samples = channels = frequency = 0;
            switch (type)
            {
                case AudioType.WAV:
                    return TryReadWav(bytes, out samples, out channels, out frequency);
                case AudioType.OGGVORBIS:
                    return TryReadOggVorbis(bytes, out samples, out channels, out frequency);
                // Other types, AIFF among them, give no length here, though Unity loads AIFF
                // clips.
                default:
                    return false;
            }
        }

        /// <summary>RIFF WAVE: the fmt chunk gives channels, rate and sample size, the data chunk's size the length.</summary>
        private static bool TryReadWav(byte[] b, out int samples, out int channels, out int frequency)
        {
            samples = channels = frequency = 0;
            if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE")
            {
                return false;
            }
            int bitsPerSample = 0;
            int position = 12;
            while (position + 8 <= b.Length)
            {
                string id = Tag(b, position);
                int size = BitConverter.ToInt32(b, position + 4);
                int body = position + 8;
                if (size < 0)
                {
                    return false;
                }
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, body + 2);
                    frequency = BitConverter.ToInt32(b, body + 4);
                    bitsPerSample = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    int frameBytes = channels * (bitsPerSample / 8);
                    if (frameBytes <= 0 || frequency <= 0)
                    {
                        return false;
                    }
                    samples = (int)(Math.Min((long)size, b.Length - body) / frameBytes);
                    return true;
                }
                position = body + size + (size & 1);
            }
            return false;
        }

        /// <summary>Ogg Vorbis: the identification header gives channels and rate, the last page's granule position the length.</summary>
        private static bool TryReadOggVorbis(byte[] b, out int samples, out int channels, out int frequency)
        {
            samples = channels = frequency = 0;
            if (b.Length < 58 || Tag(b, 0) != "OggS")
            {
                return false;
            }
            int segments = b[26];
            int packet = 27 + segments;
            if (packet + 16 > b.Length || b[packet] != 1 || Encoding.ASCII.GetString(b, packet + 1, 6) != "vorbis")
            {
                return false;
            }
            channels = b[packet + 11];
            frequency = BitConverter.ToInt32(b, packet + 12);
            for (int i = b.Length - 14; i >= 0; i--)
            {
                if (b[i] == 'O' && b[i + 1] == 'g' && b[i + 2] == 'g' && b[i + 3] == 'S')
                {
                    long granule = BitConverter.ToInt64(b, i + 6);
                    if (granule < 0 || granule > int.MaxValue)
                    {
                        return false;
                    }
                    samples = (int)granule;
                    return channels > 0 && frequency > 0;
                }
            }
            return false;
        }

        private static string Tag(byte[] b, int offset)
        {
            return Encoding.ASCII.GetString(b, offset, 4);
        }
    }
}
