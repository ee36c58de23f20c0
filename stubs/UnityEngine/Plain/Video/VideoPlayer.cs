// Stand-in for the Unity engine: UnityEngine.Video VideoPlayer and VideoClip; plain: the player's time runs on Time while playing and it reports its frame and loop point, nothing is decoded or shown.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public ulong frameCount { get; set; }
        public double frameRate { get; set; }

        /// <summary>Seconds: frames over frame rate.</summary>
        public double length => frameRate > 0.0 ? frameCount / frameRate : 0.0;
    }

    public class VideoPlayer : Behaviour, ITimeDriven
    {
        public delegate void EventHandler(VideoPlayer source);

        // Video seconds played up to sinceTime; sinceTime is NaN while not playing.
        // Runtime state, not serialized: a clone starts stopped.
        [NonSerialized]
        private double playedTime;
        [NonSerialized]
        private float sinceTime = float.NaN;
        [NonSerialized]
        private bool prepared;

        /// <summary>Raised when the time reaches the clip's end.</summary>
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                Advance();
                return !float.IsNaN(sinceTime);
            }
        }

        public bool isPaused => prepared && !isPlaying;

        public double frameRate => clip != null ? clip.frameRate : 0.0;
        public ulong frameCount => clip != null ? clip.frameCount : 0UL;

        /// <summary>Seconds into the video.</summary>
        public double time
        {
            get
            {
                Advance();
                return playedTime;
            }
            set
            {
                Advance();
                playedTime = Math.Max(0.0, value);
            }
        }

        /// <summary>The frame shown at the current time; -1 before the video is prepared.</summary>
        public long frame
        {
            get => prepared ? (long)(time * frameRate) : -1L;
            set => time = frameRate > 0.0 ? value / frameRate : 0.0;
        }

        /// <summary>Starts or resumes from the current time.</summary>
        public void Play()
        {
            Advance();
            prepared = true;
            if (float.IsNaN(sinceTime))
            {
                sinceTime = Time.time;
                TimeDriven.Add(this);
            }
        }

        public void Pause()
        {
            Advance();
            prepared = true;
            sinceTime = float.NaN;
        }

        /// <summary>Stops and goes back to the start.</summary>
        public void Stop()
        {
            sinceTime = float.NaN;
            playedTime = 0.0;
            prepared = false;
        }

        bool ITimeDriven.AdvanceToNow()
        {
            Advance();
            return !float.IsNaN(sinceTime);
        }

        /// <summary>Moves the time on by what has passed since the last look; at the end it loops or stops, raising loopPointReached.</summary>
        private void Advance()
        {
            if (float.IsNaN(sinceTime))
            {
                return;
            }
            float now = Time.time;
            playedTime += now - sinceTime;
            sinceTime = now;
            double length = clip != null ? clip.length : 0.0;
            if (length <= 0.0 || playedTime < length)
            {
                return;
            }
            if (isLooping)
            {
                playedTime %= length;
            }
            else
            {
                playedTime = length;
                sinceTime = float.NaN;
            }
            loopPointReached?.Invoke(this);
        }
    }
}
