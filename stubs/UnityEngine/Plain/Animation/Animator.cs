// Stand-in for the Unity engine: Animator, AnimatorStateInfo, AvatarIKGoal and AnimatorCullingMode; plain: parameters, weights, IK goals and the state last played are kept, nothing is animated.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3,
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2,
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        /// <summary>Whole loops plus the fraction of the current one.</summary>
        public float normalizedTime { get; internal set; }
        /// <summary>Length in seconds of the clip named like the state; 0 when the controller has none.</summary>
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Runtime state, not serialized: a clone starts fresh, as the engine's does.
        [NonSerialized]
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized]
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized]
        private readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        [NonSerialized]
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized]
        private readonly Dictionary<int, PlayedState> playedStates = new Dictionary<int, PlayedState>();
        [NonSerialized]
        private readonly Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Vector3 bodyPosition { get; set; }

        /// <summary>The controller's layers; none without a controller.</summary>
        public int layerCount => runtimeAnimatorController != null ? runtimeAnimatorController.layerCount : 0;

        /// <summary>The engine's name hash: the CRC-32 of the name.</summary>
        public static int StringToHash(string name)
        {
            return (int)(Crc32.Update(0xFFFFFFFFu, Encoding.UTF8.GetBytes(name)) ^ 0xFFFFFFFFu);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>The state becomes current at once; without a time it starts from the beginning.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            playedStates[layer < 0 ? 0 : layer] = new PlayedState
            {
                hash = stateNameHash,
                startNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime,
                startTime = Time.time,
            };
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateHashName, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(StringToHash(stateName), layer, 0f);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateHashName, layer, 0f);

        /// <summary>The state last played on the layer; its time runs on with Time when the controller has a clip of that name.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!playedStates.TryGetValue(layerIndex, out PlayedState state))
            {
                return default;
            }
            float length = ClipLength(state.hash);
            float normalized = state.startNormalizedTime;
            if (length > 0f)
            {
                normalized += (Time.time - state.startTime) * speed / length;
            }
            return new AnimatorStateInfo { shortNameHash = state.hash, fullPathHash = state.hash, normalizedTime = normalized, length = length };
        }

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        /// <summary>The base layer weighs 1 and the others 0 until set.</summary>
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out float weight) ? weight : layerIndex == 0 ? 1f : 0f;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out float value) ? value : 0f;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out bool value) && value;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => integers[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => integers.TryGetValue(id, out int value) ? value : 0;

        /// <summary>A trigger stays set until reset, since no transition consumes it.</summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        /// <summary>IK only shapes the drawn pose: goals and weights change nothing, except that a set goal rotation reads back.</summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
        {
        }

        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRotations[goal] = goalRotation;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => ikRotations.TryGetValue(goal, out Quaternion value) ? value : transform.rotation;

        public void SetIKPositionWeight(AvatarIKGoal goal, float value)
        {
        }

        public void SetIKRotationWeight(AvatarIKGoal goal, float value)
        {
        }

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
        }

        public void SetLookAtWeight(float weight)
        {
        }

        private float ClipLength(int stateHash)
        {
            if (runtimeAnimatorController == null)
            {
                return 0f;
            }
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
            {
                if (clip != null && StringToHash(clip.name) == stateHash)
                {
                    return clip.length;
                }
            }
            return 0f;
        }

        private struct PlayedState
        {
            public int hash;
            public float startNormalizedTime;
            public float startTime;
        }
    }
}
