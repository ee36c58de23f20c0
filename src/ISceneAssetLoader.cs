/*
 * Declares how a scene's assets are loaded, either at once, as a coroutine IEnumerator, or in the
 * editor, and how they are unloaded.
 */
using System.Collections;

namespace Reptile
{
    public interface ISceneAssetLoader
    {
        void LoadAssets(AssetsToLoadData assetsToLoadData);
        IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData);
        void LoadAssetsEditor(AssetsToLoadData assetsToLoadData);
        void UnloadAssets(AssetsToLoadData assetsToLoadData);
    }
}
