// Stand-in for the Unity engine: AudioClip, AudioType and AudioDataLoadState; plain: a clip keeps its length and format, its sound is silence.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20,
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>Seconds: samples over frequency.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create needs a length, channels and frequency above zero.");
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        /// <summary>There is no sound data to read, so loading finishes at once.</summary>
        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            loadState = AudioDataLoadState.Unloaded;
            return true;
        }

        /// <summary>Fills the buffer with silence.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Clear(data, 0, data.Length);
            return true;
        }
    }
}
