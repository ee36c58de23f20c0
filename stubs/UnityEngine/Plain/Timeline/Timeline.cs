// Stand-in for the Timeline package: UnityEngine.Timeline (TimelineAsset, TrackAsset, TimelineClip, AudioPlayableAsset, AnimationTrack, ClipCaps, ITimelineClipAsset, the track attributes); a timeline keeps its tracks and clips and reports their bindings and duration; played, it makes each track's mixer with the clips' playables as inputs, and its root plays each clip (weight 1) while the time is in it and pauses it (weight 0) outside.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = Looping | Extrapolation | ClipIn | SpeedMultiplier | Blending,
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
            color = new Color(r, g, b);
        }

        public Color color { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass, bool allowAutoCreate = true)
        {
            inspectedType = clipClass;
            this.allowAutoCreate = allowAutoCreate;
        }

        public readonly Type inspectedType;
        public readonly bool allowAutoCreate;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }

        public readonly Type type;
    }

    public class TimelineClip
    {
        internal TimelineClip(TrackAsset parentTrack, Object asset)
        {
            this.parentTrack = parentTrack;
            this.asset = asset;
            IPlayableAsset playable = asset as IPlayableAsset;
            duration = playable != null && !double.IsInfinity(playable.duration) ? playable.duration : 5.0;
        }

        public Object asset { get; set; }
        public TrackAsset parentTrack { get; }
        public string displayName { get; set; } = "";
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => clips.ToArray();

        /// <summary>Adds a clip holding a new T, starting where the last clip ends.</summary>
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            T asset = ScriptableObject.CreateInstance<T>();
            TimelineClip clip = new TimelineClip(this, asset) { start = duration, displayName = typeof(T).Name };
            clips.Add(clip);
            return clip;
        }

        /// <summary>The end of the last clip; 0 for an empty track.</summary>
        public override double duration => clips.Select(c => c.end).DefaultIfEmpty(0.0).Max();

        /// <summary>This track's one output, bound to what its TrackBindingType names.</summary>
        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                TrackBindingTypeAttribute binding = (TrackBindingTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TrackBindingTypeAttribute));
                yield return new PlayableBinding { streamName = name, sourceObject = this, outputTargetType = binding?.type };
            }
        }

        /// <summary>A mixer with one input per clip.</summary>
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return Playable.Create(graph, inputCount);
        }

        /// <summary>The track's mixer with each clip's playable (as long as the clip, paused until the time enters it) on the clip's input; a clip without a playable leaves its input empty.</summary>
        internal Playable CreateMixer(PlayableGraph graph, GameObject owner, TimelinePlayable timeline)
        {
            Playable mixer = CreateTrackMixer(graph, owner, clips.Count);
            for (int i = 0; i < clips.Count; i++)
            {
                Playable playable = clips[i].asset is IPlayableAsset asset ? asset.CreatePlayable(graph, owner) : Playable.Null;
                if (playable.IsValid())
                {
                    playable.SetDuration(clips[i].duration);
                    playable.GetHandle().node.paused = true;
                    mixer.ConnectInput(i, playable, 0);
                    timeline.clips.Add((clips[i], mixer, i));
                }
            }
            return mixer;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Null;
        }
    }

    [TrackBindingType(typeof(Animator))]
    public class AnimationTrack : TrackAsset
    {
    }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public T CreateTrack<T>(string name) where T : TrackAsset
        {
            T track = ScriptableObject.CreateInstance<T>();
            track.name = name;
            tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks.ToArray();

        /// <summary>The end of the last clip on any track.</summary>
        public override double duration => tracks.Select(t => t.duration).DefaultIfEmpty(0.0).Max();

        public override IEnumerable<PlayableBinding> outputs => tracks.SelectMany(t => t.outputs).ToArray();

        /// <summary>The root: as long as the timeline, with each output track's mixer as an input, in the order of the outputs.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ScriptPlayable<TimelinePlayable> root = ScriptPlayable<TimelinePlayable>.Create(graph, tracks.Count);
            for (int i = 0; i < tracks.Count; i++)
            {
                root.ConnectInput(i, tracks[i].CreateMixer(graph, owner, root.GetBehaviour()), 0, 1f);
            }
            root.SetDuration(duration);
            return root;
        }
    }

    /// <summary>A timeline root's behaviour: at each frame, the clips the root's time has left are paused with weight 0, then those it is in play with weight 1 at their own time.</summary>
    internal sealed class TimelinePlayable : PlayableBehaviour
    {
        public readonly List<(TimelineClip clip, Playable mixer, int input)> clips = new List<(TimelineClip, Playable, int)>();

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            double time = playable.GetTime();
            // Leaving first, so a clip can hand over to the next one on the same frame.
            Update(playable, info, time, false);
            Update(playable, info, time, true);
        }

        private void Update(Playable root, FrameData info, double time, bool inside)
        {
            foreach ((TimelineClip clip, Playable mixer, int input) in clips)
            {
                // A behaviour may stop the director, which destroys the graph.
                if (!root.IsValid() || (time >= clip.start && time < clip.end) != inside)
                {
                    continue;
                }
                mixer.SetInputWeight(input, inside ? 1f : 0f);
                Playable playable = mixer.GetInput(input);
                if (inside)
                {
                    playable.SetTime(time - clip.start);
                }
                playable.GetHandle().node.SetPaused(!inside, info);
            }
        }
    }

    public class AudioPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public ClipCaps clipCaps => ClipCaps.ClipIn | ClipCaps.SpeedMultiplier | ClipCaps.Blending | (loop ? ClipCaps.Looping : ClipCaps.None);

        /// <summary>The clip's length; the default without a clip.</summary>
        public override double duration => clip != null ? clip.length : base.duration;

        /// <summary>A plain playable as long as the clip; no sound is played.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            Playable playable = Playable.Create(graph);
            playable.SetDuration(duration);
            return playable;
        }
    }
}
