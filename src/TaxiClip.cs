/*
 * A Timeline clip with no clip capabilities that creates a TaxiBehaviour playable from its
 * serialized settings template.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Reptile
{
	[System.Serializable]
	public class TaxiClip : PlayableAsset, ITimelineClipAsset
	{
		public TaxiBehaviour settings = new TaxiBehaviour();

		public ClipCaps clipCaps
		{
			get { return ClipCaps.None; }
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return ScriptPlayable<TaxiBehaviour>.Create(graph, settings);
		}
	}
}
