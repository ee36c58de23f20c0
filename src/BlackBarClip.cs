/*
 * Timeline clip asset whose playables run the BlackBarBehaviour template, so bar settings edited
 * on the clip reach the behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class BlackBarClip : PlayableAsset, ITimelineClipAsset
	{
		/// <summary>
		/// No blending, looping or other clip capabilities are offered.
		/// </summary>
		public ClipCaps clipCaps
		{
			get
			{
				return ClipCaps.None;
			}
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return ScriptPlayable<BlackBarBehaviour>.Create(graph, this.template, 0);
		}

		public BlackBarBehaviour template = new BlackBarBehaviour();
	}
}
