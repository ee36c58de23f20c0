/*
 * Base for platform downloadable-content checks: subclasses report whether an item is unlocked,
 * clear content and run a license-check coroutine, and Init stores the library they share.
 */
using System.Collections;

namespace Reptile
{
    public abstract class ADownloadableContent
    {
        protected DownloadableContentLibrary downloadableContentLibrary;

        public abstract bool IsDownloadableContentUnlocked(DownloadableContentItem downloadableContentItem);
        public abstract void ClearDownloadableContent();
        public abstract IEnumerator CheckDownloadableContentLicenses();

        public void Init(DownloadableContentLibrary downloadableContentLibrary)
        {
            this.downloadableContentLibrary = downloadableContentLibrary;
        }
    }
}
