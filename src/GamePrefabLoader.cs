/*
 * Loads four gameplay prefabs from the "in_game_assets" bundle and holds them for scene code that
 * reads the properties. The synchronous pass fetches all four in a row. The coroutine pass waits
 * on each bundle request in turn, in this order: world handler, wanted manager, gameplay UI, map
 * controller. Loading depends on the loadGameplayPrefabs flag, but unloading clears all four
 * references regardless of the flag. The properties return null until a load finishes, and again
 * after Dispose or an unload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class GamePrefabLoader : ASceneAssetLoader
    {
		/// <summary>
		/// All four prefabs share this bundle; the asset name constants below select within it.
		/// </summary>
		public const string GAME_PREFABS_ASSETBUNDLE_NAME = "in_game_assets";

		private const string WORLD_HANDLER_ASSET_NAME = "worldhandler";
		private const string WANTED_MANAGER_ASSET_NAME = "wantedmanager";
		private const string GAMEPLAY_UI_ASSET_NAME = "gameplayui";
		private const string MAP_CONTROLLER_ASSET_NAME = "mapcontroller";

		private GameObject worldHandlerPrefab;
		private GameObject wantedManagerPrefab;
		private GameObject gameplayUIPrefab;
		private GameObject mapControllerPrefab;

        public GamePrefabLoader(Assets assets) : base(assets)
        {
        }

        /// <summary>
        /// Null until a load pass has set it.
        /// </summary>
        public GameObject WorldHandlerPrefab
        {
            get { return worldHandlerPrefab; }
        }

        public GameObject WantedManagerPrefab
        {
            get { return wantedManagerPrefab; }
        }

		public GameObject GameplayUIPrefab
		{
			get { return gameplayUIPrefab; }
		}

		public GameObject MapControllerPrefab
		{
			get { return mapControllerPrefab; }
		}

		/// <summary>
		/// Drops the references only; the prefabs themselves are not destroyed here.
		/// </summary>
		public void Dispose()
		{
			mapControllerPrefab = null;
			gameplayUIPrefab = null;
			wantedManagerPrefab = null;
			worldHandlerPrefab = null;
		}

        public override void LoadAssets(AssetsToLoadData assetsToLoadData)
        {
            if (assetsToLoadData.loadGameplayPrefabs)
                LoadPrefabs();
        }

		public override IEnumerator LoadAssetsASync(AssetsToLoadData assetsToLoadData)
		{
            if (assetsToLoadData.loadGameplayPrefabs)
                yield return LoadPrefabsASync();
		}

        public override void LoadAssetsEditor(AssetsToLoadData assetsToLoadData)
        {
			if (assetsToLoadData.loadGameplayPrefabs)
				LoadPrefabsForEditor();
        }

        public override void UnloadAssets(AssetsToLoadData assetsToLoadData)
        {
			// The flag is not checked here, so any unload call empties every prefab slot.
			worldHandlerPrefab = null;
            wantedManagerPrefab = null;
			gameplayUIPrefab = null;
			mapControllerPrefab = null;
        }

        private void LoadPrefabs()
        {
			worldHandlerPrefab = assets.LoadAssetFromBundle<GameObject>(GAME_PREFABS_ASSETBUNDLE_NAME, WORLD_HANDLER_ASSET_NAME);
            wantedManagerPrefab = assets.LoadAssetFromBundle<GameObject>(GAME_PREFABS_ASSETBUNDLE_NAME, WANTED_MANAGER_ASSET_NAME);
			gameplayUIPrefab = assets.LoadAssetFromBundle<GameObject>(GAME_PREFABS_ASSETBUNDLE_NAME, GAMEPLAY_UI_ASSET_NAME);
			mapControllerPrefab = assets.LoadAssetFromBundle<GameObject>(GAME_PREFABS_ASSETBUNDLE_NAME, MAP_CONTROLLER_ASSET_NAME);
        }

		private IEnumerator LoadPrefabsASync()
		{
			// Each yield waits for one request to finish before the next one starts, so this
			// loader has at most one request pending.
			yield return LoadWorldHandlerPrefab();
			yield return LoadWantedManagerPrefab();
			yield return LoadGameplayUIPrefab();
			yield return LoadMapControllerPrefab();
		}

		private IEnumerator LoadWorldHandlerPrefab()
		{
			AssetBundleRequest worldHandlerPrefabRequest = assets.LoadAssetFromBundleASync<GameObject> (GAME_PREFABS_ASSETBUNDLE_NAME, WORLD_HANDLER_ASSET_NAME);
			yield return worldHandlerPrefabRequest;
            // The cast leaves null when the bundle returns no GameObject under that name.
            worldHandlerPrefab = worldHandlerPrefabRequest.asset as GameObject;
		}

		private IEnumerator LoadWantedManagerPrefab()
		{
			AssetBundleRequest wantedManagerPrefabRequest = assets.LoadAssetFromBundleASync<GameObject>(GAME_PREFABS_ASSETBUNDLE_NAME, WANTED_MANAGER_ASSET_NAME);
			yield return wantedManagerPrefabRequest;
            wantedManagerPrefab = wantedManagerPrefabRequest.asset as GameObject;
		}

		private IEnumerator LoadGameplayUIPrefab()
		{
			AssetBundleRequest gameplayUIPrefabRequest = assets.LoadAssetFromBundleASync<GameObject>(GAME_PREFABS_ASSETBUNDLE_NAME, GAMEPLAY_UI_ASSET_NAME);
			yield return gameplayUIPrefabRequest;
            gameplayUIPrefab = gameplayUIPrefabRequest.asset as GameObject;
		}

		private IEnumerator LoadMapControllerPrefab()
		{
			AssetBundleRequest mapControllerPrefabRequest = assets.LoadAssetFromBundleASync<GameObject>(GAME_PREFABS_ASSETBUNDLE_NAME, MAP_CONTROLLER_ASSET_NAME);
			yield return mapControllerPrefabRequest;
            mapControllerPrefab = mapControllerPrefabRequest.asset as GameObject;
		}

		private void LoadPrefabsForEditor()
		{			
		}
    }
}
