/*
 * Drives the panel that opens one email: it fills a header with sender and subject, then shows the
 * body one page at a time. Awake builds four paused DOTween sequences that are reused through
 * Restart. The open sequence slides the panel in, grows the message area and shows the first page.
 * The close sequence reverses that and deactivates the object. Each arrow sequence nudges its
 * arrow, redraws the page, then updates arrow visibility. PageUp and PageDown change the page
 * index before restarting an arrow sequence, so the sequence's callback shows the new page.
 * Language changes refresh the header and, unless the panel is closed or closing, the current
 * page.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class EmailMessagePanel : MonoBehaviour
    {

        //Header
        [Header("Header")]
        [SerializeField] private TextMeshProUGUI senderText;
        [SerializeField] private TextMeshProUGUI subjectText;
        [SerializeField] private Image senderAvatar;

        //Message
        [Space]
        [Header("Message")]

        [SerializeField] private RectTransform messageRectTransform;
        [SerializeField] private TextMeshProUGUI messageArea;
        [SerializeField] private HackerText messageAreaHackerText;

        [SerializeField] private RectTransform upArrow;
        [SerializeField] private RectTransform downArrow;

        [Space]

        [SerializeField] private Vector2 messageStartScale = Vector2.zero;
        /// <summary>
        /// Used as the duration of the panel's vertical slide in both the open and the close
        /// sequence.
        /// </summary>
        [SerializeField] private float messageRevealTime = 0.2f;

        [SerializeField] private Vector2 panelStartPosition = new Vector2(0f, 520f);

        /// <summary>
        /// Used as the duration of the message area's resize in both the open and the close
        /// sequence.
        /// </summary>
        [SerializeField] private float panelRevealTime = 0.3f;
        [SerializeField] private float arrowAnimationTime = 0.1f;
        [SerializeField] private float arrowPositionOffset = 50f;

        //Other

        [Space]
        [Header("Other")]
        [SerializeField] private PhoneContacts phoneContacts;

        [SerializeField] private bool alwaysShowHackerText = false;

        private IGameTextLocalizer localizer;

        private RectTransform rectTransform;
        /// <summary>
        /// Awake replaces this default with the message area's authored size, which is the size the
        /// area grows to on open.
        /// </summary>
        private Vector2 messageEndScale = new Vector2(0f, 1240f);

        private EmailMessage currentEmail;

        /// <summary>
        /// This is a zero-based index into currentEmail.message, kept within 0 to messagePageCount
        /// - 1 by PageUp and PageDown.
        /// </summary>
        private int messageCurrentPage;
        private int messagePageCount;
        //used for localization
        internal string subjectLocalizationKey;
        internal string textLocalizationKey;
        //Animations
        private Sequence openPanelSequence;
        private Sequence closePanelSequence;
        private Sequence arrowUpSequence;
        private Sequence arrowDownSequence;

        private Vector2 originalPositionUpArrow;
        private Vector2 originalPositionDownArrow;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            //Reveal 
            openPanelSequence = DOTween.Sequence();
            // The sequences are paused and kept alive instead of auto-killed, so Restart can
            // replay them every time the panel opens, closes or turns a page.
            openPanelSequence.Pause();
            openPanelSequence.SetAutoKill(false);
            // The authored size is captured here, before the open callback shrinks the area to
            // messageStartScale.
            messageEndScale = messageRectTransform.sizeDelta;

            openPanelSequence.AppendCallback(() =>
            {
                // Resetting position and size at the start of the sequence means every Restart
                // begins collapsed and offscreen, even after an interrupted close.
                rectTransform.anchoredPosition = panelStartPosition;
                messageRectTransform.sizeDelta = messageStartScale;

                gameObject.SetActive(true);
                upArrow.gameObject.SetActive(false);
                downArrow.gameObject.SetActive(true);
            });

            openPanelSequence.Append(rectTransform.DOAnchorPosY(0f, messageRevealTime).SetDelay(0.1f));
            openPanelSequence.Append(messageRectTransform.DOSizeDelta(messageEndScale, panelRevealTime));
            // The first page always plays the hacker-text animation; later pages play it only when
            // alwaysShowHackerText is set.
            openPanelSequence.AppendCallback(() => UpdatePage(true));
            openPanelSequence.AppendCallback(() => SetArrows());

            //Close
            closePanelSequence = DOTween.Sequence();
            closePanelSequence.Pause();
            closePanelSequence.SetAutoKill(false);

            // The text animation's coroutines are stopped before the text is hidden, so they do
            // not keep writing into it while the panel collapses.
            closePanelSequence.AppendCallback(() => messageAreaHackerText.StopAllCoroutines());
            closePanelSequence.AppendCallback(() => messageArea.gameObject.SetActive(false));
            closePanelSequence.Append(messageRectTransform.DOSizeDelta(messageStartScale, panelRevealTime));
            closePanelSequence.Append(rectTransform.DOAnchorPosY(panelStartPosition.y, messageRevealTime));
            closePanelSequence.AppendCallback(() => gameObject.SetActive(false));

            //Arrows

            originalPositionUpArrow = upArrow.anchoredPosition;

            arrowUpSequence = DOTween.Sequence();
            arrowUpSequence.SetAutoKill(false);
            arrowUpSequence.Pause();
            arrowUpSequence.Append(upArrow.DOAnchorPosY(originalPositionUpArrow.y + arrowPositionOffset, arrowAnimationTime));
            // By now PageUp has already lowered messageCurrentPage, so the text changes while the
            // arrow is at its offset position.
            arrowUpSequence.AppendCallback(() => UpdatePage(alwaysShowHackerText));
            arrowUpSequence.Append(upArrow.DOAnchorPosY(originalPositionUpArrow.y, arrowAnimationTime));
            arrowUpSequence.AppendCallback(() => SetArrows());

            originalPositionDownArrow = downArrow.anchoredPosition;

            arrowDownSequence = DOTween.Sequence();
            arrowDownSequence.SetAutoKill(false);
            arrowDownSequence.Pause();
            arrowDownSequence.Append(downArrow.DOAnchorPosY(originalPositionDownArrow.y - arrowPositionOffset, arrowAnimationTime));
            arrowDownSequence.AppendCallback(() => UpdatePage(alwaysShowHackerText));
            arrowDownSequence.Append(downArrow.DOAnchorPosY(originalPositionDownArrow.y, arrowAnimationTime));
            arrowDownSequence.AppendCallback(() => SetArrows());

            //Localization

            localizer = Core.Instance.Localizer;
            localizer.OnLanguageChanged += OnLocalizationChanged;
        }

        private void OnDestroy()
        {
            // The sequences are never auto-killed, so they have to be killed here along with the
            // unsubscribe.
            openPanelSequence.Kill();
            closePanelSequence.Kill();
            arrowUpSequence.Kill();
            arrowDownSequence.Kill();

            localizer.OnLanguageChanged -= OnLocalizationChanged;
        }

        public void ShowPanel(EmailMessage email)
        {
            SetContent(email);
            openPanelSequence.Restart();
        }

        public void HidePanel()
        {
            closePanelSequence.Restart();
        }

        private void SetContent(EmailMessage email)
        {
            messageCurrentPage = 0;
            // The page count is the length of the message array; the panel shows one element per
            // page.
            messagePageCount = email.message.Length;
            currentEmail = email;

            Sprite sender = phoneContacts.contacts[email.characterNameIDOfSender].avatar;

            string senderName = localizer.GetCharacterName(email.characterNameIDOfSender);

            senderText.text = senderName;
            subjectText.text = localizer.GetEmailText(email.subject);
            senderAvatar.sprite = sender;
            // The body stays hidden until the open sequence calls UpdatePage after the resize
            // finishes.
            messageArea.gameObject.SetActive(false);
        }

        private void UpdatePage(bool showHackerText = false)
        {
            messageArea.gameObject.SetActive(true);
            messageArea.text = localizer.GetEmailText(currentEmail.message[messageCurrentPage]);

            // Controller button glyphs are swapped into the text before it is handed to the hacker
            // text, so the animation reveals the final string.
            Core.Instance.UIManager.UpdateTextMeshProCurrentControllerButtonGlyph(messageArea);

            messageAreaHackerText.SetText(messageArea.text);

            if (showHackerText)
            {
                messageAreaHackerText.PlayGenerateAnimation(0.15f, 0.25f);
            }
        }

        internal void OnLocalizationChanged(IGameTextLocalizer localizer)
        {
            // No email has been opened yet, so there is nothing to relocalize.
            if (currentEmail == null)
            {
                return;
            }

            SetContent(currentEmail);

            // The header is always refreshed, but the page is only redrawn when the panel is
            // visible and not closing, so the body that the close sequence hid is not switched on
            // again.
            if (!gameObject.activeSelf || (closePanelSequence != null && closePanelSequence.active && closePanelSequence.IsPlaying()))
            {
                return;
            }

            UpdatePage();
        }
        //Handle the Arrows
        private void SetArrows()
        {
            // Example with three pages: on page 0 only the down arrow shows, on page 1 both show,
            // on page 2 only the up arrow shows; with a single page neither shows.
            upArrow.gameObject.SetActive(messageCurrentPage != 0);
            downArrow.gameObject.SetActive(messagePageCount > 1 && messageCurrentPage != messagePageCount - 1);
        }

        public void PageUp()
        {
            if (messageCurrentPage == 0)
            {
                return;
            }

            messageCurrentPage -= 1;
            arrowUpSequence.Restart();
        }

        public void PageDown()
        {
            // On the last page this returns early, so the index never passes messagePageCount - 1.
            if (messageCurrentPage >= messagePageCount - 1)
            {
                return;
            }

            messageCurrentPage += 1;
            arrowDownSequence.Restart();
        }
    }
}
