/*
 * Timeline audio clip for a voice line. When the playable is built, the AudioClip is looked up in
 * the current player character's voice collection, or in the static sfxCollection when there is no
 * current player. If no clip results, the clip stays silent.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class VoiceSfxTimelineClip : AudioPlayableAsset
	{
		internal static AudioClip GetAudioClip(AudioClipID audioClipID, bool randomAudioClip)
		{
			SfxCollectionID sfxCollectionID = VoiceSfxTimelineClip.sfxCollection;
			AudioManager audioManager = Core.Instance.AudioManager;
			Player currentPlayer = WorldHandler.instance.GetCurrentPlayer();
			if (currentPlayer != null)
			{
				sfxCollectionID = audioManager.GetCharacterVoiceSfxCollection(currentPlayer.character);
			}
			AudioClip audioClip;
			if (randomAudioClip)
			{
				// randomAudioClip picks a random clip under the ID instead of the fixed one.
				audioClip = audioManager.GetRandomAudioClipFromID(sfxCollectionID, audioClipID);
			}
			else
			{
				audioClip = audioManager.GetAudioClipFromID(sfxCollectionID, audioClipID);
			}
			return audioClip;
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			if (Core.Instance.AudioManager != null)
			{
				base.clip = VoiceSfxTimelineClip.GetAudioClip(this.voiceClip, this.randomAudioClip);
			}
			if (base.clip == null)
			{
				return Playable.Null;
			}
			return base.CreatePlayable(graph, go);
		}

		public static SfxCollectionID sfxCollection = SfxCollectionID.VoiceMetalHead;

		/// <summary>
		/// AudioClipFilter refers to the static field by name as a string, so renaming
		/// sfxCollection requires changing this string too.
		/// </summary>
		[AudioClipFilter("sfxCollection")]
		[SerializeField]
		public AudioClipID voiceClip;

		[SerializeField]
		public bool randomAudioClip;
	}
}
