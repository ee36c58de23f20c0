/*
 * Scroll-list button for one graffiti entry that shows the entry's title, size and texture.
 * Selecting or deselecting it swaps its base sprite and exchanges its two label colours.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class GraffitiScrollButton : PhoneScrollUnlockableButton
    {
        /// <summary>
        /// Index 0 is the deselected sprite and index 1 the selected one.
        /// </summary>
        [SerializeField]
        private Sprite[] m_BaseSprites;
        /// <summary>
        /// Two colours: deselected, the title uses [0] and the size uses [1]; selected, they swap.
        /// </summary>
        [SerializeField]
        private Color[] m_TextColors;
        [SerializeField]
        private Image m_BaseImage;
        [SerializeField]
        private Image m_DimOverlay;

        [SerializeField]
        private RawImage m_GraffitiImage;
        [SerializeField]
        private AspectRatioFitter m_AspectRatioFitter;

        [SerializeField]
        private TextMeshProUGUI m_TitleLabel;
        [SerializeField]
        private TextMeshProUGUI m_SizeLabel;

        protected override void OnCreate()
        {
            m_BaseImage.sprite = m_BaseSprites[0];
            m_TitleLabel.color = m_TextColors[0];
            m_SizeLabel.color = m_TextColors[1];
        }

        public override void SetContent(AUnlockable content)
        {
            base.SetContent(content);
            var graffitiEntry = AssignedContent as GraffitiAppEntry;
            m_TitleLabel.text = graffitiEntry.Title;
            m_SizeLabel.text = graffitiEntry.Size.ToString();
            // M and L get a 256x256 box and XL gets 256x175; any other size keeps its previous
            // sizeDelta.
            switch (graffitiEntry.Size)
            {
                case GraffitiSize.M:
                    m_GraffitiImage.rectTransform.sizeDelta = new Vector2(256, 256);
                    break;
                case GraffitiSize.L:
                    m_GraffitiImage.rectTransform.sizeDelta = new Vector2(256, 256);
                    break;
                case GraffitiSize.XL:
                    m_GraffitiImage.rectTransform.sizeDelta = new Vector2(256, 175);
                    break;
            }

            Texture texture = (AssignedContent as GraffitiAppEntry).GraffitiTexture;
            m_GraffitiImage.texture = texture;
            // Float division gives the true ratio; for example, 512x256 gives 2 rather than being
            // truncated.
            m_AspectRatioFitter.aspectRatio = texture.width / (float)texture.height;
        }

        protected override void OnSelect(bool skipAnimations = false)
        {
            m_BaseImage.sprite = m_BaseSprites[1];
            m_TitleLabel.color = m_TextColors[1];
            m_SizeLabel.color = m_TextColors[0];
        }

        protected override void OnDeselect(bool skipAnimations = false)
        {
            m_BaseImage.sprite = m_BaseSprites[0];
            m_TitleLabel.color = m_TextColors[0];
            m_SizeLabel.color = m_TextColors[1];
        }

        public void SetDimOpacity(float alpha, float fadeDuration = 0f)
        {
            // Fades the overlay linearly; AppGraffiti uses 0.7 while the info panel is open and 0
            // to clear it.
            m_DimOverlay.DOFade(alpha, fadeDuration).SetEase(Ease.Linear);
        }
    }
}
