/*
 * Menu entry that drives a TextMeshProSlider from the keyboard or gamepad. Left and right
 * navigation move the slider handle one step instead of moving focus, because returning null keeps
 * the selection on this entry. Submit or click first runs the base button behaviour, including any
 * delayed press, and then toggles the slider between its minimum and its default.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
    public class OptionsSliderButton : TextMeshProMenuButton
    {

        #region 29f3978f-2e9c-49df-aaa8-16671456b024
        /// <summary>
        /// The handle moves as a side effect of the lookup, and the null result means horizontal
        /// input never selects a neighbour; up and down navigation keep the base behaviour.
        /// </summary>
        public override Selectable FindSelectableOnLeft()
        {
            MoveSliderHandleLeft();
            return null;
        }

        public override Selectable FindSelectableOnRight()
        {
            MoveSliderHandlerRight();
            return null;
        }
        #endregion

        #region eea1b193-2654-431c-a7ef-7a8f54ab0ba3
        public override void OnSubmit(BaseEventData eventData)
        {
            base.OnSubmit(eventData);
            OnSliderSubmit();
        }
        #endregion

        #region 8f5c5c72-bcdf-42ad-8b61-8928466a3f32
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            OnSliderSubmit();
        }
        #endregion

        #region caff0824-8c16-4a56-b0fe-7be41ad43040
        /// <summary>
        /// Acts as a toggle. With a range of 0 to 10, a value of 0 resets to 5, and any other value
        /// drops to 0.
        /// </summary>
        private void OnSliderSubmit()
        {
            if (slider.IsAtMinValue)
            {
                slider.ResetToDefaultValue();
            }
            else
            {
                slider.SetToMinimalValue();
            }
        }
        #endregion

        #region 6e5a33cb-740b-497f-b309-f69b552715d1
        private void MoveSliderHandleLeft()
        {
            slider.MoveSliderHandleLeft();
        }
        #endregion

        #region 09dbaef0-3b73-40fe-8d30-0ecb3ab6a406
        private void MoveSliderHandlerRight()
        {
            slider.MoveSliderHandleRight();
        }
        #endregion

        [SerializeField]
        private TextMeshProSlider slider = default;
    }
}
