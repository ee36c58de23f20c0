/*
 * Timeline track of MusicTimelineClip clips whose mixer is a MusicTimelineMixer, which is told
 * which stage-music clip ends last.
 */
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
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			ScriptPlayable<MusicTimelineMixer> scriptPlayable = ScriptPlayable<MusicTimelineMixer>.Create(graph, inputCount);
			MusicTimelineMixer behaviour = scriptPlayable.GetBehaviour();
			MusicTimelineClip musicTimelineClip = null;
			double latestEnd = 0.0;
			foreach (TimelineClip timelineClip in base.GetClips())
			{
				MusicTimelineClip candidateClip = timelineClip.asset as MusicTimelineClip;
				// Keeps the playAsStageMusic clip that ends last; when end times are equal, the
				// first one found stays.
				if (candidateClip.playAsStageMusic && latestEnd < timelineClip.end)
				{
					latestEnd = timelineClip.end;
					musicTimelineClip = candidateClip;
				}
			}
			// latestEnd stays 0 when there is no such clip, or when every such clip ends at 0, and
			// then the mixer gets no end clip.
			if (latestEnd != 0.0)
			{
				behaviour.clipToUseAsstageMusicAtEnd = musicTimelineClip;
			}
			return scriptPlayable;
		}
	}
}
