/*
 * Creates an OutfitSwitchBehaviour playable from the clip's serialized settings template;
 * ClipCaps.None gives the clip no blending, looping, speed or extrapolation options.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class OutfitSwitchClip : PlayableAsset, ITimelineClipAsset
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
			return ScriptPlayable<OutfitSwitchBehaviour>.Create(graph, this.settings, 0);
		}
		public OutfitSwitchBehaviour settings = new OutfitSwitchBehaviour();
	}
}
