/*
 * Scroll list for music. It maps each list position to a track through musicAlfabeticList, hands
 * each new button the music app, stacks buttons vertically, and can move the selection to a given
 * unlockable. FindAndMoveTo steps the selection one entry at a time when the target lies inside
 * the assigned window; otherwise it re-bases the window around the target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile.Phone
{
    public class MusicPlayerTrackList : PhoneScroll
    {
        /// <summary>
        /// List position to track index; the app fills it with 0..n-1.
        /// </summary>
        public List<int> musicAlfabeticList;

        [SerializeField] private float BUTTON_SPACING = 75;
        [SerializeField]
        private float BUTTON_TOP_OFFSET;
        [SerializeField]
        private AppMusicPlayer m_MusicApp;

        protected override void OnButtonCreated(PhoneScrollButton newButton)
        {
            (newButton as MusicPlayerTrackButton).SetMusicApp(m_MusicApp);
            base.OnButtonCreated(newButton);
        }

        protected override void SetButtonContent(PhoneScrollButton button, int contentIndex)
        {
            (button as MusicPlayerTrackButton).SetContent(m_MusicApp.GetMusicTrack(musicAlfabeticList[contentIndex]));
        }

        protected override void SetButtonPosition(PhoneScrollButton button, float posIndex)
        {
            float singleButtonHeight = m_AppButtonPrefab.RectTransform().sizeDelta.y + BUTTON_SPACING;
         
            var rectTransform = (button as PhoneScrollButton).RectTransform();
            // y is the top offset minus (posIndex - SCROLL_RANGE / 2) rows of button height plus
            // spacing, so rows below the middle index go down. Half a row is subtracted when
            // SCROLL_RANGE is even.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, BUTTON_TOP_OFFSET + -(posIndex - (SCROLL_RANGE / 2)) * singleButtonHeight - (SCROLL_RANGE % 2 == 0 ? (singleButtonHeight / 2) : 0f));
        }

        public void FindAndMoveTo(AUnlockable unlockable, AudioManager m_AudioManager)
        {
            int index = -1;
            for(int i = 0; i < musicAlfabeticList.Count; i++)
            {
                if (m_MusicApp.GetMusicTrack(musicAlfabeticList[i]).Uid == unlockable.Uid)
                {
                    index = i;
                    break;
                }
            }

            // Inside the window, Move is called once per entry of difference, in the direction
            // cast from its sign; going from content index 3 to 6 gives three moves.
            if (index >= m_ButtonAssignStartIndex && index < m_ButtonAssignStartIndex + SCROLL_RANGE)
            {
                var jumps = index - GetContentIndex();
                var direction = (ScrollDirection)Mathf.Sign(jumps);
                for (int i = 0, r = Mathf.Abs(jumps); i < r; i++)
                {
                    Move(direction, m_AudioManager);
                }
            }
            else
            {
                // Otherwise the window start is clamped to 0..m_ContentLength - SCROLL_RANGE. The
                // selector is placed at the target's offset inside the window, and the contents
                // are reassigned before reselecting.
                m_ButtonAssignStartIndex = Mathf.Clamp(index, 0, m_ContentLength - SCROLL_RANGE);
                DeselectButton(m_SelectorPos);
                m_SelectorPos = index - m_ButtonAssignStartIndex;
                UpdateButtonContents();
                SelectButton(m_SelectorPos, false, false);
            }
        }
    }
}
