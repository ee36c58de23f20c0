/*
 * Steam backend for downloadable content: an item is unlocked when Steam reports the DLC with its
 * app ID as installed, and clearing and license checks do no work.
 */
using System.Collections;
using Steamworks;

namespace Reptile
{
    public class DownloadableContentSteam : ADownloadableContent
    {
        public override bool IsDownloadableContentUnlocked(DownloadableContentItem downloadableContentItem)
        {
            return SteamApps.BIsDlcInstalled(new AppId_t(downloadableContentItem.SteamAppID));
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
