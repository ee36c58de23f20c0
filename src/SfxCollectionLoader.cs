/*
 * Loads and unloads every SfxCollection listed in AssetsToLoadData.sfxCollectionsToLoad, with no
 * flag gating. Each collection loads its own audio clips through the shared Assets instance. Null
 * entries in the list are passed to an error hook and skipped rather than stopping the pass. The
 * coroutine pass waits for each collection's load to finish before starting the next.
 */
using UnityEngine;
using System.Collections;

namespace Reptile
{
    public class SfxCollectionLoader : ASceneAssetLoader
    {
        public SfxCollectionLoader(Assets assets)
            : base(assets)
        {
        }

        public override void LoadAssets(AssetsToLoadData assetsToLoadData)
        {
            LoadSfxCollections(assetsToLoadData);
        }

        public override IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData)
        {
            yield return LoadSfxCollectionsASync(assetsToLoadData);
        }

        public override void LoadAssetsEditor(AssetsToLoadData assetsToLoadData)
        {
            LoadSfxCollectionsEditor();
        }

        public override void UnloadAssets(AssetsToLoadData assetsToLoadData)
        {
            UnloadSfxCollections(assetsToLoadData);
        }

        private void LoadSfxCollections(AssetsToLoadData assetsToLoadData)
        {
            // Entries are handled in array order.
            SfxCollection[] sfxCollectionsToLoad = assetsToLoadData.sfxCollectionsToLoad;
            foreach (SfxCollection sfxCollection in sfxCollectionsToLoad)
            {
                // A null entry is skipped so the remaining collections still load.
                if (sfxCollection == null)
                {
                    ShowNoSfxCollectionAssignedError();
                    continue;
                }

                sfxCollection.LoadAllAudioClips(assets);
            }
        }

        private IEnumerator LoadSfxCollectionsASync(AssetsToLoadData assetsToLoadData)
        {
            SfxCollection[] sfxCollectionsToLoad = assetsToLoadData.sfxCollectionsToLoad;
            foreach(SfxCollection sfxCollection in sfxCollectionsToLoad)
            {
                if(sfxCollection == null)
                {
                    ShowNoSfxCollectionAssignedError();
                    continue;
                }

                // Yielding the collection's coroutine suspends until its clips finish loading,
                // which keeps collections sequential.
                yield return sfxCollection.LoadAllAudioClipsASync(assets);
            }
        }

        private void UnloadSfxCollections(AssetsToLoadData assetsToLoadData)
        {
            SfxCollection[] sfxCollectionsToLoad = assetsToLoadData.sfxCollectionsToLoad;
            foreach (SfxCollection sfxCollection in sfxCollectionsToLoad)
            {
                if (sfxCollection == null)
                {
                    ShowNoSfxCollectionAssignedError();
                    continue;
                }

                // Unloading walks the same list as loading, so passing the same data releases what
                // was loaded.
                sfxCollection.UnloadAllAudioClips();
            }
        }

        private void ShowNoSfxCollectionAssignedError()
        {
        }

        private void LoadSfxCollectionsEditor()
        {
        }
    }
}
