/*
 * Timeline audio clip that fetches its AudioClip from the AudioManager when the playable is built,
 * rather than storing one on the asset.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class SfxTimelineClip : AudioPlayableAsset
	{
		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			if (Core.Instance.AudioManager != null)
			{
				base.clip = AudioManager.GetAudioClip(this.sfxClip, this.randomAudioClip, this.indexOfAudioClip);
			}
			// If no clip is found, Playable.Null is returned and nothing plays.
			if (base.clip == null)
			{
				return Playable.Null;
			}
			return base.CreatePlayable(graph, go);
		}

		[SerializeField]
		public SfxClip sfxClip;

		[SerializeField]
		public bool randomAudioClip;

		[SerializeField]
		[Range(-1f, 24f)]
		public int indexOfAudioClip = -1;
	}
}
