using UnityEngine;

namespace Reptile.Phone
{
    /// <summary>
    /// A scroll button that shows an unlockable, marked while the player has not seen it yet.
    /// </summary>
    public abstract class PhoneScrollUnlockableButton : PhoneScrollButton
    {
        [SerializeField]
        private GameObject m_UnreadMark;

        public AUnlockable AssignedContent { get; private set; }

        public virtual void SetContent(AUnlockable content)
        {
            AssignedContent = content;
            SetUnread(!Core.Instance.Platform.User.GetUnlockableSaveDataFor(content).HasSeen);
        }

        /// <summary>
        /// Marking the content read also records in the save data that the player has seen it.
        /// </summary>
        public void SetUnread(bool unread)
        {
            m_UnreadMark.SetActive(unread);
            if (!unread)
            {
                Core.Instance.Platform.User.GetUnlockableSaveDataFor(AssignedContent).HasSeen = true;
            }
        }
    }
}
