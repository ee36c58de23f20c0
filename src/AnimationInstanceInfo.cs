using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class AnimationInstanceInfo
    {
        public string animationName; // animation name
        /// <summary>
        /// Set at load from animationName.GetHashCode(); ComparerHash sorts clips by it.
        /// </summary>
        public int animationNameHash;

        public int totalFrame; // total frame num;
        public int fps;        // animation fps 

        public int animationIndex; // animationStateInfo index;
        public int textureIndex;   // texture index

        public bool rootMotion; // rootMotion 
        /// <summary>
        /// Both arrays hold totalFrame entries when rootMotion is set, and stay null otherwise.
        /// </summary>
        public Vector3[] velocity;
        public Vector3[] angularVelocity;

        public WrapMode wrapMode;
        public List<AnimationInstanceEvent> eventList;
    }
}
