/*
 * Asset for one graffiti entry, listed by the graffiti app, sorted by Size and Artist, and shown
 * by Title and texture.
 */
using UnityEngine;

namespace Reptile.Phone
{
    [CreateAssetMenu(menuName = "Reptile/Phone/Graffiti/New Entry")]
    public class GraffitiAppEntry : AUnlockable
    {
        public string Title;
        public string Artist;
        public GraffitiSize Size;
        public Texture GraffitiTexture;
        public GraffitiArt.Combos Combos;
    }
}
