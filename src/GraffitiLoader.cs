/*
 * Loads the single GraffitiArtInfo asset from the "graffiti" bundle when the loadGraffiti flag is
 * set, either synchronously or by waiting on a bundle request. The asset is kept until an unload
 * with the same flag clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class GraffitiLoader : ASceneAssetLoader
    {
		public const string GRAFFITI_ART_BUNDLE_NAME = "graffiti";
		private const string GRAFFITI_ART_INFO_NAME = "graffitiartinfo";

		private GraffitiArtInfo graffitiArtInfo;

        public GraffitiLoader(Assets assets) : base(assets)
        {
        }

        /// <summary>
        /// Null before loading and after unloading.
        /// </summary>
        public GraffitiArtInfo GraffitiArtInfo
        {
            get { return graffitiArtInfo; }
        }

        public override void LoadAssets(AssetsToLoadData assetsToLoadData)
        {
            if(assetsToLoadData.loadGraffiti)
                LoadGraffitiArtInfo();
        }

		public override IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData)
		{
			if(assetsToLoadData.loadGraffiti)
                yield return LoadGraffitiArtInfoAsync(assets);
		}

        public override void LoadAssetsEditor(AssetsToLoadData assetsToLoadData)
        {
            if(assetsToLoadData.loadGraffiti)
				LoadGraffitiArtInfoForEditor();
        }

        public override void UnloadAssets(AssetsToLoadData assetsToLoadData)
        {
            if (assetsToLoadData.loadGraffiti)
                graffitiArtInfo = null;
        }

        /// <summary>
        /// Public and unconditional, so callers can load the asset without the flag check.
        /// </summary>
        public void LoadGraffitiArtInfo()
        {
			graffitiArtInfo = assets.LoadAssetFromBundle<GraffitiArtInfo>(GRAFFITI_ART_BUNDLE_NAME, GRAFFITI_ART_INFO_NAME);
        }

        /// <summary>
        /// The parameter shadows the base field; LoadAssetsASync passes that field in.
        /// </summary>
        private IEnumerator LoadGraffitiArtInfoAsync(Assets assets)
        {
			AssetBundleRequest graffitiArtInfoRequest = assets.LoadAssetFromBundleASync<GraffitiArtInfo> (GRAFFITI_ART_BUNDLE_NAME, GRAFFITI_ART_INFO_NAME);
			yield return graffitiArtInfoRequest;

            // Stores null if the request yields no GraffitiArtInfo.
            graffitiArtInfo = graffitiArtInfoRequest.asset as GraffitiArtInfo;
        }

        private void LoadGraffitiArtInfoForEditor()
        {
        }
    }
}
