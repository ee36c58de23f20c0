/*
 * Builds the animation table for this enemy type. Each new AnimInfo is created against target for
 * one named state, and its crossFades entries pair it with another state's Animator.StringToHash
 * value and a fade length. Most states are set to layer 0 and shieldUp alone to layer 1, while a
 * few set no layer. The hashes are computed once at the top so the large locomotion tables can
 * share them, and base.Init runs before any entry is made.
 */
using UnityEngine;

namespace Reptile
{
    public class ShieldCopAnimInfo : EnemyAnimInfos
    {
        public override void Init(EnemyAnimations target)
        {
            base.Init(target);

            // A hash matches only if its string equals the other entry's name; stateMove hashes
            // "moveRun" and stateJumpDownFence hashes "jumpDown".
            int stateIdleTube = Animator.StringToHash("idleTube");
            int stateIdleAgro = Animator.StringToHash("idleAgro");
            int stateMove = Animator.StringToHash("moveRun");
            int stateMoveShuffle = Animator.StringToHash("moveShuffle");
            int stateVaultFence = Animator.StringToHash("vaultFence");
            int stateJumpDownFence = Animator.StringToHash("jumpDown");
            int stateGetUp = Animator.StringToHash("getUp");
            int stateAttackMeleeA = Animator.StringToHash("attackMeleeA");
            int stateAttackMeleeB = Animator.StringToHash("attackMeleeB");
            int stateGetHitA = Animator.StringToHash("getHitA");
            int stateGetHitB = Animator.StringToHash("getHitB");
            int stateGetHitFlyBack = Animator.StringToHash("getHitFlyBack");
            int stateGetHitLyingDown = Animator.StringToHash("getHitLyingDown");

            // idleTube is created with no layer and no crossfades of its own, although the
            // locomotion states list it.
            new AnimInfo(target, "idleTube");
            // idleAgro, moveShuffle and moveRun each list the other two plus idleTube, getUp, both
            // melee attacks, both getHit states and the two fence moves; all use 0.2 except 0.15
            // for vaultFence and jumpDown.
            var idleAgro = new AnimInfo(target, "idleAgro")
            { layer = 0 };
            idleAgro.crossFades.Add(stateIdleTube, 0.2f);
            idleAgro.crossFades.Add(stateMoveShuffle, 0.2f);
            idleAgro.crossFades.Add(stateMove, 0.2f);
            idleAgro.crossFades.Add(stateGetUp, 0.2f);
            idleAgro.crossFades.Add(stateAttackMeleeA, 0.2f);
            idleAgro.crossFades.Add(stateAttackMeleeB, 0.2f);
            idleAgro.crossFades.Add(stateGetHitA, 0.2f);
            idleAgro.crossFades.Add(stateGetHitB, 0.2f);
            idleAgro.crossFades.Add(stateVaultFence, 0.15f);
            idleAgro.crossFades.Add(stateJumpDownFence, 0.15f);

            new AnimInfo(target, "idleRunAway")
            { layer = 0 };

            // Unlike idleAgro, moveShuffle uses 0.5 rather than 0.2 for idleAgro and moveRun.
            var moveShuffle = new AnimInfo(target, "moveShuffle")
            { layer = 0 };
            moveShuffle.crossFades.Add(stateIdleTube, 0.2f);
            moveShuffle.crossFades.Add(stateIdleAgro, 0.5f);
            moveShuffle.crossFades.Add(stateMove, 0.5f);
            moveShuffle.crossFades.Add(stateGetUp, 0.2f);
            moveShuffle.crossFades.Add(stateAttackMeleeA, 0.2f);
            moveShuffle.crossFades.Add(stateAttackMeleeB, 0.2f);
            moveShuffle.crossFades.Add(stateGetHitA, 0.2f);
            moveShuffle.crossFades.Add(stateGetHitB, 0.2f);
            moveShuffle.crossFades.Add(stateVaultFence, 0.15f);
            moveShuffle.crossFades.Add(stateJumpDownFence, 0.15f);

            // moveRun mirrors moveShuffle, using 0.5 for idleAgro and moveShuffle.
            var moveRun = new AnimInfo(target, "moveRun")
            { layer = 0 };
            moveRun.crossFades.Add(stateIdleTube, 0.2f);
            moveRun.crossFades.Add(stateIdleAgro, 0.5f);
            moveRun.crossFades.Add(stateMoveShuffle, 0.5f);
            moveRun.crossFades.Add(stateGetUp, 0.2f);
            moveRun.crossFades.Add(stateAttackMeleeA, 0.2f);
            moveRun.crossFades.Add(stateAttackMeleeB, 0.2f);
            moveRun.crossFades.Add(stateGetHitA, 0.2f);
            moveRun.crossFades.Add(stateGetHitB, 0.2f);
            moveRun.crossFades.Add(stateVaultFence, 0.15f);
            moveRun.crossFades.Add(stateJumpDownFence, 0.15f);

            new AnimInfo(target, "runAway")
            { layer = 0 };
            new AnimInfo(target, "runAwayB")
            { layer = 0 };

            // vaultFence and jumpDownLand list only the two locomotion states, at 0.15; jumpDown
            // itself has none.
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

            new AnimInfo(target, "attackMeleeA")
            { layer = 0 };
            new AnimInfo(target, "attackMeleeB")
            { layer = 0 };

            // beatShield and lookAround both list the two melee attacks at 0.3.
            var beatShield = new AnimInfo(target, "beatShield")
            { layer = 0 };
            beatShield.crossFades.Add(stateAttackMeleeA, 0.3f);
            beatShield.crossFades.Add(stateAttackMeleeB, 0.3f);

            var lookAround = new AnimInfo(target, "lookAround")
            { layer = 0 };
            lookAround.crossFades.Add(stateAttackMeleeA, 0.3f);
            lookAround.crossFades.Add(stateAttackMeleeB, 0.3f);

            // getHitA and getHitB list each other at 0.2, and getHitFlyBack lists both.
            new AnimInfo(target, "getHitA")
            { layer = 0 }.crossFades.Add(stateGetHitB, 0.2f);
            new AnimInfo(target, "getHitB")
            { layer = 0 }.crossFades.Add(stateGetHitA, 0.2f);
            // getHitSpray sets no layer.
            new AnimInfo(target, "getHitSpray");
            var getHitFlyBack = new AnimInfo(target, "getHitFlyBack")
            { layer = 0 };
            getHitFlyBack.crossFades.Add(stateGetHitA, 0.2f);
            getHitFlyBack.crossFades.Add(stateGetHitB, 0.2f);

            new AnimInfo(target, "getHitJuggle")
            { layer = 0 };
            new AnimInfo(target, "getHitLyingDown")
            { layer = 0 };
            new AnimInfo(target, "land")
            { layer = 0 };
            new AnimInfo(target, "lieDown")
            { layer = 0 };

            // getUp lists getHitFlyBack and getHitLyingDown at 0.2.
            var getUpInfo = new AnimInfo(target, "getUp")
            { layer = 0 };
            getUpInfo.crossFades.Add(stateGetHitFlyBack, 0.2f);
            getUpInfo.crossFades.Add(stateGetHitLyingDown, 0.2f);

            // shieldOpenStunned uses a longer 0.5 fade for both getHit states.
            var shieldOpenStunned = new AnimInfo(target, "shieldOpenStunned")
            { layer = 0 };
            shieldOpenStunned.crossFades.Add(stateGetHitA, 0.5f);
            shieldOpenStunned.crossFades.Add(stateGetHitB, 0.5f);

            new AnimInfo(target, "shieldBlock")
            { layer = 0 };
            // shieldUp is the only entry here given layer 1.
            new AnimInfo(target, "shieldUp")
            { layer = 1 };

            // The last four are registered by name only, with no layer or crossfades.
            new AnimInfo(target, "moveDirectionX");
            new AnimInfo(target, "moveDirectionY");
            new AnimInfo(target, "fallAngle");
            new AnimInfo(target, "dropDuration");
        }
    }
}
