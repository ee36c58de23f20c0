/*
 * Plays a configured sound on the given source each time the object is enabled, as a loop or a
 * one-shot, and stops the loop when it is disabled. Nothing plays unless there is a source and a
 * clip other than NONE.
 */
using UnityEngine;

namespace Reptile
{
    public class PlayAudioOnEnable : MonoBehaviour
    {
        [SerializeField] private SfxCollectionID sfxCollection = SfxCollectionID.EnvironmentSfx;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClipID audioClipID;
        [SerializeField] private bool loop;

        private AudioManager audioManager;
        /// <summary>
        /// The manager is fetched from Core on first use rather than at field setup, then cached
        /// for later calls.
        /// </summary>
        private AudioManager AudioManager
        {
            get
            {
                if (audioManager == null)
                {
                    audioManager = Core.Instance.AudioManager;
                }

                return audioManager;
            }
        }

        private void OnEnable()
        {
            if (audioSource != null && audioClipID != AudioClipID.NONE)
            {
                if (loop)
                {
                    AudioManager.PlaySfxGameplayLooping(sfxCollection, audioClipID, audioSource, 0.05f);
                }
                else
                {
                    AudioManager.PlaySfxGameplay(sfxCollection, audioClipID, audioSource, 0.05f);
                }
            }
        }

        private void OnDisable()
        {
            // Only a loop needs stopping; a one-shot is left to finish.
            if (audioSource != null && audioClipID != AudioClipID.NONE && AudioManager != null)
            {
                if (loop)
                {
                    AudioManager.StopLoopingSfx(audioSource);
                }
            }
        }
    }
}
