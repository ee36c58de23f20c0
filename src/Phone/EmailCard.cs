/*
 * Shows one email as a card in the phone's scrolling email list: the sender's avatar, the
 * localized sender name and the localized subject. SetContent stores the email, looks up the
 * avatar in the static PhoneContacts table by the sender ID, then fills the two labels; a language
 * change fills the labels again from the same stored email. Selecting or deselecting swaps the
 * background sprite and both text colors. The card subscribes to the localizer in Awake and
 * unsubscribes in OnDestroy.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile.Phone
{
    public class EmailCard : PhoneScrollUnlockableButton
    {
        [SerializeField] private Sprite m_InactiveBackground;
        [SerializeField] private Sprite m_ActiveBackground;
        /// <summary>
        /// Index 0 is the deselected color and index 1 the selected color, so this array and
        /// m_SubjectColors each need at least two entries.
        /// </summary>
        [SerializeField] private Color[] m_SenderColors;
        [SerializeField] private Color[] m_SubjectColors;

        //Components
        [Header("Components")]
        [SerializeField] private Image m_BackgroundImage;
        [SerializeField] private Image m_DimOverlay;
        [SerializeField] private TextMeshProUGUI m_SubjectLabel;
        [SerializeField] private TextMeshProUGUI m_SenderLabel;
        [SerializeField] private Image m_ProfilePicture;

        private EmailMessage currentEmailMessage;

        private IGameTextLocalizer localizer;

        public static PhoneContacts PhoneContacts;

        private void Awake()
        {
            localizer = Core.Instance.Localizer;
            localizer.OnLanguageChanged += OnLanguageChanged;

            // With the default zero duration the overlay starts fully transparent.
            SetDimOpacity(0f);
        }

        private void OnDestroy()
        {
            if (localizer == null)
            {
                return;
            }
            localizer.OnLanguageChanged -= OnLanguageChanged;
        }

        protected override void OnSelect(bool skipAnimations = false)
        {
            base.OnSelect();
            m_BackgroundImage.sprite = m_ActiveBackground;
            m_SenderLabel.color = m_SenderColors[1];
            m_SubjectLabel.color = m_SubjectColors[1];
        }

        protected override void OnDeselect(bool skipAnimations = false)
        {
            base.OnDeselect();
            m_BackgroundImage.sprite = m_InactiveBackground;
            m_SenderLabel.color = m_SenderColors[0];
            m_SubjectLabel.color = m_SubjectColors[0];
        }

        public override void SetContent(AUnlockable content)
        {
            base.SetContent(content);
            // The localizer is fetched here as well, so that SetContent has one to use even when
            // Awake has not yet assigned it.
            if (localizer == null)
            {
                localizer = Core.Instance.Localizer;
            }
            // The content must be an EmailMessage, since the next line reads its sender ID with no
            // null check.
            currentEmailMessage = content as EmailMessage;
            // The static PhoneContacts must be assigned before any card gets content, and the
            // sender ID is used directly as the key into its contacts.
            Sprite currentProfilePicture = PhoneContacts.contacts[currentEmailMessage.characterNameIDOfSender].avatar;

            SetEmailCardTexts();
            m_ProfilePicture.sprite = currentProfilePicture;
        }

        public void SetDimOpacity(float alpha, float fadeDuration = 0f)
        {
            // The fade is linear; a zero duration jumps straight to the target alpha.
            m_DimOverlay.DOFade(alpha, fadeDuration).SetEase(Ease.Linear);
        }

        private void SetEmailCardTexts()
        {
            m_SubjectLabel.text = localizer.GetEmailText(currentEmailMessage.subject);
            m_SenderLabel.text = localizer.GetCharacterName(currentEmailMessage.characterNameIDOfSender);
        }
        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            SetEmailCardTexts();
        }
        /// <summary>
        /// The height is read from the RectTransform's sizeDelta.y, which is the authored height of
        /// the card.
        /// </summary>
        public float CardHeight => transform.RectTransform().sizeDelta.y;

    }
}
