// Stand-in for the Unity engine: UnityEngine.Playables graphs (Playable, ScriptPlayable<T>, PlayableGraph, PlayableBehaviour, FrameData, PlayableExtensions); a graph holds its playables, inputs, weights, times and speeds, and as its director starts, evaluates, stops and destroys it, it calls its behaviours (OnGraphStart, OnBehaviourPlay, PrepareFrame, ProcessFrame, OnBehaviourPause, OnGraphStop, OnPlayableDestroy).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Playables
{
    /// <summary>One node of a graph: what a Playable struct points at.</summary>
    public struct PlayableHandle
    {
        internal PlayableHandle(Node node)
        {
            this.node = node;
        }

        internal readonly Node node;

        public bool IsValid() => node != null && node.graph.IsValid();

        internal sealed class Node
        {
            public PlayableGraph graph;
            public object behaviour;
            public readonly List<Playable> inputs = new List<Playable>();
            public readonly List<float> inputWeights = new List<float>();
            public double time;
            public double duration = double.PositiveInfinity;
            public double speed = 1.0;
            // A playable plays unless paused (a timeline pauses the clips its time is not in).
            public bool paused;

            public Playable Playable => new Playable(new PlayableHandle(this));

            public IPlayableBehaviour Behaviour => behaviour as IPlayableBehaviour;

            /// <summary>Plays or pauses the playable; in a started graph its behaviour hears of it.</summary>
            public void SetPaused(bool value, FrameData info)
            {
                if (paused == value)
                {
                    return;
                }
                paused = value;
                if (graph.IsStarted)
                {
                    if (value)
                    {
                        Behaviour?.OnBehaviourPause(Playable, info);
                    }
                    else
                    {
                        Behaviour?.OnBehaviourPlay(Playable, info);
                    }
                }
            }
        }
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        private readonly PlayableHandle handle;

        internal Playable(PlayableHandle handle)
        {
            this.handle = handle;
        }

        public static Playable Null => default;

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new Playable(graph.AddNode(null, inputCount));
        }

        public PlayableHandle GetHandle() => handle;

        public bool Equals(Playable other) => handle.node == other.handle.node;

        public override bool Equals(object obj) => obj is Playable other && Equals(other);

        public override int GetHashCode() => handle.node != null ? handle.node.GetHashCode() : 0;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly PlayableHandle handle;

        private ScriptPlayable(PlayableHandle handle)
        {
            this.handle = handle;
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return Create(graph, new T(), inputCount, false);
        }

        /// <summary>The behaviour is a copy of the template, as the engine copies it.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            return Create(graph, template, inputCount, true);
        }

        private static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount, bool copy)
        {
            T behaviour = template == null ? new T() : copy ? (T)CloneMethod.Invoke(template, null) : template;
            ScriptPlayable<T> playable = new ScriptPlayable<T>(graph.AddNode(behaviour, inputCount));
            behaviour.OnPlayableCreate(playable);
            return playable;
        }

        public PlayableHandle GetHandle() => handle;

        public T GetBehaviour() => handle.node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.handle);

        /// <summary>Fails, as the engine does, when the playable's behaviour is not a T.</summary>
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            PlayableHandle handle = playable.GetHandle();
            if (handle.node != null && !(handle.node.behaviour is T))
            {
                throw new InvalidCastException("Incompatible handle: cannot cast to ScriptPlayable<" + typeof(T).Name + ">.");
            }
            return new ScriptPlayable<T>(handle);
        }
    }

    public struct PlayableGraph
    {
        private readonly GraphData data;

        private PlayableGraph(GraphData data)
        {
            this.data = data;
        }

        public static PlayableGraph Create(string name = null)
        {
            return new PlayableGraph(new GraphData { name = name });
        }

        /// <summary>A graph is valid from Create until Destroy.</summary>
        public bool IsValid() => data != null && !data.destroyed;

        /// <summary>Stops the graph (its behaviours hear of it while it is still valid), then OnPlayableDestroy to every behaviour.</summary>
        public void Destroy()
        {
            Stop();
            if (!IsValid())
            {
                return;
            }
            data.destroyed = true;
            foreach (PlayableHandle.Node node in data.nodes.ToArray())
            {
                node.Behaviour?.OnPlayableDestroy(node.Playable);
            }
        }

        public IExposedPropertyTable GetResolver() => data?.resolver;

        public void SetResolver(IExposedPropertyTable resolver) => data.resolver = resolver;

        /// <summary>
        /// Only playables passed to AddRoot count as roots in this stub. Unity counts every
        /// playable of the graph that has no connected output.
        /// </summary>
        public int GetRootPlayableCount() => data != null ? data.roots.Count : 0;

        /// <summary>Playable.Null when there is no such root.</summary>
        public Playable GetRootPlayable(int index)
        {
            return data != null && index >= 0 && index < data.roots.Count ? data.roots[index] : Playable.Null;
        }

        internal void AddRoot(Playable playable) => data.roots.Add(playable);

        internal bool IsStarted => IsValid() && data.started;

        /// <summary>Starts the graph: OnGraphStart to every behaviour, then OnBehaviourPlay to those of the playables not paused.</summary>
        internal void Play()
        {
            if (!IsValid() || data.started)
            {
                return;
            }
            data.started = true;
            PlayableHandle.Node[] nodes = data.nodes.ToArray();
            foreach (PlayableHandle.Node node in nodes)
            {
                node.Behaviour?.OnGraphStart(node.Playable);
            }
            foreach (PlayableHandle.Node node in nodes)
            {
                if (!node.paused)
                {
                    node.Behaviour?.OnBehaviourPlay(node.Playable, default);
                }
            }
        }

        /// <summary>Stops the graph: OnBehaviourPause to the behaviours of the playables not paused, then OnGraphStop to every behaviour.</summary>
        internal void Stop()
        {
            if (!IsStarted)
            {
                return;
            }
            data.started = false;
            PlayableHandle.Node[] nodes = data.nodes.ToArray();
            foreach (PlayableHandle.Node node in nodes)
            {
                if (!node.paused)
                {
                    node.Behaviour?.OnBehaviourPause(node.Playable, default);
                }
            }
            foreach (PlayableHandle.Node node in nodes)
            {
                node.Behaviour?.OnGraphStop(node.Playable);
            }
        }

        /// <summary>
        /// One evaluation (the graph starts first if it has not): PrepareFrame goes down from the first root through the
        /// playables that play, then ProcessFrame runs on each of them, inputs before the playable, with the player data
        /// of the root's input it is under (the root itself gets none). A nested call while evaluating does nothing.
        /// </summary>
        internal void Evaluate(float deltaTime, Func<int, object> playerData)
        {
            // Evaluating here leaves every playable's time unchanged and ignores its speed and
            // duration. In Unity, evaluating advances the time of each playing playable by
            // deltaTime times its speed.
            if (!IsValid() || data.evaluating || data.roots.Count == 0)
            {
                return;
            }
            data.evaluating = true;
            try
            {
                Play();
                Playable root = data.roots[0];
                FrameData info = new FrameData { deltaTime = deltaTime, weight = 1f };
                Prepare(root, info);
                PlayableHandle.Node node = root.GetHandle().node;
                for (int i = 0; i < node.inputs.Count; i++)
                {
                    Process(node.inputs[i], InputFrame(info, node, i), playerData(i));
                }
                if (!node.paused && IsValid())
                {
                    node.Behaviour?.ProcessFrame(root, info, null);
                }
            }
            finally
            {
                data.evaluating = false;
            }
        }

        private static void Prepare(Playable playable, FrameData info)
        {
            PlayableHandle.Node node = playable.GetHandle().node;
            if (node == null || node.paused || !node.graph.IsValid())
            {
                return;
            }
            node.Behaviour?.PrepareFrame(playable, info);
            for (int i = 0; i < node.inputs.Count; i++)
            {
                Prepare(node.inputs[i], InputFrame(info, node, i));
            }
        }

        private static void Process(Playable playable, FrameData info, object playerData)
        {
            PlayableHandle.Node node = playable.GetHandle().node;
            if (node == null || node.paused || !node.graph.IsValid())
            {
                return;
            }
            for (int i = 0; i < node.inputs.Count; i++)
            {
                Process(node.inputs[i], InputFrame(info, node, i), playerData);
            }
            node.Behaviour?.ProcessFrame(playable, info, playerData);
        }

        /// <summary>The frame as an input of the node gets it: with the input's weight.</summary>
        private static FrameData InputFrame(FrameData info, PlayableHandle.Node node, int input)
        {
            return new FrameData { deltaTime = info.deltaTime, weight = node.inputWeights[input] };
        }

        internal PlayableHandle AddNode(object behaviour, int inputCount)
        {
            if (!IsValid())
            {
                throw new ArgumentException("The graph is not valid.");
            }
            PlayableHandle.Node node = new PlayableHandle.Node { graph = this, behaviour = behaviour };
            data.nodes.Add(node);
            for (int i = 0; i < inputCount; i++)
            {
                node.inputs.Add(Playable.Null);
                node.inputWeights.Add(0f);
            }
            return new PlayableHandle(node);
        }

        private sealed class GraphData
        {
            public string name;
            public bool destroyed;
            public bool started;
            public bool evaluating;
            public IExposedPropertyTable resolver;
            public readonly List<Playable> roots = new List<Playable>();
            public readonly List<PlayableHandle.Node> nodes = new List<PlayableHandle.Node>();
        }
    }

    /// <summary>
    /// Only deltaTime and weight are carried. Unity's FrameData has more members, such as frameId
    /// and effectiveWeight.
    /// </summary>
    public struct FrameData
    {
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    /// <summary>The callbacks a graph makes as its director starts, evaluates, stops and destroys it.</summary>
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public static class PlayableExtensions
    {
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();

        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable => Node(playable).graph;

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable).inputs.Count;

        public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable => Node(playable).inputs[inputIndex];

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable => Node(playable).inputWeights[inputIndex];

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable => Node(playable).inputWeights[inputIndex] = weight;

        /// <summary>Connects the source playable to this playable's input, with its weight.</summary>
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f) where U : struct, IPlayable where V : struct, IPlayable
        {
            // The stub ignores sourceOutputIndex because it tracks no outputs. In Unity, that
            // index selects which output port of the source is connected.
            PlayableHandle.Node node = Node(playable);
            node.inputs[inputIndex] = new Playable(sourcePlayable.GetHandle());
            node.inputWeights[inputIndex] = weight;
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable).time;

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).time = value;

        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => Node(playable).duration;

        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).duration = value;

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable => Node(playable).speed;

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).speed = value;

        private static PlayableHandle.Node Node<U>(U playable) where U : struct, IPlayable
        {
            PlayableHandle handle = playable.GetHandle();
            if (!handle.IsValid())
            {
                throw new InvalidOperationException("This playable is not valid: it is Null or its graph was destroyed.");
            }
            return handle.node;
        }
    }
}
