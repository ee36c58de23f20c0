/*
 * Relays animation events from a snake boss to the audio manager. Each method parses a clip name
 * into an AudioClipID and plays it from the CombatSfx collection on the audio source the boss
 * supplies. Init must run before any event fires.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	public class SnakeBossAnimationEventRelay : MonoBehaviour
	{
		public void Init(SnakeBossNEW snake)
		{
			this.audioManager = Core.Instance.AudioManager;
			this.snakeBoss = snake;
		}

		public void PlaySound(AnimationEvent animationEvent)
		{
			// Parsing ignores case and throws if the string names no AudioClipID.
			AudioClipID clipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), animationEvent.stringParameter, true);
			// The event's index is one-based: 3 picks index 2, and 0 or less clamps to 0.
			int index = Mathf.Max(0, animationEvent.intParameter - 1);
			this.audioManager.PlaySfxGameplayByindex(SfxCollectionID.CombatSfx, clipId, this.snakeBoss.GetAudioSourceForAnimationEvents(), index, 0f);
		}

		public void PlaySoundRandomPitch(AnimationEvent animationEvent)
		{
			AudioClipID clipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), animationEvent.stringParameter, true);
			int index = Mathf.Max(0, animationEvent.intParameter - 1);
			// Same as PlaySound but passes 0.05 instead of 0 as the last argument.
			this.audioManager.PlaySfxGameplayByindex(SfxCollectionID.CombatSfx, clipId, this.snakeBoss.GetAudioSourceForAnimationEvents(), index, 0.05f);
		}

		public void PlayRandomSound(string soundName)
		{
			// Takes the clip name directly and plays without an index.
			AudioClipID clipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, true);
			this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, clipId, this.snakeBoss.GetAudioSourceForAnimationEvents(), 0f);
		}

		public void PlayRandomSoundRandomPitch(string soundName)
		{
			AudioClipID clipId = (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, true);
			this.audioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, clipId, this.snakeBoss.GetAudioSourceForAnimationEvents(), 0.05f);
		}

		private AudioManager audioManager;

		private SnakeBossNEW snakeBoss;
	}
}
