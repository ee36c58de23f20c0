/*
 * Hosts the photo album in the phone. OnAppInit builds a PhotosManager on the platform storage,
 * error handler, UI, save and localization services and hands it to the album menu. Enabling the
 * app opens the menu unless it is already on top, and closing the menu closes the app.
 */
using UnityEngine;
using Rewired;

namespace Reptile.Phone
{
    public class AppPhotos : App
    {
        [SerializeField]
        private PhotosAlbumMenu albumMenu;

        public PhotosManager PhotosManager { get; private set; }

        protected override void OnAppInit()
        {
            PhotosManager = new PhotosManager();

            var core = Core.Instance;
            PhotosManager.Init(core.Platform.Storage, core.Platform.ErrorHandler, core.UIManager, core.SaveManager, core.Localizer);

            albumMenu.Init(PhotosManager);
        }

        public override void OnAppEnable()
        {
            if (!Core.Instance.UIManager.IsTopMenu(albumMenu))
                albumMenu.Enable(OnAlbumMenuDisable);
        }

        public void OnAlbumMenuDisable()
        {
            MyPhone.CloseCurrentApp();
        }

        /// <summary>
        /// The menu is terminated before the manager it was given, and the reference is cleared so
        /// the next init builds a new one.
        /// </summary>
        protected override void OnAppTerminate()
        {
            albumMenu.Terminate();
            PhotosManager.Terminate();
            PhotosManager = null;
        }
    }
}
