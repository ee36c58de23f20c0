namespace Reptile
{
    /// <summary>
    /// Each name is its scene's name (ToString). Stages 0 to 13 have a StageProgress slot in
    /// SaveSlotData. The localizer's stage name table uses a second set of names for the same
    /// values (ingameTest to crew_recolor, and mall for Mall): it keys each value plus one into a
    /// 15-slot table, so no stage may pass 13.
    /// The values are listed in ascending order with NONE (-1) last, and each scene name comes
    /// before the other names of its value, so ToString gives the scene name.
    /// </summary>
    public enum Stage
    {
        city = 0,
        ingameTest = 0,
        city_ArtTest = 1,
        uiTest = 1,
        city_graphics = 2,
        introStory = 2,
        Sandbox = 3,
        OMIT_INDEX = 3,
        Prelude = 4,
        simon_assembly = 4,
        hideout = 5,
        downTown = 5,
        downhill = 6,
        foundation = 6,
        square = 7,
        factory = 7,
        tower = 8,
        juliett = 8,
        osaka = 9,
        empire = 9,
        pyramid = 10,
        metroExterior = 10,
        Mall = 11,
        mall = 11,
        DEMO_hideout = 12,
        crew_recolor = 12,
        Swirlbox = 13,
        MAX = 14,
        NONE = -1
    }
}
