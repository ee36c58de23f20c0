/*
 * Turns a look-at clip asset into a playable by giving a new LookAtIKBehaviour its target,
 * resolved through the graph's resolver, and its weight.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class LookAtIKClip : PlayableAsset, ITimelineClipAsset
	{
		public ClipCaps clipCaps
		{
			get
			{
				// Blending lets overlapping clips crossfade, so the mixer sees fractional input
				// weights.
				return ClipCaps.Blending;
			}
		}
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			LookAtIKBehaviour lookAtIKBehaviour = new LookAtIKBehaviour();
			lookAtIKBehaviour.target = this.target.Resolve(graph.GetResolver());
			lookAtIKBehaviour.IKWeight = this.IKWeight;
			return ScriptPlayable<LookAtIKBehaviour>.Create(graph, lookAtIKBehaviour, 0);
		}
		public ExposedReference<Transform> target;

		public float IKWeight = 0.75f;
	}
}
