/*
 * Holds one event of an animation clip, with the function name, its int, float, string and object
 * parameters and its time, as parsed from the binary info asset.
 */
using UnityEngine;

namespace Reptile
{
    public class AnimationInstanceEvent
    {
        public string function;
        public int intParameter;
        public float floatParameter;
        public string stringParameter;
        public string objectParameter;
        public float time;
    }
}
