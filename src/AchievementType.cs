namespace Reptile
{
    /// <summary>
    /// Values 0 to MAX - 1 are indices into the achievement library's array, in its order.
    /// NULL stands for an achievement not found in the library, NONE for no achievement.
    /// </summary>
    public enum AchievementType
    {
        NULL = -2,
        NONE = -1,
        BasketballAchievement = 0,
        InTheFlow,
        IronLegs,
        Nice,
        NowGoOutside,
        FlyingRatsBegone,
        StateOfTheArt,
        PhotoGeneric,
        FunkStar,
        VersumHillTricked,
        VersumHillBombed,
        HideoutTricked,
        HideoutBombed,
        MilleniumMallTricked,
        MilleniumMallBombed,
        MataanTricked,
        MataanBombed,
        PyramidIslandTricked,
        PyramidIslandBombed,
        MilleniumSquareTricked,
        MilleniumSquareBombed,
        BrinkTerminalTricked,
        BrinkTerminalBombed,
        MAX
    }
}
