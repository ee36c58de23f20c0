// Stand-in for the Unity engine: AudioSource, AudioListener, AudioReverbZone and the audio enums; plain: settings are kept and playback time runs on Time, nothing is heard.
using System;

namespace UnityEngine
{
    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5,
    }

    public class AudioSource : Behaviour
    {
        private AudioClip clipValue;
        // Clip seconds played up to sinceTime; sinceTime is NaN while stopped, and later than now while a delayed start waits.
        // Playback is runtime state, not serialized: a clone starts stopped.
        [NonSerialized]
        private float playedTime;
        [NonSerialized]
        private float sinceTime = float.NaN;
        [NonSerialized]
        private bool paused;
        private float pitchValue = 1f;
        [NonSerialized]
        private float oneShotsEnd = float.NegativeInfinity;

        /// <summary>Changing the clip stops the source, as the engine does.</summary>
        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (value != clipValue)
                {
                    StopClip();
                }
                clipValue = value;
            }
        }

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float dopplerLevel { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>A new pitch speeds up or slows down the clip from now on.</summary>
        public float pitch
        {
            get => pitchValue;
            set
            {
                Rebase();
                pitchValue = value;
            }
        }

        /// <summary>True, unless paused or the clip's data is unloaded, until the clip has run its length (for ever when looping; also while a delayed start waits), and while a one-shot lasts.</summary>
        public bool isPlaying
        {
            get
            {
                if (Time.time < oneShotsEnd)
                {
                    return true;
                }
                if (float.IsNaN(sinceTime) || paused || clipValue == null || clipValue.loadState != AudioDataLoadState.Loaded)
                {
                    return false;
                }
                return loop || ElapsedClipTime() < clipValue.length;
            }
        }

        /// <summary>Playback position in the clip in seconds.</summary>
        public float time
        {
            get
            {
                if (float.IsNaN(sinceTime) || clipValue == null || clipValue.length <= 0f)
                {
                    return 0f;
                }
                float elapsed = ElapsedClipTime();
                return loop ? elapsed % clipValue.length : Math.Min(elapsed, clipValue.length);
            }
            set
            {
                playedTime = value;
                if (!float.IsNaN(sinceTime))
                {
                    sinceTime = Time.time;
                }
            }
        }

        /// <summary>Playback position in samples of the clip.</summary>
        public int timeSamples
        {
            get => clipValue != null ? (int)(time * clipValue.frequency) : 0;
            set => time = clipValue != null && clipValue.frequency > 0 ? (float)value / clipValue.frequency : 0f;
        }

        /// <summary>Starts the clip from the beginning, or resumes it when paused.</summary>
        public void Play()
        {
            if (paused && !float.IsNaN(sinceTime))
            {
                UnPause();
                return;
            }
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            playedTime = 0f;
            sinceTime = Time.time + Math.Max(0f, delay);
            paused = false;
        }

        /// <summary>Plays the clip over whatever is playing, without changing the source's clip.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null && pitchValue > 0f)
            {
                oneShotsEnd = Math.Max(oneShotsEnd, Time.time + clip.length / pitchValue);
            }
        }

        public void Stop()
        {
            StopClip();
            oneShotsEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!paused)
            {
                Rebase();
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                if (!float.IsNaN(sinceTime))
                {
                    sinceTime = Time.time;
                }
            }
        }

        /// <summary>Nothing is heard: the spectrum is silence.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }

        private float ElapsedClipTime()
        {
            if (paused)
            {
                return playedTime;
            }
            return playedTime + Math.Max(0f, Time.time - sinceTime) * pitchValue;
        }

        /// <summary>Folds the time played so far into playedTime, so a change applies from now on.</summary>
        private void Rebase()
        {
            if (!float.IsNaN(sinceTime) && !paused && Time.time >= sinceTime)
            {
                playedTime = ElapsedClipTime();
                sinceTime = Time.time;
            }
        }

        private void StopClip()
        {
            sinceTime = float.NaN;
            playedTime = 0f;
            paused = false;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioReverbZone : Behaviour
    {
        public float minDistance { get; set; } = 10f;
        public float maxDistance { get; set; } = 15f;
    }
}
