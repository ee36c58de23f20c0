namespace Reptile
{
    /// <summary>
    /// Each name is a sound collection's key. NONE is 0, the value voice lookups leave for
    /// characters without a voice. MoveStyle_0 to MoveStyle_4 are 8 to 12: the collection of a
    /// move style is 8 + its MoveStyle value. Collections whose keys are not named here get ids
    /// from 67 upward, so every named id stays below 67.
    /// </summary>
    public enum SfxCollectionID
    {
        NONE = 0,
        AmbienceSfx = 1,
        CombatSfx = 2,
        EnvironmentSfx = 3,
        GenericMovementSfx = 4,
        GraffitiSfx = 5,
        MenuSfx = 6,
        PhoneSfx = 7,
        MoveStyle_0_Default = 8,
        MoveStyle_1_BMX = 9,
        MoveStyle_2_SkateBoard = 10,
        MoveStyle_3_Inline = 11,
        MoveStyle_4_SpecialSB = 12,
        StorySfx,
        StreetlifeSfx,
        GrindCableSfx,
        GrindMetalHollow,
        GrindMetalSfx,
        GrindMetalSolidSfx,
        VoiceAngel,
        VoiceBlockGuy,
        VoiceBoarder,
        VoiceBunGirl,
        VoiceDJ,
        VoiceDummy,
        VoiceEightBall,
        VoiceEightBallBoss,
        VoiceFrank,
        VoiceFutureGirl,
        VoiceGirl1,
        VoiceHeadman,
        VoiceHeadmanNoJetpack,
        VoiceJetpackBoss,
        VoiceLegendFace,
        VoiceMedusa,
        VoiceMetalHead,
        VoicePrince,
        VoicePufferGirl,
        VoiceRingDude,
        VoiceSpaceGirl,
        VoiceWideKid,
        VoiceChiefTalk,
        VoiceDialogue,
        VoiceRobot,
        VoiceSkate,
        VoiceOldhead,
        MAXID_RESERVED = 66
    }
}
