/*
 * Base for loaders that pull assets through one shared Assets instance, given at construction and
 * kept in the protected field; subclasses supply synchronous, coroutine, editor and unload passes,
 * each reading one AssetsToLoadData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public abstract class ASceneAssetLoader : ISceneAssetLoader
    {
        protected Assets assets;

        public abstract void LoadAssets(AssetsToLoadData assetsToLoadData);
        public abstract IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData);
        public abstract void LoadAssetsEditor(AssetsToLoadData assetsToLoadData);
        public abstract void UnloadAssets(AssetsToLoadData assetsToLoadData);

        public ASceneAssetLoader(Assets assets)
        {
            this.assets = assets;
        }
    }
}
