/*
 * Pins the character's hands to target transforms during Unity's animator IK pass. While ikActive
 * is set, each hand that has a target gets full position and rotation weight toward it. When
 * ikActive is cleared, both hands drop to zero weight, so the animation drives them again.
 */
namespace Reptile
{
    using UnityEngine;

    public class PlayerIK : MonoBehaviour
    {
        protected Animator animator;

        public bool ikActive = false;
        public Transform handRightTarget = null;
        public Transform handLeftTarget = null;

        void Start()
        {
            // The Animator is fetched in Start, and OnAnimatorIK checks it, so nothing happens if
            // this object has none.
            animator = GetComponent<Animator>();
        }

        void OnAnimatorIK()
        {
            if (animator)
            {
                if (ikActive)
                {
                    if (handRightTarget != null)
                    {
                        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
                        animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1);
                        animator.SetIKPosition(AvatarIKGoal.RightHand, handRightTarget.position);
                        animator.SetIKRotation(AvatarIKGoal.RightHand, handRightTarget.rotation);
                    }

                    // A hand without a target is left untouched and keeps whatever weight it had
                    // before.
                    if (handLeftTarget != null)
                    {
                        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
                        animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
                        animator.SetIKPosition(AvatarIKGoal.LeftHand, handLeftTarget.position);
                        animator.SetIKRotation(AvatarIKGoal.LeftHand, handLeftTarget.rotation);
                    }
                }
                else
                {
                    animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
                    animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
                    animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
                    animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
                }
            }
        }
    }
}
