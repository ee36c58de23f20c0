/*
 * Enemy kinds numbered from 0 for BASICCOP to 9 for SWAT_POLICE.
 */
namespace Reptile
{
    public enum EnemyType
    {
        BASICCOP = 0, 
        SHIELDCOP, 
        SNIPERCOP, 
        TURRET, 
        COPTER, 
        TANKWALKER, 
        BOSS_PRELUDE, 
        BOSS_TOWER, 
        BOSS_PYRAMID,
        SWAT_POLICE
    };
}
