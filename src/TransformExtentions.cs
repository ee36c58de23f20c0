using System.Collections.Generic;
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

        /// <summary>
        /// Every descendant named name, depth first; the parent itself is not a candidate.
        /// </summary>
        public static List<Transform> FindChilden(this Transform parent, string name)
        {
            List<Transform> found = new List<Transform>();
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    found.Add(child);
                }
                found.AddRange(FindChilden(child, name));
            }

            return found;
        }

        /// <summary>
        /// The direct children, in sibling order.
        /// </summary>
        public static Transform[] GetAllChildren(this Transform parent)
        {
            Transform[] children = new Transform[parent.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = parent.GetChild(i);
            }

            return children;
        }

        /// <summary>
        /// Puts the transform at its parent's origin, unrotated and unscaled.
        /// </summary>
        public static void SetToIdentity(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        public static Vector3 left(this Transform transform)
        {
            return -transform.right;
        }

        public static Vector3 back(this Transform transform)
        {
            return -transform.forward;
        }

        public static RectTransform AsRectTransform(this Transform transform)
        {
            return transform as RectTransform;
        }
    }
}
