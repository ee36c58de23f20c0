/*
 * Editor backend for downloadable content: every item counts as unlocked, clearing does nothing
 * and the license check finishes after one frame.
 */
using System.Collections;

namespace Reptile
{
    public class DownloadableContentEditor : ADownloadableContent
    {
        public override bool IsDownloadableContentUnlocked(DownloadableContentItem downloadableContentItem)
        {
            // always give the player all licenses in editor
            return true;
        }

        public override void ClearDownloadableContent()
        {

        }

        public override IEnumerator CheckDownloadableContentLicenses()
        {
            yield return null;
        }
    }
}
