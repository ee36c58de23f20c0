/*
 * Builds the animation table for this enemy type by creating an AnimInfo against target for each
 * named state. Locomotion, hit and recovery states are set to layer 0. The gun states gunLowered,
 * gunAim, gunShoot and gunReload are set to layer 1, with crossfades only among themselves.
 * Crossfade keys are Animator.StringToHash values of other entries' names, and base.Init runs
 * before any entry is made.
 */
using UnityEngine;

namespace Reptile
{
    public class SniperCopAnimInfo : EnemyAnimInfos
    {
        public override void Init(EnemyAnimations target)
        {
            base.Init(target);

            int stateIdleAgro = Animator.StringToHash("idleAgro");
            // stateMove hashes "moveRun", the name of the run entry below.
            int stateMove = Animator.StringToHash("moveRun");
            int stateMoveShuffle = Animator.StringToHash("moveShuffle");
            int stateVaultFence = Animator.StringToHash("vaultFence");
            int stateGetUp = Animator.StringToHash("getUp");
            int stateGetHitA = Animator.StringToHash("getHitA");
            int stateGetHitB = Animator.StringToHash("getHitB");
            int stateGetHitFlyBack = Animator.StringToHash("getHitFlyBack");
            int stateGetHitJuggle = Animator.StringToHash("getHitJuggle");
            int stateGetHitLyingDown = Animator.StringToHash("getHitLyingDown");
            int stateLand = Animator.StringToHash("land");
            int stateLieDown = Animator.StringToHash("lieDown");

            new AnimInfo(target, "idleTube");
            // idleAgro, moveShuffle and moveRun each list the other two and getUp at 0.2 and
            // vaultFence at 0.15; none of them has a fade entry for jumpDown.
            var idleAgro = new AnimInfo(target, "idleAgro")
            { layer = 0 };
            idleAgro.crossFades.Add(stateMoveShuffle, 0.2f);
            idleAgro.crossFades.Add(stateMove, 0.2f);
            idleAgro.crossFades.Add(stateGetUp, 0.2f);
            idleAgro.crossFades.Add(stateVaultFence, 0.15f);

            new AnimInfo(target, "idleRunAway")
            { layer = 0 };

            var moveShuffle = new AnimInfo(target, "moveShuffle")
            { layer = 0 };
            moveShuffle.crossFades.Add(stateIdleAgro, 0.2f);
            moveShuffle.crossFades.Add(stateMove, 0.2f);
            moveShuffle.crossFades.Add(stateGetUp, 0.2f);
            moveShuffle.crossFades.Add(stateVaultFence, 0.15f);

            var moveRun = new AnimInfo(target, "moveRun")
            { layer = 0 };
            moveRun.crossFades.Add(stateIdleAgro, 0.2f);
            moveRun.crossFades.Add(stateMoveShuffle, 0.2f);
            moveRun.crossFades.Add(stateGetUp, 0.2f);
            moveRun.crossFades.Add(stateVaultFence, 0.15f);

            new AnimInfo(target, "runAway")
            { layer = 0 };
            new AnimInfo(target, "runAwayB")
            { layer = 0 };

            // vaultFence and jumpDownLand list only moveShuffle and moveRun, at 0.15.
            var vaultFence = new AnimInfo(target, "vaultFence")
            { layer = 0 };
            vaultFence.crossFades.Add(stateMoveShuffle, 0.15f);
            vaultFence.crossFades.Add(stateMove, 0.15f);

            new AnimInfo(target, "jumpDown")
            { layer = 0 };
            var jumpDownLand = new AnimInfo(target, "jumpDownLand")
            { layer = 0 };
            jumpDownLand.crossFades.Add(stateMoveShuffle, 0.15f);
            jumpDownLand.crossFades.Add(stateMove, 0.15f);

            new AnimInfo(target, "getHitSpray");
            // getHitA and getHitB list each other at 0.2.
            new AnimInfo(target, "getHitA")
            { layer = 0 }.crossFades.Add(stateGetHitB, 0.2f);
            new AnimInfo(target, "getHitB")
            { layer = 0 }.crossFades.Add(stateGetHitA, 0.2f);

            new AnimInfo(target, "getHitJuggle")
            { layer = 0 };
            new AnimInfo(target, "getHitFlyBack")
            { layer = 0 };
            new AnimInfo(target, "getHitLyingDown")
            { layer = 0 };
            new AnimInfo(target, "land")
            { layer = 0 };
            // lieDown lists getHitLyingDown, and getUp lists getHitFlyBack and getHitLyingDown,
            // all at 0.2.
            new AnimInfo(target, "lieDown")
            { layer = 0 }.crossFades.Add(stateGetHitLyingDown, 0.2f);

            var getUpInfo = new AnimInfo(target, "getUp")
            { layer = 0 };
            getUpInfo.crossFades.Add(stateGetHitFlyBack, 0.2f);
            getUpInfo.crossFades.Add(stateGetHitLyingDown, 0.2f);

            // These hashes are used only by the layer-1 gun block below.
            int stateGunLowered = Animator.StringToHash("gunLowered");
            int stateGunReload = Animator.StringToHash("gunReload");
            int stateGunAim = Animator.StringToHash("gunAim");

            // gunLowered and gunAim list each other at 0.5 and gunReload at 0.2; gunReload lists
            // only gunAim, and gunShoot lists none.
            var gunLowered = new AnimInfo(target, "gunLowered")
            { layer = 1 };
            gunLowered.crossFades.Add(stateGunAim, 0.5f);
            gunLowered.crossFades.Add(stateGunReload, 0.2f);

            var gunAim = new AnimInfo(target, "gunAim")
            { layer = 1 };
            gunAim.crossFades.Add(stateGunLowered, 0.5f);
            gunAim.crossFades.Add(stateGunReload, 0.2f);
            new AnimInfo(target, "gunShoot")
            { layer = 1 };
            var gunReload = new AnimInfo(target, "gunReload")
            { layer = 1 };
            gunReload.crossFades.Add(stateGunAim, 0.5f);

            // The last four are registered by name only, with no layer or crossfades.
            new AnimInfo(target, "moveDirectionX");
            new AnimInfo(target, "moveDirectionY");
            new AnimInfo(target, "aimAngle");
            new AnimInfo(target, "fallAngle");
        }
    }
}
