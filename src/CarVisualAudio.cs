/*
 * Bundles per-car state for the chassis animation, wheels, colliders, horn and engine audio. The
 * public fields are set from outside the assembly, while the internal fields hold working values
 * such as the default chassis pose, animation timers, bounce and horn cooldown timers, and flags
 * for stopping and engine sound.
 */
using UnityEngine;

namespace Reptile
{
    /// <summary>
    /// As a struct, assigning or passing it copies every field, so timer and flag changes made on a
    /// copy don't reach the original, though the arrays and Unity object references are still
    /// shared.
    /// </summary>
    public struct CarVisualAudio
    {
        public float chassisRoll;
        public Transform[] wheels;
        public Transform chassis;
        public Collider[] colliders;

        internal float carHornCooldownDuration;
        internal Quaternion chassisDefaultRotation;
        internal Vector3 chassisDefaultPosition;
        internal float chassisAnimTimer;
        internal float chassisAnimTimer2;
        internal float chassisPreviousSpeed;
        internal float chassisAngle;
        internal float chassisPos;
        internal AudioSource audioSource;
        internal bool doBounce;
        internal float doBounceTimer;
        internal Transform carTransform;
        internal float carHornCooldown;
        internal bool stoppedAlready;
        internal bool playingEngineSoundAlready;
    }
}
