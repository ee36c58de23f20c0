/*
 * Unloads a stage's scene by the stage's enum name, naming a scene to make active, and marks
 * itself as a stage.
 */
namespace Reptile
{
    public class UnloadStageASyncInstruction : UnloadSceneInstruction
    {
        public UnloadStageASyncInstruction(Stage stage, string sceneNameToSetActive)
            : base(stage.ToString(), sceneNameToSetActive) => isStage = true;
    }
}
