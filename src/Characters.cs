namespace Reptile
{
    /// <summary>
    /// Characters 0 to 25 are the playable ones: each has a CharacterProgress slot in
    /// SaveSlotData and its model and materials are loaded by name (ToString). Size counts the
    /// voice table. The localizer's character name table uses a second set of names for values
    /// 0 to 23 (player to random_forRNG_do_not_use, with prince in both) and keys each value plus
    /// one into a 27-slot table; headman, headmanNoJetpack and ringDude are other spellings.
    /// The values are listed in ascending order with NONE (-1) last. Where names share a value,
    /// ToString finds one of them by binary search over this order, so within each value the
    /// name the game loads by (frank, ringdude, headMan, ...) stands where that search lands.
    /// </summary>
    public enum Characters
    {
        frank = 0,
        player = 0,
        girl1 = 1,
        wife = 1,
        beat = 2,
        ringDude = 2,
        ringdude = 2,
        metalHead = 3,
        deckerSmuggler = 3,
        headMan = 4,
        headman = 4,
        deckerTough = 4,
        headmanNoJetpack = 5,
        headManNoJetpack = 5,
        deckerT = 5,
        barry = 6,
        blockGuy = 6,
        jbFlood = 7,
        spaceGirl = 7,
        jbFloodBruised = 8,
        angel = 8,
        jbFurst = 9,
        dj = 9,
        jbMetro = 10,
        dummy = 10,
        jbFuture = 11,
        eightBall = 11,
        jbCasual = 12,
        eightBallBoss = 12,
        prince = 13,
        prisonGuard1 = 14,
        medusa = 14,
        prisonGuard2 = 15,
        boarder = 15,
        prisonGuard3 = 16,
        legendFace = 16,
        legendMetalHead = 17,
        bossCop = 17,
        oldheadPlayer = 18,
        bossCrew = 18,
        robot = 19,
        garret = 19,
        skate = 20,
        ivy = 20,
        mema = 21,
        wideKid = 21,
        memaCyber = 22,
        futureGirl = 22,
        random_forRNG_do_not_use = 23,
        pufferGirl = 23,
        bunGirl = 24,
        jetpackBossPlayer = 25,
        jetpackBoss = 26,
        metalHeadKidnapped = 27,
        oldhead = 28,
        Size = 29,
        NONE = -1
    }
}
