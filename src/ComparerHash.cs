/*
 * Orders animation clips by their precomputed name hash, which is how the loader sorts each parsed
 * clip list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Reptile
{
    public class ComparerHash : IComparer<AnimationInstanceInfo>
    {
        public int Compare(AnimationInstanceInfo x, AnimationInstanceInfo y)
        {
            return x.animationNameHash.CompareTo(y.animationNameHash);
        }
    }
}
