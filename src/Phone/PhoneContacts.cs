using UnityEngine;

namespace Reptile.Phone
{
    /// <summary>
    /// The phone's address book, indexed by character name ID (as callers and email senders are
    /// given).
    /// </summary>
    [CreateAssetMenu(menuName = "Reptile/Phone/Contacts")]
    public class PhoneContacts : ScriptableObject
    {
        public Contact[] contacts;
    }
}
