/*
 * Blinks a story scene model's eyes. Each LateUpdate it passes its renderer, mesh and blink timer
 * state by reference to Player's shared blink update, stepping by Core.dt.
 */
using UnityEngine;

namespace Reptile
{
    public class StoryBlinkAnimation : MonoBehaviour
    {
        public SkinnedMeshRenderer mainRenderer;
        public Mesh characterMesh;

        private float blinkTimer = 4.6f;
        private float blinkDuration = .2f;
        private bool blink;

        private void LateUpdate()
        {
            Player.UpdateBlinkAnimation(mainRenderer, characterMesh, ref blinkTimer, ref blink, ref blinkDuration,
                Core.dt);
        }
    }
}
