using DG.Tweening;
using UnityEngine;

namespace Reptile.Phone
{
    /// <summary>
    /// A vertical list of app buttons over content longer than the screen. SCROLL_RANGE buttons
    /// show the window of content that starts at m_ButtonAssignStartIndex; one overflow button
    /// above and one below carry the neighbouring content while the window slides. The selector
    /// moves inside the window, the window scrolls at its edges and the list wraps at its ends.
    /// </summary>
    public abstract class PhoneScroll : MonoBehaviour
    {
        public enum ScrollDirection
        {
            Previous = -1,
            Next = 1
        }

        private const int OVERFLOW_BUTTONS = 1;
        private const float SCROLL_DURATION = 0.1f;
        private const float HOLD_SCALE = 0.95f;

        [Header("Scroll")]
        [SerializeField] protected int SCROLL_RANGE = 5;
        [SerializeField] protected PhoneScrollButton m_AppButtonPrefab;

        protected int m_ContentLength;
        protected int m_ButtonAssignStartIndex;
        protected int m_SelectorPos;
        protected Tween m_ActiveScroll;

        private PhoneScrollButton[] m_Buttons = new PhoneScrollButton[0];

        public PhoneScrollButton SelectedButtton { get; private set; }

        #region Setup

        /// <summary>
        /// Creates the buttons from the prefab, the overflow ones included, under this object.
        /// </summary>
        public void InitalizeScrollView()
        {
            m_Buttons = new PhoneScrollButton[SCROLL_RANGE + 2 * OVERFLOW_BUTTONS];
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                PhoneScrollButton button = Instantiate(m_AppButtonPrefab, transform);
                button.gameObject.SetActive(true);
                m_Buttons[i] = button;
                OnButtonCreated(button);
            }
            SetListContent(0);
        }

        protected virtual void OnButtonCreated(PhoneScrollButton newButton)
        {
            newButton.Create();
        }

        protected abstract void SetButtonContent(PhoneScrollButton button, int contentIndex);

        protected abstract void SetButtonPosition(PhoneScrollButton button, float posIndex);

        #endregion

        #region Content

        /// <summary>
        /// New content: the window and the selector go back to the first entry.
        /// </summary>
        public void SetListContent(int contentLength)
        {
            m_ContentLength = contentLength;
            m_ButtonAssignStartIndex = 0;
            m_SelectorPos = 0;
            UpdateButtonContents();
            PlaceButtons(0f);
            SelectButton(0, true);
        }

        /// <summary>
        /// Changed content: the selection stays where it was, pulled back inside a shorter list.
        /// </summary>
        public void UpdateListContent(int contentLength)
        {
            m_ContentLength = contentLength;
            m_ButtonAssignStartIndex = Mathf.Max(0, Mathf.Min(m_ButtonAssignStartIndex, contentLength - SCROLL_RANGE));
            m_SelectorPos = Mathf.Max(0, Mathf.Min(m_SelectorPos, contentLength - 1 - m_ButtonAssignStartIndex));
            UpdateButtonContents();
            SelectButton(m_SelectorPos, true);
        }

