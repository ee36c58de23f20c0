/*
 * Lays out the email app's EmailCard buttons in a vertical list and fills each card with the email
 * at its content index from the AppEmail's list.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class EmailScrollView : PhoneScroll
    {
        //Layout
        [Header("Layout customization")]
        [SerializeField] public float BUTTON_SPACING = 10f;
        [SerializeField] private float BUTTON_TOP_OFFSET;

        //Components
        [Header("Components")]
        [SerializeField] private AppEmail m_AppEmail;


        public float ButtonY(float posIndex)
        {
            // Example: card height 100, spacing 10 and SCROLL_RANGE 4 give a step of 110. posIndex
            // 0 returns BUTTON_TOP_OFFSET + 220 - 55 = offset + 165, and posIndex 2 returns offset
            // - 55. The half-step shift for an even range centres the visible buttons around
            // BUTTON_TOP_OFFSET.
            float buttonHeight = m_AppButtonPrefab.RectTransform().sizeDelta.y + BUTTON_SPACING;
            return BUTTON_TOP_OFFSET + -(posIndex - SCROLL_RANGE / 2) * buttonHeight - ((SCROLL_RANGE % 2 == 0) ? buttonHeight / 2 : 0);
        }

        protected override void SetButtonContent(PhoneScrollButton button, int contentIndex)
        {
            // Cards whose index is past the end of the email list keep whatever content they had
            // before.
            if (contentIndex < m_AppEmail.Emails.Count)
                (button as EmailCard).SetContent(m_AppEmail.Emails[contentIndex]);
        }

        protected override void SetButtonPosition(PhoneScrollButton button, float posIndex)
        {
            button.RectTransform().anchoredPosition = new Vector2(button.RectTransform().anchoredPosition.x, ButtonY(posIndex));
        }
        
        /// <summary>
        /// Resets the assignment start index and the active scroll, sets a new content length, then
        /// refreshes button contents without calling SetButtonPosition.
        /// </summary>
        public void SetListContentWithoutPosition(int contentLength)
        {
            m_ButtonAssignStartIndex = 0;
            m_ActiveScroll = null;
            m_ContentLength = contentLength;
            UpdateButtonContents();
        }

      
    }
}
