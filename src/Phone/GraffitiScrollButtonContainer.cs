/*
 * Frame for a graffiti image that switches its container sprite on selection and fades a dimming
 * overlay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class GraffitiScrollButtonContainer : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] m_ContainerSprites;
        [SerializeField]
        private Image m_ContainerImage;
        [SerializeField]
        private Image m_DimOverlay;

        [SerializeField]
        private RawImage m_RawImage;
        [SerializeField]
        private AspectRatioFitter m_AspectRatioFitter;

        public void SetImage(Texture texture)
        {
            m_RawImage.texture = texture;
            // Float division keeps fractional ratios, such as 0.5 for 256x512.
            m_AspectRatioFitter.aspectRatio = texture.width / (float)texture.height;
        }

        /// <summary>
        /// Convert.ToInt32 maps false to 0 and true to 1, so two container sprites are needed.
        /// </summary>
        public void SetSelected(bool isSelected) => m_ContainerImage.sprite = m_ContainerSprites[System.Convert.ToInt32(isSelected)];

        public void SetDimOpacity(float alpha, float fadeDuration = 0f)
        {
            m_DimOverlay.DOFade(alpha, fadeDuration).SetEase(Ease.Linear);
        }
    }
}
