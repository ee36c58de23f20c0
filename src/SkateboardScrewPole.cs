/*
 * Raises and lowers a pole along world Y while spinning it, with a looping sound, between its
 * starting pose and maxPoint's height. Callers pass a signed amount to Move. Setting reset makes
 * Update lower the pole each frame until it is back at its start pose.
 */
using UnityEngine;

namespace Reptile
{
    public class SkateboardScrewPole : MonoBehaviour
    {
        internal bool reset;

        public Transform point;
        public Transform maxPoint;
        public Transform pole;

        public AudioSource audioSource;

        /// <summary>
        /// Captured in Awake, so it is the pose the pole returns to when lowering finishes.
        /// </summary>
        private Vector3 poleStartPos;
        private Quaternion startRot;

        private AudioManager audioManager;

        public void Awake()
        {
            poleStartPos = pole.position;
            startRot = pole.rotation;
            audioManager = Core.Instance.AudioManager;
        }

        public void Update()
        {
            if (reset)
            {
                Move(-1f);
            }
        }

        /// <summary>
        /// The step is scaled by Core.dt and the turn is -800 degrees per unit. For example,
        /// distance 1 with dt 0.02 raises the pole by 0.02 and turns it -16 degrees.
        /// </summary>
        public void Move(float distance)
        {
            // A zero amount only stops the looping sound.
            if (distance == 0.0f)
            {
                audioManager.StopLoopingSfx(audioSource);
                return;
            }

            if (distance < 0.0f)
            {
                // Once the pole is at or below its start height, it snaps to the exact start pose,
                // reset is cleared and the sound stops.
                if (pole.position.y <= poleStartPos.y)
                {
                    pole.position = poleStartPos;
                    pole.rotation = startRot;
                    reset = false;
                    audioManager.StopLoopingSfx(audioSource);
                    return;
                }
                pole.Rotate(new Vector3(0f, distance * -800f * Core.dt, 0f));
                pole.position += Vector3.up * distance * Core.dt;
                if (!audioSource.isPlaying)
                {
                    audioManager.PlaySfxUILooping(SfxCollectionID.EnvironmentSfx, AudioClipID.ScrewPoleMoving, audioSource);
                }
            }
            else
            {
                // Upward movement happens only while the pole is below maxPoint's height.
                if (pole.position.y < maxPoint.position.y)
                {
                    pole.Rotate(new Vector3(0f, distance * -800f * Core.dt, 0f));
                    pole.position += Vector3.up * distance * Core.dt;
                    if (!audioSource.isPlaying)
                    {
                        audioManager.PlaySfxUILooping(SfxCollectionID.EnvironmentSfx, AudioClipID.ScrewPoleMoving, audioSource);
                    }
                }
            }
        }

        public void StopPlayingSound()
        {
            audioManager.StopLoopingSfx(audioSource);;
        }
    }
}
