/*
 * Lists the visual states of the boostpack effect, from off and on through boosting, grind
 * cornering, graffiti and airdash to idle.
 */
namespace Reptile
{
    public enum BoostpackEffectMode
    {
        OFF,
        ON,
        BOOSTING,
        GRIND_CORNERING,
        GRAFFITI,
        AIRDASH,
        IDLE
    }
}
