/*
 * Instructions that each describe one scene load or unload, run as a coroutine by BaseModule with
 * the Assets and SceneLoader passed in. Loads have an asset part, bundles then loaders for the
 * scene, and a scene part. Their progress is the finished parts plus the fraction of the current
 * one. Unloads release the scene's assets before unloading the scene and report 0 until they are
 * done. FinishLoading moves the part counter to its maximum so progress reads 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reptile 
{
    public abstract class ASceneSetupInstruction 
    {
        /// <summary>
        /// Loading part indices read by CalculateLoadingProgress; with two parts, each is worth
        /// half of the bar.
        /// </summary>
        protected const int ASSET_STAGE_LOADING = 0;
        protected const int SCENE_STAGE_LOADING = 1;

        protected string sceneName = string.Empty;
        protected bool isStage;
        protected int currentLoadingStage;
        protected float loadingPerStageMultiplier = 1f;
        protected float extendedLoadingTime;

        protected AsyncOperation currentSceneASyncOperation;
        
        /// <summary>
        /// Number of loading parts. With 0, the multiplier stays 1 and progress reads 1 at once,
        /// since currentLoadingStage also starts at 0.
        /// </summary>
        private int maxLoadingStages;

        public abstract IEnumerator ExecuteInstruction(Assets assets, SceneLoader sceneLoader);

        /// <summary>
        /// Coroutine running this instruction, set by BaseModule.StartSceneSetup and used to stop a
        /// pending load.
        /// </summary>
        internal Coroutine SetupCoroutine;

        public string SceneName => sceneName;
        public bool IsStage => isStage;
        public float ExtendedLoadingTime => extendedLoadingTime;

        public ASceneSetupInstruction(string sceneName, int maxLoadingStages, float extendedLoadingTime) 
        {
            this.sceneName = sceneName;
            this.maxLoadingStages = maxLoadingStages;
            this.extendedLoadingTime = extendedLoadingTime;

            if (maxLoadingStages > 0)
            {
                CalculateLoadingPerStageMultiplier();
            }
        }

        public float GetLoadingProgress(Assets assets)
        {
            if (currentLoadingStage == maxLoadingStages)
            {
                return 1f;
            }

            return CalculateLoadingProgress(assets);
        }

        protected void SetSceneActive(string sceneToSetActive)
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneToSetActive));
        }

        protected virtual float CalculateLoadingProgress(Assets assets)
        {
            // With two parts the multiplier is 0.5. In the asset part with assets at 0.4, progress
            // is 0 + 0.4 × 0.5 = 0.2. In the scene part with the operation at 0.9, progress is 0.5
            // + 0.45 = 0.95. The result is capped at 1.
            float progress = currentLoadingStage * loadingPerStageMultiplier;

            if (currentLoadingStage == ASSET_STAGE_LOADING)
            {
                progress += assets.GetLoadingProgress() * loadingPerStageMultiplier;
            }
            else if (currentLoadingStage == SCENE_STAGE_LOADING)
            {
                progress += GetSceneLoadingProgress() * loadingPerStageMultiplier;
            }

            return Mathf.Min(progress, 1f);
        }

        protected void SetCurrentLoadingPart(int newLoadingPart)
        {
            currentLoadingStage = newLoadingPart;
        }

        protected void FinishLoading()
        {
            currentLoadingStage = maxLoadingStages;
        }

        private float GetSceneLoadingProgress()
        {
            if (currentSceneASyncOperation == null)
            {
                return 0;
            }

            return currentSceneASyncOperation.progress;
        }

        private void CalculateLoadingPerStageMultiplier()
        {
            loadingPerStageMultiplier = 1f / (float) maxLoadingStages;
        }
    }

    public class LoadSceneASyncInstruction : ASceneSetupInstruction
    {
        private const int MAX_LOADING_PARTS = 2;

        protected bool setActiveAfterLoad = false;

        public LoadSceneASyncInstruction(string sceneName, bool setActiveAfterLoad, float extendedLoadingTime) : base(sceneName, MAX_LOADING_PARTS, extendedLoadingTime)
        {
            this.setActiveAfterLoad = setActiveAfterLoad;
        }

        public override IEnumerator ExecuteInstruction(Assets assets, SceneLoader sceneLoader)
        {
            SetCurrentLoadingPart(ASSET_STAGE_LOADING);
            
            yield return assets.LoadAssetBundlesForSceneASync(sceneName);

            yield return assets.LoadAssetLoadersForSceneASync(sceneName);

            // The async scene load starts only after the scene's bundles and loaders are ready,
            // and its operation feeds scene-part progress.
            currentSceneASyncOperation = sceneLoader.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            SetCurrentLoadingPart(SCENE_STAGE_LOADING);

            // Polls isDone each frame and keeps waiting while a popup or a save-and-logout hold is
            // active.
            while (!currentSceneASyncOperation.isDone || UIPopup.waitForPopupToFinish || BaseModule.waitForSaveAndLogout)
            {
                yield return null;
            }

            FinishLoading();

            if (setActiveAfterLoad)
            {
                SetSceneActive(sceneName);
            }
        }
    }

    public class LoadSceneInstruction : ASceneSetupInstruction
    {
        private const int MAX_LOADING_PARTS = 2;

        private bool setActiveAfterLoad = false;

        public LoadSceneInstruction(string sceneName, bool setActiveAfterLoad) : base(sceneName, MAX_LOADING_PARTS, 0)
        {
            this.setActiveAfterLoad = setActiveAfterLoad;
        }

        public override IEnumerator ExecuteInstruction(Assets assets, SceneLoader sceneLoader)
        {
            SetCurrentLoadingPart(ASSET_STAGE_LOADING);
            
            yield return assets.LoadAssetBundlesForSceneASync(sceneName);

            yield return assets.LoadAssetLoadersForSceneASync(sceneName);

            SetCurrentLoadingPart(SCENE_STAGE_LOADING);

            // SceneLoader.LoadScene does its own waiting. currentSceneASyncOperation stays null
            // here, so the scene part reads 0 and the bar sits at 0.5 until FinishLoading.
            yield return sceneLoader.LoadScene(sceneName, LoadSceneMode.Additive);
            
            FinishLoading();

            // The pause comes after progress reads 1 and before the scene is made active.
            yield return new WaitForSeconds(0.25f);

            if (setActiveAfterLoad)
            {
                SetSceneActive(sceneName);
            }
        }
    }

    public class UnloadSceneInstruction : ASceneSetupInstruction
    {
        private const int MAX_LOADING_PARTS = 2;

        private string sceneNameToSetActive = string.Empty;

        public UnloadSceneInstruction(string sceneName, string sceneNameToSetActive) : base(sceneName, MAX_LOADING_PARTS, 0)
        {
            this.sceneNameToSetActive = sceneNameToSetActive;
        }

        public override IEnumerator ExecuteInstruction(Assets assets, SceneLoader sceneLoader)
        {
            // Loaders are released before bundles, and both before the scene unload starts.
            assets.UnloadAssetLoadersForScene(sceneName);

            assets.UnloadAssetBundlesForScene(sceneName);

            currentSceneASyncOperation = sceneLoader.UnloadScene(sceneName);
            yield return currentSceneASyncOperation;

            FinishLoading();

            yield return new WaitForSeconds(0.25f);
            
            // Destroy CoreObjects before running Resources.UnloadUnusedAssets()
            // which will cause an unshipable crash
            // Note - order of actions matters here.
            CleanupReferences();
            Resources.UnloadUnusedAssets();

            // An empty name leaves the active scene as Unity left it after the unload.
            if (!sceneNameToSetActive.Equals(string.Empty))
            {
                SetSceneActive(sceneNameToSetActive);
            }
        }

        /// <summary>
        /// Unload progress reads 0 until FinishLoading, after which GetLoadingProgress returns 1.
        /// </summary>
        protected override float CalculateLoadingProgress(Assets assets)
        {
            return 0;
        }

        
        /// <summary>
        /// Reset references to any CoreObjects in Core.Instance so GC will pick them up safely.
        /// </summary>
        private void CleanupReferences()
        {
            Core.Instance.CleanupUpdateEvents();
        }
    }
}
