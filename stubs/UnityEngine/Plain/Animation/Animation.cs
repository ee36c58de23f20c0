// Stand-in for the Unity engine: the legacy Animation component, AnimationState, AnimationClip, AnimationEvent and RuntimeAnimatorController; plain: clips, states and their times are kept, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
        public string stringParameter { get; set; } = "";
        public Object objectReferenceParameter { get; set; }
    }

    /// <summary>What an Animator runs; the engine builds it from an editor asset, here the host gives its clips and layer count.</summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public int layerCount { get; set; } = 1;
    }

    public sealed class AnimationState
    {
        // Time played up to sinceTime; sinceTime is NaN while the state is not playing.
        private float playedTime;
        private float sinceTime = float.NaN;
        private float speedValue = 1f;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; }
        /// <summary>A new speed applies from now on.</summary>
        public float speed
        {
            get => speedValue;
            set
            {
                if (!float.IsNaN(sinceTime))
                {
                    playedTime = time;
                    sinceTime = Time.time;
                }
                speedValue = value;
            }
        }
        public float length => clip != null ? clip.length : 0f;
        public WrapMode wrapMode { get; set; }

        /// <summary>Seconds since the state was played, scaled by its speed; 0 when it is not playing.</summary>
        public float time => float.IsNaN(sinceTime) ? 0f : playedTime + (Time.time - sinceTime) * speedValue;

        /// <summary>Playing until its clip's length has passed, or for ever when it loops.</summary>
        public bool isPlaying
        {
            get
            {
                if (float.IsNaN(sinceTime))
                {
                    return false;
                }
                WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Default;
                return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever || time < length;
            }
        }

        internal void Start()
        {
            playedTime = 0f;
            sinceTime = Time.time;
        }

        internal void Stop() => sinceTime = float.NaN;
    }

    public class Animation : Behaviour
    {
        private readonly List<AnimationState> states = new List<AnimationState>();

        /// <summary>The clip Play() plays.</summary>
        public AnimationClip clip { get; set; }

        public bool isPlaying => states.Exists(s => s.isPlaying);

        /// <summary>The state of the clip added under that name; null when there is none.</summary>
        public AnimationState this[string name] => states.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(clip, newName));
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        /// <summary>Stops the other states and starts this one from the beginning; false when no clip has that name.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState other in states)
            {
                other.Stop();
            }
            state.Start();
            return true;
        }

        /// <summary>No blending: the new state starts at once.</summary>
        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            Play(animation);
        }

        public void Stop()
        {
            foreach (AnimationState state in states)
            {
                state.Stop();
            }
        }
    }
}
