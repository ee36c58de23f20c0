/*
 * Turns this object every frame to face the assigned lookAt transform, using a transform cached in
 * Start, and does nothing while lookAt is unassigned.
 */
using UnityEngine;

namespace Reptile
{
    public class CutsceneCameraFollowTempRacer : MonoBehaviour
    {
        public Transform lookAt;

        internal Transform tf;

        void Start()
        {
            tf = transform;
        }

        void Update()
        {
            if (lookAt != null)
            {
                tf.LookAt(lookAt);
            }
        }
    }
}
