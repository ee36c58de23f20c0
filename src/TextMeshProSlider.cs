/*
 * Extends the uGUI Slider with discrete stepping and reset helpers for menu options. Left and
 * right moves change the value by one. Submit either resets to half the range or jumps to the
 * minimum. Each change also invokes onValueChanged explicitly.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class TextMeshProSlider : Slider, ITextSelectable
    {

        #region 0a49b648-0839-44cf-bab1-7002a5701ae1
        public void ResetSelectableState()
        {
            OnHandleRemoveSliderHighlight();
        }
        #endregion

        #region 01c8ddc3-b46a-46ab-a473-e90861c4cc77
        public void DisableSelectableAsRaycastTarget()
        {
            if (image == null)
            {
                return;
            }

            image.raycastTarget = false;
        }
        #endregion

        #region c256ec31-67fb-4b42-91a0-d9ffa7d6ffc8
        public void EnableSelectableAsRaycastTarget()
        {
            if (image == null)
            {
                return;
            }

            image.raycastTarget = true;
        }
        #endregion

        #region 0971e284-3646-437a-8478-5e06a028edac
        /// <summary>
        /// Divides value by maxValue minus minValue and returns 0 for an empty range. With min 0,
        /// max 10 and value 5 this gives 0.5.
        /// </summary>
        public Single CalculatePercentile()
        {
            Single sliderRange = CalculateSliderRange();

            if (sliderRange == 0.0F)
            {
                return 0.0F;
            }

            return this.value / sliderRange;
        }
        #endregion

        #region 1b5208b6-8b6a-4442-9928-19cd136c27ab
        /// <summary>
        /// Scales a 0 to 1 input by the range and rounds: range 10 and 0.37 gives 4. Mathf.Round
        /// sends halves to the even integer, so 0.25 of 10 gives 2.
        /// </summary>
        public void SetSliderValue(Single valueToSet)
        {
            Single sliderRange = CalculateSliderRange();

            this.value = (Single) Mathf.Round(sliderRange * valueToSet);
        }
        #endregion

        #region 9562be15-d0e9-4e4f-9d05-ac56dfa8b2da
        /// <summary>
        /// Steps by exactly 1 whatever the wholeNumbers setting is. At minValue it returns without
        /// firing the event.
        /// </summary>
        public void MoveSliderHandleLeft()
        {
            if (value == minValue)
            {
                return;
            }

            this.value--;
            onValueChanged?.Invoke(value);
        }
        #endregion

        #region 0f15147a-9f1d-4d82-862c-4a3059f85a77
        /// <summary>
        /// The Slider value setter clamps to the range, so a value of 9.5 with max 10 ends at 10.
        /// </summary>
        public void MoveSliderHandleRight()
        {
            if (value == maxValue)
            {
                return;
            }

            this.value++;
            onValueChanged?.Invoke(value);
        }
        #endregion

        #region 7008bf54-45d5-423f-a518-9f05dfdb08fd
        public void SetToMinimalValue()
        {
            value = minValue;
            onValueChanged?.Invoke(value);
        }
        #endregion

        #region bb24b486-0b9b-4271-84db-4b95d4208391
        /// <summary>
        /// The default is half the range, rounded: range 10 gives 5, and range 5 gives 2 because
        /// 2.5 rounds to even. The result is not offset by minValue.
        /// </summary>
        public void ResetToDefaultValue()
        {
            value = Mathf.Round((CalculateSliderRange() * 0.5F));
            onValueChanged?.Invoke(value);
        }
        #endregion

        #region dd3906dc-c978-408d-9806-5827681c75d3
        private void OnHandleRemoveSliderHighlight()
        {
        }
        #endregion

        #region 243fadc7-d09e-4f51-8477-ebd657514d8c
        private Single CalculateSliderRange()
        {
            return maxValue - minValue;
        }
        #endregion

        #region 6f401d53-dd45-45b6-a65b-23cabfc13d71
        // There is no lower than min value for a slider.
        public Boolean IsAtMinValue => value == minValue;
        #endregion
    }
}
