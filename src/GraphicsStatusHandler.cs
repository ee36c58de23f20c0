/*
 * Writes the active quality level's name into a UI Text, looking it up by index in
 * QualitySettings.names; callers run it again after changing quality.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class GraphicsStatusHandler : MonoBehaviour
    {
        public Text currentQualitySettingText;

        public void SetGraphicsStatus()
        {
            SetCurrentQualityText();
        }

        private void SetCurrentQualityText()
        {
            int cQualityLevel = QualitySettings.GetQualityLevel();
            currentQualitySettingText.text = "Current quality level: " + QualitySettings.names[cQualityLevel];
        }
    }
}
