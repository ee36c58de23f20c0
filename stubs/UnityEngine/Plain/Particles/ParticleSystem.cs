// Stand-in for the Unity engine: ParticleSystem with its modules and enums; plain: settings are kept and play time runs on Time, no particle is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemCustomData
    {
        Custom1 = 0,
        Custom2 = 1,
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        TwoColors = 2,
    }

    public class ParticleSystem : Component
    {
        private float duration = 5f;
        private bool looping = true;
        private float startLifetime = 5f;
        private float simulationSpeed = 1f;
        private MinMaxGradient startColor = new MinMaxGradient(Color.white);
        private float rateOverTime = 10f;
        // One colour per custom data stream, white until set.
        private MinMaxGradient[] customColors = { new MinMaxGradient(Color.white), new MinMaxGradient(Color.white) };

        // Play time up to sinceTime; sinceTime is NaN while not emitting. Runtime state, not serialized: a clone starts stopped.
        [NonSerialized]
        private float playedTime;
        [NonSerialized]
        private float sinceTime = float.NaN;
        [NonSerialized]
        private bool paused;
        [NonSerialized]
        private float particlesAliveUntil = float.NegativeInfinity;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public CustomDataModule customData => new CustomDataModule(this);

        /// <summary>Seconds of the system's cycle played, at its simulation speed.</summary>
        public float time
        {
            get
            {
                float elapsed = ElapsedTime();
                return looping && duration > 0f ? elapsed % duration : Math.Min(elapsed, duration);
            }
        }

        /// <summary>True from Play until Stop, or until the duration has passed when not looping.</summary>
        public bool isPlaying => !float.IsNaN(sinceTime) && !paused && (looping || ElapsedTime() < duration);
        public bool isPaused => paused;
        public bool isStopped => !isPlaying && !paused;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.PlaySelf();
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (!float.IsNaN(system.sinceTime) && !system.paused)
                {
                    system.playedTime = system.ElapsedTime();
                    system.paused = true;
                }
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                // A full start lifetime is counted from the stop, so IsAlive stays true at least
                // as long as in Unity, where each particle lives out only its remaining life.
                if (system.isPlaying)
                {
                    // Particles already out live on for their lifetime.
                    system.particlesAliveUntil = Math.Max(system.particlesAliveUntil, Time.time + system.LifetimeSeconds());
                }
                system.sinceTime = float.NaN;
                system.playedTime = 0f;
                system.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.particlesAliveUntil = float.NegativeInfinity;
                }
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.particlesAliveUntil = float.NegativeInfinity;
            }
        }

        /// <summary>Particles emitted now live for the start lifetime.</summary>
        public void Emit(int count)
        {
            // Only whether count is positive matters: unlike Unity, no particles are made, and
            // only the time the newest would die is kept.
            if (count > 0)
            {
                particlesAliveUntil = Math.Max(particlesAliveUntil, Time.time + LifetimeSeconds());
            }
        }

        /// <summary>True while this system (or a child) plays or has particles alive.</summary>
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPlaying || Time.time < system.particlesAliveUntil)
                {
                    return true;
                }
            }
            return false;
        }

        private void PlaySelf()
        {
            if (paused)
            {
                paused = false;
                sinceTime = Time.time;
                return;
            }
            // A non-looping run that has ended still has sinceTime set, so Play does nothing until
            // Stop, whereas Unity starts a stopped system again.
            if (float.IsNaN(sinceTime))
            {
                playedTime = 0f;
                sinceTime = Time.time;
            }
        }

        private float ElapsedTime()
        {
            if (float.IsNaN(sinceTime))
            {
                return 0f;
            }
            return paused ? playedTime : playedTime + (Time.time - sinceTime) * simulationSpeed;
        }

        private float LifetimeSeconds()
        {
            return simulationSpeed > 0f ? startLifetime / simulationSpeed : float.PositiveInfinity;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        /// <summary>A view of the system's main settings: setting through a copy sets the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>
            /// Unity refuses a duration change while playing and logs an error; here the value is
            /// always taken, and time and isPlaying follow it at once.
            /// </summary>
            public float duration { get => system.duration; set => system.duration = value; }
            public bool loop { get => system.looping; set => system.looping = value; }
            public float startLifetimeMultiplier { get => system.startLifetime; set => system.startLifetime = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }

            /// <summary>A new speed applies from now on.</summary>
            public float simulationSpeed
            {
                get => system.simulationSpeed;
                set
                {
                    if (!float.IsNaN(system.sinceTime) && !system.paused)
                    {
                        system.playedTime = system.ElapsedTime();
                        system.sinceTime = Time.time;
                    }
                    system.simulationSpeed = value;
                }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>Particles a second.</summary>
            public float rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
        }

        public struct CustomDataModule
        {
            private readonly ParticleSystem system;

            internal CustomDataModule(ParticleSystem system)
            {
                this.system = system;
            }

            public void SetColor(ParticleSystemCustomData stream, MinMaxGradient gradient) => system.customColors[(int)stream] = gradient;

            public MinMaxGradient GetColor(ParticleSystemCustomData stream) => system.customColors[(int)stream];
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                color = max;
                colorMin = min;
                colorMax = max;
            }

            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            /// <summary>One colour, or between the two colours by lerpFactor.</summary>
            public Color Evaluate(float time, float lerpFactor = 0f)
            {
                return mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(colorMin, colorMax, lerpFactor) : color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
