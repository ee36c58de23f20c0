/*
 * Holds one look-at clip's target transform and weight for the track's mixer to read; its frame
 * and play callbacks do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	[Serializable]
	public class LookAtIKBehaviour : PlayableBehaviour
	{
		public override void OnPlayableCreate(Playable playable)
		{
			// The cast yields null when the graph's resolver is not a PlayableDirector.
			this.director = (playable.GetGraph<Playable>().GetResolver() as PlayableDirector);
		}
		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
		}
		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
		}
		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
		}
		public Transform target;

		public float IKWeight = 0.75f;

		private PlayableDirector director;
	}
}
