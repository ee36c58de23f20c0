/*
 * Lets animation events play combat sounds through one AudioSource. Init must run first so that
 * audioManager is set.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public class EnemyAnimationEventRelay : MonoBehaviour
    {
        [SerializeField]
        public AudioSource oneShotAudioSource;
        AudioManager audioManager;

        public void Init()
        {
            audioManager = Core.Instance.AudioManager;
        }
        /// <summary>
        /// stringParameter is parsed case-insensitively as an AudioClipID, and Enum.Parse throws
        /// when no member matches. intParameter is read as a 1-based index, so 0 and 1 both pick
        /// index 0, and 3 picks 2.
        /// </summary>
        public void PlaySound(AnimationEvent animationEvent)
        {
            AudioClipID audioClipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), animationEvent.stringParameter, true);
            int id = Mathf.Max(0, animationEvent.intParameter - 1);
            this.audioManager.PlaySfxGameplayByindex(SfxCollectionID.CombatSfx, audioClipId, this.oneShotAudioSource, id, 0f);
        }
        /// <summary>
        /// Same as PlaySound, but passes 0.05 instead of 0 as the last argument.
        /// </summary>
        public void PlaySoundRandomPitch(AnimationEvent animationEvent)
        {
            AudioClipID audioClipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), animationEvent.stringParameter, true);
            int id = Mathf.Max(0, animationEvent.intParameter - 1);
            this.audioManager.PlaySfxGameplayByindex(SfxCollectionID.CombatSfx, audioClipId, this.oneShotAudioSource, id, 0.05f);
        }
        /// <summary>
        /// These take the clip name directly and call PlaySfxGameplay, which takes no index. The
        /// RandomPitch version differs only by passing 0.05 instead of 0.
        /// </summary>
        public void PlayRandomSound(string soundName)
        {
            AudioClipID audioClipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, true);
            this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, audioClipId, this.oneShotAudioSource, 0f);
        }
        public void PlayRandomSoundRandomPitch(string soundName)
        {
            AudioClipID audioClipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, true);
            this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, audioClipId, this.oneShotAudioSource, 0.05f);
        }
    }
}
