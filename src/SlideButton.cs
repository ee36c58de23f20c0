/*
 * A Unity UI Button that animates on selection with DOTween: the slider image slides across the
 * button, the label recolors, the whole button shifts sideways, and the normal background empties
 * as the highlight background fills. Hovering selects the button, so mouse and navigation trigger
 * the same animation, and deselecting plays the reverse back to the recorded start position.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
    public class SlideButton : Button
    {
        // inspector
        public Image ButtonNormal;
        public Image ButtonHighlight;
        public Image Slider;
        public TextMeshProUGUI Label;

        public Sprite ButtonSpriteNormal;
        public Sprite ButtonSpriteHighlight;
        public Sprite SliderSpriteNormal;
        public Sprite SliderSpriteHighlight;
        public Color TextColorNormal;
        public Color TextColorHighlight;

        public float SlideDuration;
        public Ease SlideEase;

        public float SliderOffset;
        public float SlideDistance;

        private Vector2 m_StartPos;
        /*
         * Awake
         */
        protected override void Awake()
        {
            // Overwrites the inspector values for Slider, Label, the normal slider sprite and the
            // normal text color with what is found on the children, which requires a child named
            // Slider.
            Slider = transform.Find("Slider").GetComponent<Image>();
            Label = transform.GetComponentInChildren<TextMeshProUGUI>();
            navigation = navigation;
            SliderSpriteNormal = Slider.sprite;
            TextColorNormal = Label.color;
            // Captured once, so the deselect tween always returns here even after repeated
            // selections.
            m_StartPos = (transform as RectTransform).anchoredPosition;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            Select();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            OnSelectTransition();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            OnDeselectTransition();
        }

        /*
         * Visual stuffs
         */
        private void OnSelectTransition()
        {
            ButtonNormal.fillOrigin = 1;
            ButtonHighlight.fillOrigin = 0;

            var sequence = DOTween.Sequence();

            // Moves the slider toward the positive-x edge, inset by SliderOffset: a 300-wide
            // button, 40-wide slider and offset 10 give 150 - (20 + 10) = 120; deselect uses the
            // negated value, -120.
            float offset = (transform as RectTransform).sizeDelta.x / 2
                - (Slider.rectTransform.sizeDelta.x / 2 + SliderOffset);

            // The sprite swaps at the start, then every Join runs alongside the slider move with
            // the same duration and ease.
            sequence.AppendCallback(delegate { Slider.sprite = SliderSpriteHighlight; });
            sequence.Append(Slider.rectTransform.DOAnchorPosX(offset, SlideDuration).SetEase(SlideEase));
            sequence.Join(Label.DOColor(TextColorHighlight, SlideDuration).SetEase(SlideEase));
            sequence.Join((transform as RectTransform).DOAnchorPosX(m_StartPos.x + SlideDistance, SlideDuration).SetEase(SlideEase));
            sequence.Join(ButtonNormal.DOFillAmount(0, SlideDuration).SetEase(SlideEase));
            sequence.Join(ButtonHighlight.DOFillAmount(1, SlideDuration).SetEase(SlideEase));
        }

        private void OnDeselectTransition()
        {
            ButtonNormal.fillOrigin = 1;
            ButtonHighlight.fillOrigin = 0;

            var sequence = DOTween.Sequence();

            float offset = -(transform as RectTransform).sizeDelta.x / 2
                + (Slider.rectTransform.sizeDelta.x / 2 + SliderOffset);

            sequence.AppendCallback(delegate { Slider.sprite = SliderSpriteNormal; });
            sequence.Append(Slider.rectTransform.DOAnchorPosX(offset, SlideDuration).SetEase(SlideEase));
            sequence.Join(Label.DOColor(TextColorNormal, SlideDuration).SetEase(SlideEase));
            sequence.Join((transform as RectTransform).DOAnchorPosX(m_StartPos.x, SlideDuration).SetEase(SlideEase));
            sequence.Join(ButtonNormal.DOFillAmount(1, SlideDuration).SetEase(SlideEase));
            sequence.Join(ButtonHighlight.DOFillAmount(0, SlideDuration).SetEase(SlideEase));
        }
    }
}
