using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[TrackClipType(typeof(MusicTimelineClip), false)]
	[TrackColor(0.75f, 0.34f, 0.1f)]
	[Serializable]
	public class MusicTimelineTrack : TrackAsset
	{
		/// <summary>
		/// Picks the playAsStageMusic clip that ends last, so that its music keeps playing after
		/// the graph stops.
		/// </summary>
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			ScriptPlayable<MusicTimelineMixer> scriptPlayable = ScriptPlayable<MusicTimelineMixer>.Create(graph, inputCount);
			MusicTimelineMixer behaviour = scriptPlayable.GetBehaviour();
			MusicTimelineClip musicTimelineClip = null;
			double num = 0.0;
			foreach (TimelineClip timelineClip in base.GetClips())
			{
				MusicTimelineClip musicTimelineClip2 = timelineClip.asset as MusicTimelineClip;
				// Strict comparison: on equal ends the earlier clip in the list is kept.
				if (musicTimelineClip2.playAsStageMusic && num < timelineClip.end)
				{
					num = timelineClip.end;
					musicTimelineClip = musicTimelineClip2;
				}
			}
			// Still zero means no such clip was found, and the field stays null.
			if (num != 0.0)
			{
				behaviour.clipToUseAsstageMusicAtEnd = musicTimelineClip;
			}
			return scriptPlayable;
		}
	}
}