        /// <summary>
        /// Gives every button the content of its place in the window and hides buttons that have
        /// none. A scroll still running is finished first, which puts the buttons in their places.
        /// </summary>
        protected void UpdateButtonContents()
        {
            if (m_ActiveScroll != null)
            {
                m_ActiveScroll.Kill();
                m_ActiveScroll = null;
                PlaceButtons(0f);
            }
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                int contentIndex = m_ButtonAssignStartIndex + i - OVERFLOW_BUTTONS;
                bool hasContent = contentIndex >= 0 && contentIndex < m_ContentLength;
                m_Buttons[i].gameObject.SetActive(hasContent);
                if (hasContent)
                {
                    SetButtonContent(m_Buttons[i], contentIndex);
                }
            }
        }

        private void PlaceButtons(float offset)
        {
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                SetButtonPosition(m_Buttons[i], i - OVERFLOW_BUTTONS + offset);
            }
        }

        #endregion

        #region Selection

        /// <summary>
        /// One step through the list. Past either end the list wraps to the other end.
        /// </summary>
        public void Move(ScrollDirection direction, AudioManager audioManager)
        {
            if (m_ContentLength == 0)
            {
                return;
            }
            int step = (int)direction;
            int target = GetContentIndex() + step;
            DeselectButton(m_SelectorPos);
            if (target < 0 || target >= m_ContentLength)
            {
                target = target < 0 ? m_ContentLength - 1 : 0;
                m_ButtonAssignStartIndex = Mathf.Max(0, Mathf.Min(target, m_ContentLength - SCROLL_RANGE));
                m_SelectorPos = target - m_ButtonAssignStartIndex;
                UpdateButtonContents();
                PlaceButtons(0f);
            }
            else if (m_SelectorPos + step >= 0 && m_SelectorPos + step < SCROLL_RANGE)
            {
                m_SelectorPos += step;
            }
            else
            {
                // The window slides one entry; the buttons start where their new content was
                // shown and glide into their places.
                m_ButtonAssignStartIndex += step;
                UpdateButtonContents();
                float offset = step;
                PlaceButtons(offset);
                m_ActiveScroll = DOTween.To(() => offset, x => { offset = x; PlaceButtons(x); }, 0f, SCROLL_DURATION).SetEase(Ease.OutQuad);
            }
            SelectButton(m_SelectorPos);
            audioManager.PlaySfxGameplay(SfxCollectionID.PhoneSfx, AudioClipID.FlipPhone_Select);
        }

        public void SelectButton(int selectorPos, bool skipAnimations = false, bool deselectPrevious = true)
        {
            PhoneScrollButton button = GetButtonAtSelectorPos(selectorPos);
            if (deselectPrevious && SelectedButtton != null && SelectedButtton != button)
            {
                SelectedButtton.Deselect(skipAnimations);
            }
            m_SelectorPos = selectorPos;
            SelectedButtton = button;
            if (button != null)
            {
                button.Select(skipAnimations);
            }
        }

        public void DeselectButton(int selectorPos, bool skipAnimations = false)
        {
            PhoneScrollButton button = GetButtonAtSelectorPos(selectorPos);
            if (button != null)
            {
                button.Deselect(skipAnimations);
            }
        }

        private PhoneScrollButton GetButtonAtSelectorPos(int selectorPos)
        {
            int index = selectorPos + OVERFLOW_BUTTONS;
            return index >= 0 && index < m_Buttons.Length ? m_Buttons[index] : null;
        }

        /// <summary>
        /// The selected button shrinks a little while the confirm button is held...
        /// </summary>
        public void HoldAnimationSelectedButton()
        {
            ScaleSelectedButton(HOLD_SCALE);
        }

        /// <summary>
        /// ...and springs back when it is released.
        /// </summary>
        public void ActivateAnimationSelectedButton()
        {
            ScaleSelectedButton(1f);
        }

        private void ScaleSelectedButton(float scale)
        {
            if (SelectedButtton != null)
            {
                SelectedButtton.RectTransform().DOScale(scale, SCROLL_DURATION).SetEase(Ease.OutQuad);
            }
        }

        #endregion

        private void Update()
        {
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                if (m_Buttons[i].gameObject.activeSelf)
                {
                    m_Buttons[i].UpdateButton();
                }
            }
        }

        #region Queries

        public int GetContentIndex() => m_ButtonAssignStartIndex + m_SelectorPos;

        public int GetSelectorPos() => m_SelectorPos;

        /// <summary>
        /// The buttons in screen order: the overflow buttons above first, then the window.
        /// </summary>
        public PhoneScrollButton[] GetButtons() => m_Buttons;

        public PhoneScrollButton GetButtonByAbsoluteIndex(int index) => m_Buttons[index];

        /// <summary>
        /// How many buttons sit above the window, so button i shows window place i minus this.
        /// </summary>
        public int GetOverflowButtonAmount() => OVERFLOW_BUTTONS;

        #endregion
    }
}
