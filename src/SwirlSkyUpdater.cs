/*
 * Feeds a swirl sky shader an alpha that compensates for frame rate. It keeps the last 16 frame
 * times in a ring buffer with a running total, turns their average into units of a 60 fps frame,
 * and sets _MovementAlpha on the renderer's shared material every LateUpdate.
 */
using UnityEngine;

namespace Reptile
{
    public class SwirlSkyUpdater : MonoBehaviour
    {
        [SerializeField] internal float baseAlphaOfSwirl = 0.192f;

        internal Material swirlSkyMaterial;
        internal float defaultDeltaTimeInverted;

        internal const int frameTimeEntriesCount = 16;
        internal const float frameTimeEntriesCountInverted = 0.0625f;
        internal float[] frameTimeEntries;
        internal int firstFrameTimeIndex;
        internal float totalFrameTimes;

        internal int movementAlphaHash = Shader.PropertyToID("_MovementAlpha");

        private void Awake()
        {
            // This is the inverse of a 60 fps frame time, which is 60; the buffer and the total
            // start as if every frame had taken 1/60 s.
            defaultDeltaTimeInverted = 1f / 0.016666668f;
            Renderer renderer = GetComponent<Renderer>();
            swirlSkyMaterial = renderer.sharedMaterial;

            firstFrameTimeIndex = 0;
            totalFrameTimes = 16f * 0.016666668f; // Default deltaTime assumption
            frameTimeEntries = new float[frameTimeEntriesCount];
            for (int i = 0; i < frameTimeEntriesCount; i++)
            {
                frameTimeEntries[i] = 0.016666668f;
            }
        }

        private void LateUpdate()
        {
            if (swirlSkyMaterial != null)
            {
                // Adds the newest delta and subtracts the entry it overwrites, so the total stays
                // equal to the sum of all 16 entries without re-summing.
                totalFrameTimes += Time.deltaTime - frameTimeEntries[firstFrameTimeIndex];
                frameTimeEntries[firstFrameTimeIndex] = Time.deltaTime;
                this.firstFrameTimeIndex = (this.firstFrameTimeIndex + 1) % frameTimeEntriesCount;

                float average = totalFrameTimes * frameTimeEntriesCountInverted;
                float alphaOverDeltaTime;
                float newMovementAlpha = 0f;

                alphaOverDeltaTime = average * defaultDeltaTimeInverted;
                // At 60 fps the ratio is 1, so the result is 0.192 - 0.192 = 0. At 30 fps the
                // ratio is 2, giving 0.192^0.5 ≈ 0.438 and a result of about 0.246.
                newMovementAlpha = Mathf.Pow(baseAlphaOfSwirl, 1f / alphaOverDeltaTime) - baseAlphaOfSwirl;

                swirlSkyMaterial.SetFloat(movementAlphaHash, newMovementAlpha);
            }
        }
    }
}
