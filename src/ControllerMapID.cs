namespace Reptile
{
    /// <summary>
    /// The Rewired map categories by id. The numbers are the ones the game's code enables and
    /// disables (1 in menus, 3 switched off by GameDebugDummy, 4 in the graffiti game, 5 while a
    /// binding is being listened for, 6 in the photo album).
    /// </summary>
    public enum ControllerMapID
    {
        Global = 0,
        UI = 1,
        InGame = 2,
        Debug = 3,
        Graffiti = 4,
        Remapping = 5,
        PhotoAlbum = 6
    }
}
