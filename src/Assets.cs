/*
 * Finds every file under the streaming-assets Assets folder and registers it as a named bundle. It
 * loads and unloads those bundles per scene through collections from the AssetBundleLibrary, then
 * runs a fixed list of scene asset loaders with the scene's AssetsToLoadData. Init must run first,
 * because it builds the loader list and the name-to-Bundle map that every load, unload and asset
 * lookup uses. The async paths store the current request, collection, loader and counters in
 * shared fields so GetLoadingProgress can report a 0-1 value while they run, and ResetLoading
 * clears them. Music and audio clip calls are forwarded to a MusicAssetsLoader, with coroutines
 * started on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Reptile
{
    public class Assets : MonoBehaviour
    {
        public const string ASSETBUNDLES_DIR_NAME = "Assets";

        protected AssetBundleLibrary assetBundleLibrary;
        
        
        /// <summary>
        /// Keyed by file name without extension, so bundle names must be unique across all
        /// subfolders; GenerateBundlesForPlatform fills it.
        /// </summary>
        Dictionary<string, Bundle> availableBundles;

        List<ISceneAssetLoader> assetLoaders;
        MusicAssetsLoader musicAssetLoader;
        
        AssetsToLoadDataLibrary assetsToLoadDataLibrary;

        /// <summary>
        /// Index of the bundle currently loading in the async collection load, which is also the
        /// count of bundles finished before it.
        /// </summary>
        int assetBundlesLoaded;
        /// <summary>
        /// Share of bundle progress that one bundle is worth: 1 / bundle count, e.g. 0.25 for four
        /// bundles.
        /// </summary>
        float assetBundleLoadingProgressMultiplier;
        
        /// <summary>
        /// These counters only grow during a load, so ResetLoading must run before the next scene;
        /// otherwise the ratio starts above zero and is clamped at 1.
        /// </summary>
        int assetLoadersLoaded;
        int assetLoadersToLoad;

        /// <summary>
        /// Set by the async load methods and read by the progress getters; null means that phase
        /// has not started.
        /// </summary>
        AssetBundleCreateRequest currentAssetBundleCreateRequest;
        AssetBundleCollection currentAssetBundleCollection;
        ISceneAssetLoader currentSceneAssetLoader;
        
        public virtual void Init(AssetBundleLibrary assetBundleLibrary, AssetsToLoadDataLibrary assetsToLoadDataLibrary)
        {
            // The collections are created before the helpers below, which fill them.
            availableBundles = new Dictionary<string, Bundle>();
            assetLoaders = new List<ISceneAssetLoader>();
            musicAssetLoader = new MusicAssetsLoader();
            
            this.assetBundleLibrary = assetBundleLibrary;
            this.assetsToLoadDataLibrary = assetsToLoadDataLibrary;

            CreateLoadersForPlatform();
            GenerateBundlesForPlatform();
        }

        /// <summary>
        /// Call before each new scene load so both progress phases restart at 0.
        /// </summary>
        public void ResetLoading()
        {
            currentAssetBundleCreateRequest = null;
            currentAssetBundleCollection = null;
            currentSceneAssetLoader = null;

            assetBundlesLoaded = 0;
            assetBundleLoadingProgressMultiplier = 0f;
            assetLoadersLoaded = 0;
            assetLoadersToLoad = 0;
        }

        /// <summary>
        /// After this the collections are null, so any further load, unload or lookup on this
        /// component throws NullReferenceException.
        /// </summary>
        public virtual void OnDestroy()
        {
            availableBundles.Clear();
            availableBundles = null;
            assetLoaders.Clear();
            assetLoaders = null;
            musicAssetLoader = null;
            
            assetBundleLibrary = null;
            assetsToLoadDataLibrary = null;
            
            currentAssetBundleCollection = null;
            currentAssetBundleCreateRequest = null;
            currentSceneAssetLoader = null;
        }


        #region loading progress

        public virtual float GetLoadingProgress()
        {
            // Weights the bundle phase and the loader phase equally; e.g. all bundles done (1.0)
            // and 3 of 5 loaders done (0.6) gives 0.5 + 0.3 = 0.8.
            float bundleLoadingMultiplier = 0.5f;

            float loadingProgress = (GetAssetBundleLoadingProgress() * bundleLoadingMultiplier) 
                                    + (GetAssetLoaderLoadingProgress() * (1f - bundleLoadingMultiplier));
            
            return loadingProgress;
        }

        private float GetAssetBundleLoadingProgress()
        {
            // Returns 0 until the async bundle load has both a collection and a request in flight.
            if (currentAssetBundleCollection == null || currentAssetBundleCollection.assetBundleNames == null || currentAssetBundleCreateRequest == null)
            {
                return 0f;
            }

            if (currentAssetBundleCollection.assetBundleNames.Length == 0)
            {
                return 1f;
            }
            
            // Adds the completed bundles to the fraction of the current one, each worth the
            // multiplier. For example, with 4 bundles and the third loading (assetBundlesLoaded 2)
            // at request progress 0.5, this gives 0.25*0.5 + 0.25*2 = 0.625. The last bundle at
            // 1.0 gives exactly 1.
            float assetBundleLoadingProgress = (currentAssetBundleCreateRequest.progress * assetBundleLoadingProgressMultiplier)
                                               + (assetBundleLoadingProgressMultiplier * assetBundlesLoaded);
            
            return Mathf.Min(assetBundleLoadingProgress, 1f);
        }

        private float GetAssetLoaderLoadingProgress()
        {
            // currentSceneAssetLoader is set when the first loader starts, so this returns 0 until
            // then.
            if (currentSceneAssetLoader == null)
            {
                return 0f;
            }

            if (assetLoadersToLoad == 0)
            {
                return 1f;
            }

            float assetLoadingProgress = (float) assetLoadersLoaded / assetLoadersToLoad;
            
            return Mathf.Min(assetLoadingProgress, 1f);
        }

        #endregion

        #region loaders

        /// <summary>
        /// Registration order is the order the loaders run in and the order GetAssetsLoader
        /// searches; each loader receives this component.
        /// </summary>
        void CreateLoadersForPlatform()
        {
            AddSceneAssetLoader(new GraffitiLoader(this));
            AddSceneAssetLoader(new CharacterLoader(this));
            AddSceneAssetLoader(new SfxCollectionLoader(this));
            AddSceneAssetLoader(new MoveStyleLoader(this));
            AddSceneAssetLoader(new GamePrefabLoader(this));
        }

        protected void AddSceneAssetLoader(ISceneAssetLoader assetLoader)
        {
            assetLoaders.Add(assetLoader);
        }
        
        #endregion
    

        #region findAllBundles
        
        protected virtual void GenerateBundlesForPlatform()
        {
            // Builds a fresh map on each call; Dictionary.Add throws ArgumentException if two
            // files under the folder share a name without extension.
            availableBundles = new Dictionary<string, Bundle>();
            HashSet<string> assetBundlePathsFromDisk = GetAssetBundlePathsFromDisk(Path.Combine(Application.streamingAssetsPath, ASSETBUNDLES_DIR_NAME));

            foreach (string assetBundlePath in assetBundlePathsFromDisk)
            {
                Bundle bundle = new Bundle(assetBundlePath);
                availableBundles.Add(bundle.Name, bundle);
            }
        }

        #endregion
        
        
        #region loadBundles


        /// <summary>
        /// Unknown names are ignored without error.
        /// </summary>
        public virtual void LoadAssetBundleByName(string bundleName)
        {
            Bundle bundleToLoad = null;
            
            if (this.availableBundles.TryGetValue(bundleName, out bundleToLoad))
            {
                this.LoadBundle(bundleToLoad);
            }
        }

        public virtual void LoadBundle(Bundle bundleToLoad)
        {
            // Synchronous: blocks until the file has been read.
            AssetBundle assetBundle = AssetBundle.LoadFromFile(bundleToLoad.FilePath);
            bundleToLoad.SetAssetBundle(assetBundle);
        }

        public virtual IEnumerator LoadAssetBundleByNameASync(string assetBundleName)
        {
            Bundle bundleToLoad = null;
            
            if (this.availableBundles.TryGetValue(assetBundleName, out bundleToLoad))
            {
                yield return this.LoadBundleASync(bundleToLoad);
            }
        }

        
        public virtual IEnumerator LoadBundleASync(Bundle bundleToLoad)
        {
            // The bundle is marked loading before the request starts; on a null result it returns
            // to unloaded so a later call can retry.
            bundleToLoad.InitializeLoad();
            // Stored in a field so GetAssetBundleLoadingProgress can read the request's progress
            // while this coroutine waits.
            currentAssetBundleCreateRequest = AssetBundle.LoadFromFileAsync(bundleToLoad.FilePath);
            yield return currentAssetBundleCreateRequest;
            if (currentAssetBundleCreateRequest.assetBundle == null)
            {
                bundleToLoad.ResetLoadState();
            }
            else
            {
                bundleToLoad.SetAssetBundle(currentAssetBundleCreateRequest.assetBundle);
            }
        }

        public virtual void LoadAssetBundlesForScene(string sceneName)
        {
            LoadAssetBundleCollectionForScene(sceneName);
        }
        
        void LoadAssetBundleCollectionForScene(string sceneName)
        {
            //load up all bundles for the current platform/scene mode
            AssetBundleCollection collectionForCurrentScene = GetBundleCollectionForScene(sceneName);
            // Loads each named bundle synchronously in array order; names missing from the map are
            // skipped.
            LoadAssetBundlesFromCollection(collectionForCurrentScene);
        }

        AssetBundleCollection GetBundleCollectionForScene(string sceneName)
        {
            return GetBundleCollectionByName(sceneName);
        }

        AssetBundleCollection GetBundleCollectionByName(string name)
        {
            return assetBundleLibrary.GetCollectionByName(name);
        }

        public virtual void LoadAssetBundlesFromCollection(AssetBundleCollection assetBundleCollection)
        {
            for (int i = 0; i < assetBundleCollection.assetBundleNames.Length; i++)
            {
                LoadAssetBundleByName(assetBundleCollection.assetBundleNames[i]);
            }
        }
        
        public virtual IEnumerator LoadAssetBundlesForSceneASync(string sceneName)
        {
            yield return LoadAssetBundleCollectionForSceneASync(sceneName);
        }

        IEnumerator LoadAssetBundleCollectionForSceneASync(string sceneName)
        {
            // Must come before the loop, because it stores the collection and computes the
            // per-bundle multiplier that the progress getter uses.
            SetupLoadingAssetBundleCollection(sceneName);
            yield return LoadAssetBundlesFromCollectionASync(currentAssetBundleCollection);
        }
        
        void SetupLoadingAssetBundleCollection(string sceneName)
        {
            currentAssetBundleCollection = GetBundleCollectionForScene(sceneName);
            // Avoids dividing by zero for an empty collection; the multiplier keeps its current
            // value, which is 0 after ResetLoading.
            if (currentAssetBundleCollection.assetBundleNames.Length == 0)
            {
                return;
            }
            
            assetBundleLoadingProgressMultiplier = 1f / currentAssetBundleCollection.assetBundleNames.Length;
        }
        
        public virtual IEnumerator LoadAssetBundlesFromCollectionASync(AssetBundleCollection assetBundleCollection)
        {
            for (int i = 0; i < assetBundleCollection.assetBundleNames.Length; i++)
            {
                // Set before each yield so progress counts only bundles already finished; bundles
                // load one after another, not in parallel.
                assetBundlesLoaded = i;
                yield return LoadAssetBundleByNameASync(assetBundleCollection.assetBundleNames[i]);
            }
        }

        #endregion
        
        
        
        #region unloadBundles
        
        
        public virtual void UnloadAssetBundleByName(string assetBundleName)
        {
            Bundle bundleToUnload = null;

            if (this.availableBundles.TryGetValue(assetBundleName, out bundleToUnload))
            {
                this.UnloadBundle(bundleToUnload);
            }
        }

        public virtual void UnloadBundle(Bundle bundleToUnload)
        {
            // Only loaded bundles are unloaded, so calling this twice, or on a bundle still
            // loading, does nothing.
            if (bundleToUnload.IsLoaded)
            {
                bundleToUnload.Unload();
            }
        }
        
        public virtual void UnloadAssetBundlesForScene(string sceneName)
        {
            UnloadAssetBundleCollectionForScene(sceneName);
        }
        
        void UnloadAssetBundleCollectionForScene(string sceneName)
        {
            AssetBundleCollection collectionForCurrentScene = GetBundleCollectionForScene(sceneName);
            UnloadAssetBundleCollection(collectionForCurrentScene);
        }
        
        public virtual void UnloadAssetBundleCollection(AssetBundleCollection assetBundleCollection)
        {
            // Each name is unloaded if it is present and loaded; Bundle.Unload(true) also destroys
            // assets already taken from it.
            for (int i = 0; i < assetBundleCollection.assetBundleNames.Length; i++)
            {
                UnloadAssetBundleByName(assetBundleCollection.assetBundleNames[i]);
            }
        }

        #endregion
        
        
        #region loadAssets

        public T LoadAssetFromBundle<T>(string bundleName, string assetName) where T : UnityEngine.Object
        {
            Bundle bundle = null;
            // Throws NoBundleFoundException both for an unknown name and for a bundle not yet
            // loaded; a missing asset inside a loaded bundle yields null from Unity instead.
            if (availableBundles.TryGetValue(bundleName, out bundle) && bundle.IsLoaded)
            {
                T asset = bundle.AssetBundle.LoadAsset<T>(assetName);
                return asset;
            }
            throw new NoBundleFoundException(bundleName);
        }

        public AssetBundleRequest LoadAssetFromBundleASync<T>(string bundleName, string assetName) where T : UnityEngine.Object
        {
            Bundle bundle = null;
            // Returns the request without waiting, and the caller yields on it; the exception
            // rules match the synchronous version.
            if (availableBundles.TryGetValue(bundleName, out bundle) && bundle.IsLoaded)
            {
                AssetBundleRequest loadRequest = bundle.AssetBundle.LoadAssetAsync<T>(assetName);
                return loadRequest;
            }

            throw new NoBundleFoundException(bundleName);
        }

        #endregion
        

        #region clips
        
        public void LoadMusicAssetFromDisk(MusicPlayerData data)
        {
            // Runs as a coroutine on this MonoBehaviour, so it stops if this GameObject is
            // deactivated or destroyed.
            StartCoroutine(musicAssetLoader.LoadMusicAssetFromDiskRoutine(data, data.AudioType));
        }

        public void LoadMusicAsset(MusicPlayerData data)
        {
            StartCoroutine(musicAssetLoader.LoadMusicAssetFromClipASync(data));
        }

        public void LoadAudioClip(AudioClip audioClip)
        {
            musicAssetLoader.LoadAudioClipAsset(audioClip);
        }

        public IEnumerator LoadAudioClipASync(AudioClip audioClip)
        {
            // Only an unloaded clip starts loading; a clip already loading or loaded returns at
            // once without waiting.
            if (audioClip.loadState == AudioDataLoadState.Unloaded)
            {
                yield return musicAssetLoader.LoadAudioClipAssetASync(audioClip);
            }
        }

        #endregion
        

        #region assetLoaders

        public T GetAssetsLoader<T>() where T : ISceneAssetLoader
        {
            // Returns the first registered loader assignable to T, or default (null for reference
            // types) when none matches.
            foreach (ISceneAssetLoader loader in assetLoaders)
            {
                if (loader is T)
                {
                    return (T) loader;
                }
            }

            return default;
        }
        
        public virtual void LoadAssetLoadersForScene(string sceneName)
        {
            // The data is null when the library has no entry for the scene, and it is passed to
            // every loader as it is.
            AssetsToLoadData assetsToLoadData = GetAssetsToLoadDataForScene(sceneName);
            List<ISceneAssetLoader> loadersToLoad = RetrieveAllAssetLoaders();
            
            assetLoadersToLoad = loadersToLoad.Count;
            foreach (ISceneAssetLoader loader in loadersToLoad)
            {
                currentSceneAssetLoader = loader;
                loader.LoadAssets(assetsToLoadData);
                // Counted after LoadAssets returns, so progress moves in steps of 1 / loader
                // count.
                assetLoadersLoaded++;
            }
        }

        protected AssetsToLoadData GetAssetsToLoadDataForScene(string sceneName)
        {
            return assetsToLoadDataLibrary.GetAssetsToLoadDataForScene(sceneName);
        }
        
        protected List<ISceneAssetLoader> RetrieveAllAssetLoaders()
        {
            // Returns the live list, not a copy, so adding a loader while a load loop runs would
            // throw.
            return assetLoaders;
        }
		
        public virtual IEnumerator LoadAssetLoadersForSceneASync(string sceneName)
        {
            AssetsToLoadData assetsToLoadData = GetAssetsToLoadDataForScene(sceneName);
            List<ISceneAssetLoader> loadersToLoad = RetrieveAllAssetLoaders();
            
            assetLoadersToLoad = loadersToLoad.Count;
            foreach (ISceneAssetLoader loader in loadersToLoad)
            {
                currentSceneAssetLoader = loader;
                // Waits for each loader's coroutine to finish before counting it and starting the
                // next.
                yield return loader.LoadAssetsASync(assetsToLoadData);
                assetLoadersLoaded++;
            }
        }

        public virtual void UnloadAssetLoadersForScene(string sceneName)
        {
            AssetsToLoadData assetsToLoadData = GetAssetsToLoadDataForScene(sceneName);
            List<ISceneAssetLoader> loadersToLoad = RetrieveAllAssetLoaders();
            // Every registered loader is told to unload with the scene's data, whether or not it
            // loaded anything.
            foreach (ISceneAssetLoader loader in loadersToLoad)
            {
                loader.UnloadAssets(assetsToLoadData);
            }
        }

        #endregion
        

        protected virtual HashSet<string> GetAssetBundlePathsFromDisk(string pathToBundles)
        {
            return GetAssetBundlePathsFromDiskStandAlone(pathToBundles);
        }
        
        HashSet<string> GetAssetBundlePathsFromDiskStandAlone(string pathToBundles)
        {
            HashSet<string> files = new HashSet<string>();
            DirectoryInfo directoryInfo = new DirectoryInfo(pathToBundles);
            // Lists every file in all subfolders, so each file there becomes a Bundle entry;
            // GetFiles throws if the folder does not exist.
            FileInfo[] fileInfo = directoryInfo.GetFiles("*", SearchOption.AllDirectories);
            for (int i = 0; i < fileInfo.Length; i++)
            {
                files.Add(fileInfo[i].FullName);
            }
            
            return files;
        }
    }
}
