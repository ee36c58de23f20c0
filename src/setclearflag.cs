/*
 * Polls each frame until a main camera exists, stops it clearing, then disables itself.
 */
using UnityEngine;

namespace Reptile
{
    public class setclearflag : MonoBehaviour
    {
        private void Update()
        {
            if (Camera.main != null)
            {
                Camera.main.clearFlags = CameraClearFlags.Nothing;
                this.enabled = false;
            }
        }
    }
}
