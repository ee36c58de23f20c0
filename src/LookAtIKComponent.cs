/*
 * Applies the look-at target and weight that the mixer writes to the Animator during the IK pass.
 */
using UnityEngine;

namespace Reptile
{
	public class LookAtIKComponent : MonoBehaviour
	{
		private void Awake()
		{
			this.animator = base.gameObject.GetComponent<Animator>();
		}
		private void OnAnimatorIK(int layerIndex)
		{
			if (this.targetPosition != Vector3.zero)
			{
				this.animator.SetLookAtPosition(this.targetPosition);
				this.animator.SetLookAtWeight(this.weight);
			}
			else
			{
				this.animator.SetLookAtWeight(0f);
			}
			// Cleared after each pass, so the look-at weight falls to zero unless a new target is
			// written before the next pass.
			this.targetPosition = Vector3.zero;
		}
		internal Vector3 targetPosition;

		internal float weight;

		private Animator animator;
	}
}
