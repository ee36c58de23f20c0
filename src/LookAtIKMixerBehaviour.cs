using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	public class LookAtIKMixerBehaviour : PlayableBehaviour
	{
		/// <summary>
		/// Blends every clip's target into one position and sums their weights, then hands both to
		/// the bound component.
		/// </summary>
		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			LookAtIKComponent lookAtIKComponent = playerData as LookAtIKComponent;
			Vector3 blendedTarget = Vector3.zero;
			float totalWeight = 0f;
			if (lookAtIKComponent)
			{
				int inputCount = playable.GetInputCount();
				playable.GetInputWeight(0);
				// Input 0 must exist and hold a LookAtIKBehaviour. A clip without a target adds
				// nothing; otherwise its target counts by its weight times IKWeight.
				ScriptPlayable<LookAtIKBehaviour> firstInput = (ScriptPlayable<LookAtIKBehaviour>)playable.GetInput(0);
				LookAtIKBehaviour firstClip = firstInput.GetBehaviour();
				if (firstClip.target)
				{
					totalWeight = playable.GetInputWeight(0) * firstClip.IKWeight;
					blendedTarget = firstClip.target.position * totalWeight;
				}
				if (inputCount > 1)
				{
					for (int i = 1; i < inputCount; i++)
					{
						playable.GetInputWeight(i);
						ScriptPlayable<LookAtIKBehaviour> laterInput = (ScriptPlayable<LookAtIKBehaviour>)playable.GetInput(i);
						LookAtIKBehaviour laterClip = laterInput.GetBehaviour();
						// Each later clip adds its target scaled by its weight times IKWeight.
						// Example: two clips at weight 0.5 with IKWeight 0.75 give a
						// share of 0.375 each and a total weight of 0.75.
						if (laterClip.target)
						{
							blendedTarget += laterClip.target.position * (playable.GetInputWeight(i) * laterClip.IKWeight);
							totalWeight += playable.GetInputWeight(i) * laterClip.IKWeight;
						}
					}
				}
				if (totalWeight > 0f)
				{
					blendedTarget /= totalWeight;
				}
				lookAtIKComponent.targetPosition = blendedTarget;
				lookAtIKComponent.weight = totalWeight;
			}
		}
	}
}
