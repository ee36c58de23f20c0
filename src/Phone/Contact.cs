using System;
using UnityEngine;

namespace Reptile.Phone
{
    /// <summary>
    /// Someone who can call or mail the player: the picture the phone shows and the localization
    /// key of the name.
    /// </summary>
    [Serializable]
    public class Contact
    {
        public Sprite avatar;
        public string characterID;
    }
}
