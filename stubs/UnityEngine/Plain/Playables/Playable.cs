// Stand-in for the Unity engine: UnityEngine.Playables graphs (Playable, ScriptPlayable<T>, PlayableGraph, PlayableBehaviour, FrameData, PlayableExtensions); plain: a graph holds its playables, inputs, weights, times and speeds, and nothing evaluates it.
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

        public void Destroy()
        {
            if (data != null)
            {
                data.destroyed = true;
            }
        }

        public IExposedPropertyTable GetResolver() => data?.resolver;

        public void SetResolver(IExposedPropertyTable resolver) => data.resolver = resolver;

        public int GetRootPlayableCount() => data != null ? data.roots.Count : 0;

        /// <summary>Playable.Null when there is no such root.</summary>
        public Playable GetRootPlayable(int index)
        {
            return data != null && index >= 0 && index < data.roots.Count ? data.roots[index] : Playable.Null;
        }

        internal void AddRoot(Playable playable) => data.roots.Add(playable);

        internal PlayableHandle AddNode(object behaviour, int inputCount)
        {
            if (!IsValid())
            {
                throw new ArgumentException("The graph is not valid.");
            }
            PlayableHandle.Node node = new PlayableHandle.Node { graph = this, behaviour = behaviour };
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
            public IExposedPropertyTable resolver;
            public readonly List<Playable> roots = new List<Playable>();
        }
    }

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

    /// <summary>The callbacks a graph's evaluation would make; nothing evaluates graphs here.</summary>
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
