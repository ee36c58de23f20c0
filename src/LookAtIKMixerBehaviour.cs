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
				// Input 0 must exist and hold a LookAtIKBehaviour with a target set. Its target is
				// the starting position whatever its weight; its weight only adds to the total.
				ScriptPlayable<LookAtIKBehaviour> input = (ScriptPlayable<LookAtIKBehaviour>)playable.GetInput(0);
				LookAtIKBehaviour lookAtIKBehaviour = input.GetBehaviour();
				vector = lookAtIKBehaviour.target.position;
				num = playable.GetInputWeight(0) * lookAtIKBehaviour.IKWeight;
				if (inputCount > 1)
				{
					for (int i = 1; i < inputCount; i++)
					{
						playable.GetInputWeight(i);
						ScriptPlayable<LookAtIKBehaviour> input2 = (ScriptPlayable<LookAtIKBehaviour>)playable.GetInput(i);
						LookAtIKBehaviour lookAtIKBehaviour2 = input2.GetBehaviour();
						// Each later clip lerps from the running result by its weight times
						// IKWeight. Example: two clips at weight 0.5 with IKWeight 0.75 give a
						// lerp factor of 0.375 and a total weight of 0.75.
						vector = Vector3.Lerp(vector, lookAtIKBehaviour2.target.position, playable.GetInputWeight(i) * lookAtIKBehaviour2.IKWeight);
						num += playable.GetInputWeight(i) * lookAtIKBehaviour2.IKWeight;
					}
				}
				lookAtIKComponent.targetPosition = vector;
				lookAtIKComponent.weight = num;
			}
		}
	}
}
