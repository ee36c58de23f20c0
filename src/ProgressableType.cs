namespace Reptile
{
    /// <summary>
    /// Written to the stage progress as an int before each progressable's data.
    /// </summary>
    public enum ProgressableType
    {
        GRAFFITI_SPOT_PROGRESS,
        ENCOUNTER_PROGRESS,
        NPC_PROGRESS,
        OBJECT_PROGRESS,
        STAGE_TRANSITION_PROGRESS,
        COLLECTABLE_PROGRESS,
        PHOTO_PROGRESS
    }
}
