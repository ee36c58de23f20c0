namespace Reptile
{
    /// <summary>
    /// Each name is a mixer group's name under Master; its volume is exposed as name + "Volume".
    /// Master to Ambience index the audio manager's mixer group array, which Size sizes.
    /// </summary>
    public enum AudioChannelID
    {
        NONE = -1,
        Master,
        Music,
        Sfx,
        UI,
        Gameplay,
        Voices,
        Ambience,
        Size
    }
}
