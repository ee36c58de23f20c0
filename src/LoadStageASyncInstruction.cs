/*
 * Loads a stage's scene by the stage's enum name through the generic scene loader and marks the
 * load as a stage.
 */
namespace Reptile
{
    public class LoadStageASyncInstruction : LoadSceneASyncInstruction
    {
        public LoadStageASyncInstruction(Stage stage, bool setActiveAfterLoad, float extendedLoadingTime)
            : base(stage.ToString(), setActiveAfterLoad, extendedLoadingTime) => isStage = true;
    }
}
