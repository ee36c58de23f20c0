/*
 * Timeline clip asset whose playables run the FadeBehaviour template; FadeBehaviour also reads
 * this template when it checks for a fade at time zero.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class FadeClip : PlayableAsset, ITimelineClipAsset
	{
		public ClipCaps clipCaps
		{
			get
			{
				return ClipCaps.None;
			}
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return ScriptPlayable<FadeBehaviour>.Create(graph, this.template, 0);
		}

		public FadeBehaviour template = new FadeBehaviour();
	}
}
