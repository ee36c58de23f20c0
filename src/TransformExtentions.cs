using UnityEngine;

namespace Reptile
{
    public static class TransformExtentions
    {
        /// <summary>
        /// Searches the whole hierarchy below parent, depth first, and returns the first
        /// descendant named name, or null. The parent itself is not a candidate.
        /// </summary>
        public static Transform FindRecursive(this Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }

                Transform found = FindRecursive(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
