/*
 * Implements a settings control that cycles through a list of option strings, shows the current
 * one on a TextMeshPro label and raises OnChanged with the new string. Left/right navigation and
 * the two arrow buttons both step the index with wraparound. Returning null from the navigation
 * overrides keeps focus on the control. SetupOptions replaces the list and index and updates the
 * label without raising OnChanged.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Reptile
{
    [System.Serializable]
    public class OnMultiOptionsUIChangedEvent : UnityEvent<string> { };

    public class SettingsMultiOptionsUI : Selectable
    {
        public List<string> options = new List<string>();
        public TextMeshProUGUI text;
        public Button leftArrow;
        public Button rightArrow;

        public OnMultiOptionsUIChangedEvent OnChanged = new OnMultiOptionsUIChangedEvent();

        private string currentOption;
        public int currentIndex;

        protected override void Awake()
        {
            base.Awake();

            // Awake reads options[0], so the list must hold at least one entry by then.
            currentOption = options[0];

            // The arrows reuse the navigation overrides, so a click behaves exactly like pressing
            // left or right.
            leftArrow.onClick.AddListener(() => { FindSelectableOnLeft(); });
            rightArrow.onClick.AddListener(() => { FindSelectableOnRight(); });
        }

        protected override void OnDestroy()
        {
            leftArrow.onClick.RemoveAllListeners();
            rightArrow.onClick.RemoveAllListeners();
        }

        public override Selectable FindSelectableOnLeft()
        {
            SetNewOption(false);
            return null;
        }

        public override Selectable FindSelectableOnRight()
        {
            SetNewOption(true);
            return null;
        }

        private void SetNewOption(bool increase)
        {
            if (increase)
            {
                currentIndex++;
                // With 3 options, stepping right from 2 goes to 0, and stepping left from 0 goes
                // to 2.
                if (currentIndex == options.Count)
                {
                    currentIndex = 0;
                }
            }
            else
            {
                currentIndex--;
                if (currentIndex < 0)
                {
                    currentIndex = options.Count - 1;
                }
            }

            UpdateCurrentOption(currentIndex);

            if (OnChanged != null)
            {
                OnChanged.Invoke(currentOption);
            }
        }

        public void SetupOptions(List<string> newOptions, int newIndex)
        {
            options = newOptions;
            currentIndex = newIndex;
            // newIndex must be within newOptions; it is used directly as the list index.
            currentOption = options[currentIndex];
            text.text = currentOption;
        }

        /// <summary>
        /// Refreshes currentOption and the label from the currentIndex field.
        /// </summary>
        public void UpdateCurrentOption(int index)
        {
            currentOption = options[currentIndex];
            text.text = currentOption;
        }
    }
}
