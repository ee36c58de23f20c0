/*
 * A ScriptableObject asset for one email: a sender ID that keys both the contacts table and the
 * localized character names, a subject key, and message text keys, with each array element shown
 * as one page.
 */
namespace Reptile.Phone
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "Reptile/Phone/Email/New Message")]
    public class EmailMessage : AUnlockable
    {
        // Sender
        public int characterNameIDOfSender;

        public Color profileBackground = Color.white;
        // Subject
        public string subject;

        // Message
        public string[] message = { string.Empty };

        public void AssignTimestamp()
        {
            var i = Core.Instance.SaveManager.CurrentSaveSlot.emailIndexTable.Count;
        }
    }
}
