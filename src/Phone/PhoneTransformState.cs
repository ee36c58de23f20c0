using System;
using UnityEngine;

namespace Reptile.Phone
{
    /// <summary>
    /// Where the phone sits on screen in one of its states: anchored position and Euler angles in
    /// degrees.
    /// </summary>
    [Serializable]
    public class PhoneTransformState
    {
        public Vector2 Position;
        public Vector3 PhoneAngle;
    }
}
