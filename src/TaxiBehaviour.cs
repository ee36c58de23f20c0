/*
 * A Timeline behaviour for the taxi menu. StartMenu finds the NPC bound to a TaxiTrack in the
 * director's timeline and shows the taxi UI for it, and starting playback loops the animation
 * tracks.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Reptile
{
	[System.Serializable]
	public class TaxiBehaviour : BaseMenuTimelineBehaviour
	{
		public override void StartMenu()
		{
			NPC taxiNPC = null;
			
			foreach (var playableBinding in director.playableAsset.outputs) 
			{
				if (playableBinding.sourceObject is TaxiTrack)
				{
					taxiNPC = (NPC)director.GetGenericBinding(playableBinding.sourceObject);
				}
			}
			
			Core.Instance.UIManager.taxiUI.Show(taxiNPC, this);
		}

		public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            base.OnBehaviourPlay(playable, info);
			LoopAnimationTracks (director, info);
        }
	}
}
