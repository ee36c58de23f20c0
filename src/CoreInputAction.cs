namespace Reptile
{
    /// <summary>
    /// Core actions by Rewired action id, for code that lists actions as a set (the splash screen's
    /// keys that do not count as "any key").
    /// </summary>
    public enum CoreInputAction
    {
        AcceptMenu = RewiredConsts.Action.AcceptMenu,
        CancelMenu = RewiredConsts.Action.CancelMenu,
        PAUSE = RewiredConsts.Action.Pause,
        MenuSubmit = RewiredConsts.Action.UISubmit,
        PAUSE2 = RewiredConsts.Action.Pause2,
        MenuOption1 = RewiredConsts.Action.MenuOption1,
        MenuOption2 = RewiredConsts.Action.MenuOption2,
        MenuOption3 = RewiredConsts.Action.MenuOption3,
        MenuOption4 = RewiredConsts.Action.MenuOption4,
        DevLoadNextSceneBundle = RewiredConsts.Action.DevLoadNextSceneBundle,
        MenuLeft = RewiredConsts.Action.MenuLeft,
        MenuRight = RewiredConsts.Action.MenuRight
    }
}
