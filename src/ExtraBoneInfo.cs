/*
 * Pairs extra bone names with bind-pose matrices at matching indices.
 */
using UnityEngine;

namespace Reptile
{
    public class ExtraBoneInfo
    {
        public string[] extraBone;

        public Matrix4x4[] extraBindPose;
    }

}
