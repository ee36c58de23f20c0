/*
 * Backend for downloadable content that reports every item as locked; clearing does nothing and
 * the license check yields once.
 */
using System.Collections;

namespace Reptile
{
    public class DownloadableContentWindows : ADownloadableContent
    {
        public override bool IsDownloadableContentUnlocked(DownloadableContentItem downloadableContentItem)
        {
            return false;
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
