// Stand-in for the Unity engine: UnityEngine.Playables PlayableDirector, PlayableAsset, PlayableBinding, ExposedReference<T>, IExposedPropertyTable and their enums; the director keeps its asset, bindings and references; its time runs on Time while playing, and it evaluates its graph at that time each frame (and on Evaluate), each output with its binding as player data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A name used as a key of exposed references.</summary>
    public struct PropertyName : IEquatable<PropertyName>
    {
        private readonly string name;

        public PropertyName(string name)
        {
            this.name = name ?? "";
        }

        public bool Equals(PropertyName other) => (name ?? "") == (other.name ?? "");

        public override bool Equals(object obj) => obj is PropertyName other && Equals(other);

        public override int GetHashCode() => (name ?? "").GetHashCode();

        public override string ToString() => name ?? "";

        public static implicit operator PropertyName(string name) => new PropertyName(name);
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        /// <summary>The resolver's object for the name, else the default value.</summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid)
                {
                    return value as T;
                }
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2,
    }

    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3,
    }

    public struct PlayableBinding
    {
        public const double DefaultDuration = double.PositiveInfinity;

        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; set; }
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration => PlayableBinding.DefaultDuration;

        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];

        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable, ITimeDriven
    {
        // Bindings and exposed references are kept as parallel lists, so a clone gets its own, re-pointed.
        private readonly List<Object> bindingKeys = new List<Object>();
        private readonly List<Object> bindingValues = new List<Object>();
        private readonly List<PropertyName> referenceNames = new List<PropertyName>();
        private readonly List<Object> referenceValues = new List<Object>();
        // Playback is runtime state, not serialized: a clone starts stopped.
        [NonSerialized]
        private double timeValue;
        [NonSerialized]
        private PlayState stateValue = PlayState.Paused;
        [NonSerialized]
        private float lastClock = float.NaN;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double initialTime { get; set; }

        /// <summary>Built by Play or Evaluate, destroyed by Stop; its root playable (the asset's, its exposed references resolved by this director) has its speed scale the director's time.</summary>
        [field: NonSerialized]
        public PlayableGraph playableGraph { get; private set; }

        /// <summary>The asset's duration; 0 without an asset.</summary>
        public double duration => playableAsset != null ? playableAsset.duration : 0.0;

        public PlayState state
        {
            get
            {
                Advance();
                return stateValue;
            }
        }

        public double time
        {
            get
            {
                Advance();
                return timeValue;
            }
            set
            {
                Advance();
                timeValue = value;
            }
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        public void Play()
        {
            Advance();
            BuildGraph();
            if (stateValue == PlayState.Playing)
            {
                return;
            }
            stateValue = PlayState.Playing;
            lastClock = Clock();
            TimeDriven.Add(this);
            playableGraph.Play();
            played?.Invoke(this);
        }

        /// <summary>Holds the time and stops the graph (its playing behaviours pause) until Resume or Play.</summary>
        public void Pause()
        {
            Advance();
            BuildGraph();
            stateValue = PlayState.Paused;
            playableGraph.Stop();
            paused?.Invoke(this);
        }

        public void Resume()
        {
            Advance();
            if (stateValue != PlayState.Playing && playableGraph.IsValid())
            {
                stateValue = PlayState.Playing;
                lastClock = Clock();
                TimeDriven.Add(this);
                playableGraph.Play();
                played?.Invoke(this);
            }
        }

        /// <summary>Stops, goes back to the initial time and destroys the graph, whose behaviours hear of the stop while it is still this director's.</summary>
        public void Stop()
        {
            bool wasBuilt = playableGraph.IsValid();
            stateValue = PlayState.Paused;
            timeValue = initialTime;
            playableGraph.Destroy();
            playableGraph = default;
            if (wasBuilt)
            {
                stopped?.Invoke(this);
            }
        }

        /// <summary>Builds the graph if needed and evaluates it at the director's time.</summary>
        public void Evaluate()
        {
            Advance();
            BuildGraph();
            EvaluateGraph();
        }

        public void RebuildGraph()
        {
            playableGraph.Destroy();
            playableGraph = default;
            BuildGraph();
        }

        public void SetGenericBinding(Object key, Object value) => Set(bindingKeys, bindingValues, key, value);

        public Object GetGenericBinding(Object key)
        {
            int index = bindingKeys.IndexOf(key);
            return index >= 0 ? bindingValues[index] : null;
        }

        public void SetReferenceValue(PropertyName id, Object value) => Set(referenceNames, referenceValues, id, value);

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            int index = referenceNames.IndexOf(id);
            idValid = index >= 0;
            return idValid ? referenceValues[index] : null;
        }

        public void ClearReferenceValue(PropertyName id)
        {
            int index = referenceNames.IndexOf(id);
            if (index >= 0)
            {
                referenceNames.RemoveAt(index);
                referenceValues.RemoveAt(index);
            }
        }

        private static void Set<TKey>(List<TKey> keys, List<Object> values, TKey key, Object value)
        {
            int index = keys.IndexOf(key);
            if (index >= 0)
            {
                values[index] = value;
            }
            else
            {
                keys.Add(key);
                values.Add(value);
            }
        }

        /// <summary>Once a frame: the time moves on and, unless updated by hand, a playing director evaluates its graph.</summary>
        bool ITimeDriven.AdvanceToNow()
        {
            Advance();
            if (stateValue == PlayState.Playing && timeUpdateMode != DirectorUpdateMode.Manual)
            {
                EvaluateGraph();
            }
            return stateValue == PlayState.Playing;
        }

        private void BuildGraph()
        {
            if (playableGraph.IsValid())
            {
                return;
            }
            PlayableGraph graph = PlayableGraph.Create(name);
            graph.SetResolver(this);
            Playable root = playableAsset != null ? playableAsset.CreatePlayable(graph, gameObject) : Playable.Null;
            if (!root.IsValid())
            {
                root = Playable.Create(graph);
            }
            root.SetDuration(duration);
            graph.AddRoot(root);
            playableGraph = graph;
        }

        /// <summary>The root's time is set to the director's; the root's input i plays to the binding of the asset's output i.</summary>
        private void EvaluateGraph()
        {
            if (!playableGraph.IsValid())
            {
                return;
            }
            PlayableBinding[] outputs = playableAsset != null ? playableAsset.outputs.ToArray() : new PlayableBinding[0];
            Playable root = playableGraph.GetRootPlayable(0);
            float moved = (float)(timeValue - root.GetTime());
            root.SetTime(timeValue);
            playableGraph.Evaluate(moved, i => i < outputs.Length ? GetGenericBinding(outputs[i].sourceObject) : null);
        }

        private float Clock()
        {
            return timeUpdateMode == DirectorUpdateMode.UnscaledGameTime || timeUpdateMode == DirectorUpdateMode.DSPClock ? Time.unscaledTime : Time.time;
        }

        /// <summary>Moves the time on by the clock time passed since the last look, times the root playable's speed, and applies the wrap mode at the end.</summary>
        private void Advance()
        {
            float now = Clock();
            float since = float.IsNaN(lastClock) ? now : lastClock;
            lastClock = now;
            if (stateValue != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual || !playableGraph.IsValid())
            {
                return;
            }
            Playable root = playableGraph.GetRootPlayable(0);
            timeValue += (now - since) * root.GetSpeed();
            double end = duration;
            if (timeValue < end)
            {
                return;
            }
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop:
                    timeValue = end > 0.0 ? timeValue % end : 0.0;
                    break;
                case DirectorWrapMode.Hold:
                    timeValue = end;
                    break;
                default:
                    Stop();
                    break;
            }
        }
    }
}
