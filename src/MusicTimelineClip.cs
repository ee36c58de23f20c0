/*
 * Timeline clip asset for a music track, carrying a start sample offset and flags that
 * MusicTimelineMixer reads.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	[Serializable]
	public class MusicTimelineClip : PlayableAsset
	{
		/// <summary>
		/// The length follows the audio; for example, 441000 samples at 44100 Hz gives 10 seconds.
		/// Without a track, the base length is used.
		/// </summary>
		public override double duration
		{
			get
			{
				if (this.musicTrack == null)
				{
					return base.duration;
				}
				return (double)this.musicTrack.AudioClip.samples / (double)this.musicTrack.AudioClip.frequency;
			}
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			// This back reference lets the mixer read the track and flags through the behaviour.
			this.musicBehaviour.clip = this;
			return ScriptPlayable<MusicTimelineBehaviour>.Create(graph, this.musicBehaviour, 0);
		}

		[SerializeField]
		public MusicTrack musicTrack;

		public int playbackSamples;

		public bool playAsStageMusic;

		internal MusicTimelineBehaviour musicBehaviour = new MusicTimelineBehaviour();

		public bool refreshMusicQueue = true;
	}
}
