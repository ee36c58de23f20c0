using System.Collections.Generic;
using UnityEngine;

namespace Reptile.Phone
{
    public class GraffitiScrollView : PhoneScroll
    {
        [SerializeField] private float BUTTON_SPACING = 10f;
        [SerializeField] private float BUTTON_TOP_OFFSET;
        [SerializeField] private AppGraffiti m_AppGraffiti;

        protected override void SetButtonContent(PhoneScrollButton button, int contentIndex)
        {
            (button as GraffitiScrollButton).SetContent(m_AppGraffiti.GraffitiArt[contentIndex]);
        }

        /// <summary>
        /// Rows go down from BUTTON_TOP_OFFSET, one button height plus spacing apart.
        /// </summary>
        protected override void SetButtonPosition(PhoneScrollButton button, float posIndex)
        {
            float buttonHeight = m_AppButtonPrefab.RectTransform().sizeDelta.y + BUTTON_SPACING;
            RectTransform rectTransform = button.RectTransform();
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, BUTTON_TOP_OFFSET - posIndex * buttonHeight);
        }

        /// <summary>
        /// Selects the entry of the list that holds the unlockable. Inside the window the selector
        /// steps there; otherwise the window jumps so the entry is shown, as near the top as the
        /// end of the list allows. An unlockable not in the list changes nothing.
        /// </summary>
        public void FindAndMoveTo(AUnlockable unlockable, List<GraffitiAppEntry> graffiti, AudioManager audioManager)
        {
            int index = graffiti.FindIndex(entry => entry.Uid == unlockable.Uid);
            if (index < 0)
            {
                return;
            }

            if (index >= m_ButtonAssignStartIndex && index < m_ButtonAssignStartIndex + SCROLL_RANGE)
            {
                int jumps = index - m_SelectorPos - m_ButtonAssignStartIndex;
                ScrollDirection direction = jumps < 0 ? ScrollDirection.Previous : ScrollDirection.Next;
                for (int i = 0; i < Mathf.Abs(jumps); i++)
                {
                    Move(direction, audioManager);
                }
            }
            else
            {
                m_ButtonAssignStartIndex = Mathf.Max(0, Mathf.Min(index, m_ContentLength - SCROLL_RANGE));
                m_SelectorPos = index - m_ButtonAssignStartIndex;
                UpdateButtonContents();
                SelectButton(m_SelectorPos);
            }
        }
    }
}
