/*
 * Destroys its own GameObject as soon as Awake runs, so any object carrying this component is
 * removed from the scene during its first frame.
 */
using UnityEngine;
using SFB;
using TMPro;
using UnityEngine.UI;

namespace Reptile
{
    public class WatermarkInitializer : MonoBehaviour
    {
        public float maxStayInPositionTime = 10.0f;

        private bool watermarkIsSet;

        private void Awake() => Destroy(gameObject);

        private void Update()
        {
            if (!watermarkIsSet)
                SetUserWatermark();
        }

        private void InitializeWatermark() { }

        private void SetUserWatermark() { }
    }
}
