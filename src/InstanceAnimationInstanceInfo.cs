/*
 * Holds everything parsed from one type's info asset: the hash-sorted clip list, the extra bones
 * (null when absent) and the base bind poses.
 */
using UnityEngine;

namespace Reptile
{
    public class InstanceAnimationInstanceInfo
    {
        public AnimationInstanceInfo[] listAniInfo;

        public ExtraBoneInfo extraBoneInfo = null;
        // root
        public Matrix4x4[] baseBindPoses;

      
    }

}
