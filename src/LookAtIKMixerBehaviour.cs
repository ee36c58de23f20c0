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
			Vector3 vector = Vector3.zero;
			float num = 0f;
			if (lookAtIKComponent)
			{
				int inputCount = playable.GetInputCount();
				playable.GetInputWeight(0);
				// Input 0 must exist and hold a LookAtIKBehaviour. A clip without a target adds
				// nothing; otherwise its target counts by its weight times IKWeight.
				ScriptPlayable<LookAtIKBehaviour> input = (ScriptPlayable<LookAtIKBehaviour>)playable.GetInput(0);
				LookAtIKBehaviour lookAtIKBehaviour = input.GetBehaviour();
				if (lookAtIKBehaviour.target)
				{
					num = playable.GetInputWeight(0) * lookAtIKBehaviour.IKWeight;
					vector = lookAtIKBehaviour.target.position * num;
				}
				if (inputCount > 1)
				{
					for (int i = 1; i < inputCount; i++)
					{
						playable.GetInputWeight(i);
						ScriptPlayable<LookAtIKBehaviour> input2 = (ScriptPlayable<LookAtIKBehaviour>)playable.GetInput(i);
						LookAtIKBehaviour lookAtIKBehaviour2 = input2.GetBehaviour();
						// Each later clip adds its target scaled by its weight times IKWeight.
						// Example: two clips at weight 0.5 with IKWeight 0.75 give a
						// share of 0.375 each and a total weight of 0.75.
						if (lookAtIKBehaviour2.target)
						{
							vector += lookAtIKBehaviour2.target.position * (playable.GetInputWeight(i) * lookAtIKBehaviour2.IKWeight);
							num += playable.GetInputWeight(i) * lookAtIKBehaviour2.IKWeight;
						}
					}
				}
				if (num > 0f)
				{
					vector /= num;
				}
				lookAtIKComponent.targetPosition = vector;
				lookAtIKComponent.weight = num;
			}
		}
	}
}
