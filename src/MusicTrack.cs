/*
 * Unlockable asset, created from the editor menu, that holds one music track's audio clip, title,
 * artist and repeat flag.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(menuName = "Reptile/Phone/Music/New Track")]
    public class MusicTrack : AUnlockable
    {
        public AudioClip AudioClip;
        public string Title = string.Empty;
        public string Artist = string.Empty;
        public bool isRepeatable = false;
    }
}
