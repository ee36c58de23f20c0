/*
 * Switches from the stage in the active scene to another stage as a single loading step. When
 * executed, it unloads the active scene's stage (optionally making a named scene active), then
 * loads the new stage and makes it active, and finally calls FinishLoading. Both inner
 * instructions are built at execution time, so the stage to unload is read from whichever scene is
 * active when the instruction runs.
 */
using System.Collections;
using UnityEngine.SceneManagement;

namespace Reptile
{
    public class SwitchStageInstruction : ASceneSetupInstruction
    {
        /// <summary>
        /// Passed to the base as the number of loading parts; only the load half is counted toward
        /// progress.
        /// </summary>
        private const int MAX_LOADING_PARTS = 1;

        public Stage NewStage => newStage;
        public Stage PreviousStage => previousStage;

        private Stage newStage = Stage.NONE;
        private Stage previousStage = Stage.NONE;
        private string sceneToSetActiveOnUnload = string.Empty;

        private UnloadStageASyncInstruction currentUnloadStageASyncInstuction;
        private LoadStageASyncInstruction currentLoadStageASyncInstruction;

        public SwitchStageInstruction(Stage newStage, Stage previousStage, float extendedLoadingTime, string sceneToSetActiveOnUnload)
            : base(newStage.ToString(), MAX_LOADING_PARTS, extendedLoadingTime)
        {
            this.newStage = newStage;
            this.previousStage = previousStage;
            this.sceneToSetActiveOnUnload = sceneToSetActiveOnUnload;
            isStage = true;
        }

        public override IEnumerator ExecuteInstruction(Assets assets, SceneLoader sceneLoader)
        {
            currentUnloadStageASyncInstuction = new UnloadStageASyncInstruction(Utility.SceneNameToStage(SceneManager.GetActiveScene().name), sceneToSetActiveOnUnload);
            currentLoadStageASyncInstruction = new LoadStageASyncInstruction(newStage, true, extendedLoadingTime);

            // Unload is yielded before load, so the old stage is unloaded before the new one
            // starts loading.
            yield return currentUnloadStageASyncInstuction.ExecuteInstruction(assets, sceneLoader);
            yield return currentLoadStageASyncInstruction.ExecuteInstruction(assets, sceneLoader);

            FinishLoading();
        }

        /// <summary>
        /// Reports only the load instruction's progress, scaled by loadingPerStageMultiplier; it
        /// reads the instruction created in ExecuteInstruction, so it applies only once execution
        /// has begun.
        /// </summary>
        protected override float CalculateLoadingProgress(Assets assets)
        {
            return currentLoadStageASyncInstruction.GetLoadingProgress(assets) * loadingPerStageMultiplier;
        }
    }
}
