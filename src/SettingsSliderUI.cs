/*
 * Implements a settings slider whose left/right navigation nudges the value by 0.05 instead of
 * moving focus, raising OnChanged with the value after each nudge or drag. Up navigation goes to
 * upSelectableOverride when one is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Reptile
{
    [System.Serializable]
    public class OnSliderValueChangedEvent : UnityEvent<float> { };

    public class SettingsSliderUI : Slider
    {
        public TextMeshProUGUI text;

        public OnSliderValueChangedEvent OnChanged = new OnSliderValueChangedEvent();

        public Selectable upSelectableOverride;

        public override Selectable FindSelectableOnDown()
        {
            return base.FindSelectableOnDown();
        }

        public override Selectable FindSelectableOnUp()
        {
            if (upSelectableOverride != null)
            {
                return upSelectableOverride;
            }

            return base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnLeft()
        {
            // Slider's value setter clamps to its range, so stepping past an end leaves the value
            // there, while OnChanged still fires with it.
            value = value - 0.05f;
            ValueChanged();
            return null;
        }

        public override Selectable FindSelectableOnRight()
        {
            value = value + 0.05f;
            ValueChanged();
            return null;
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);
            // Reports after the base class has updated the value from the pointer.
            ValueChanged();
        }

        private void ValueChanged()
        {
            if (OnChanged != null)
            {
                OnChanged.Invoke(value);
            }
        }
    }
}
