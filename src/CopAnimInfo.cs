/*
 * Sets up the cop animation table like the basic cop's, but with cop-prefixed names: each AnimInfo
 * is constructed against target, and some get a layer and crossFades keyed by other states'
 * hashes. Ground movement states on layer 0 fade among themselves at 0.2. The shooting and sniper
 * states sit on layer 1 with 0.5 fades, and the shield idle is the only entry placed on layer 2. A
 * hash only has to exist before the Add that uses it, so hashes are declared in several places.
 */
using UnityEngine;

namespace Reptile
{
    public class CopAnimInfo : EnemyAnimInfos
    {
        public override void Init(EnemyAnimations target)
        {
            base.Init(target);

            new AnimInfo(target, "copIdle");
            int pShieldCopIdle = Animator.StringToHash("shieldCopIdle");
            int pCopIdle = Animator.StringToHash("copIdle");
            int pCopAgro = Animator.StringToHash("copAgro");
            int pCopRun = Animator.StringToHash("copRun");
            int pHitBounce = Animator.StringToHash("hitBounce");
            int pCopAttackMelee = Animator.StringToHash("copAttackMelee");
            int pCopShuffle = Animator.StringToHash("copShuffle");

            new AnimInfo(target, "shieldCopIdle");
            // copShuffle, copRun and copAgro each list the idle, movement, hitBounce and melee
            // hashes except their own. copRun is the only one of the three that omits
            // shieldCopIdle.
            AnimInfo copShuffle = new AnimInfo(target, "copShuffle") { layer = 0 };
            copShuffle.crossFades.Add(pCopIdle, 0.2f);
            copShuffle.crossFades.Add(pShieldCopIdle, 0.2f);
            copShuffle.crossFades.Add(pCopAgro, 0.2f);
            copShuffle.crossFades.Add(pCopRun, 0.2f);
            copShuffle.crossFades.Add(pHitBounce, 0.2f);
            copShuffle.crossFades.Add(pCopAttackMelee, 0.2f);

            AnimInfo copRun = new AnimInfo(target, "copRun") { layer = 0 };
            copRun.crossFades.Add(pCopIdle, 0.2f);
            copRun.crossFades.Add(pCopAgro, 0.2f);
            copRun.crossFades.Add(pCopShuffle, 0.2f);
            copRun.crossFades.Add(pHitBounce, 0.2f);
            copRun.crossFades.Add(pCopAttackMelee, 0.2f);


            AnimInfo copAgro = new AnimInfo(target, "copAgro") { layer = 0 };
            copAgro.crossFades.Add(pCopIdle, 0.2f);
            copAgro.crossFades.Add(pShieldCopIdle, 0.2f);
            copAgro.crossFades.Add(pCopShuffle, 0.2f);
            copAgro.crossFades.Add(pCopRun, 0.2f);
            copAgro.crossFades.Add(pHitBounce, 0.2f);
            copAgro.crossFades.Add(pCopAttackMelee, 0.2f);

            new AnimInfo(target, "copGetHit").layer = 0;
            new AnimInfo(target, "copGetHit2").layer = 0;
            new AnimInfo(target, "copGetHitHard").layer = 0;
            new AnimInfo(target, "lieDown").layer = 0;
            new AnimInfo(target, "copGetHitLyingDown").layer = 0;
            int pCopGetHitHard = Animator.StringToHash("copGetHitHard");
            int pSniperAim = Animator.StringToHash("sniperAim");
            int pCopShootIdle = Animator.StringToHash("copShootIdle");
            // The object initializer sets layer before crossFades is reached, so each of these
            // entries fits in one expression. hitBounce lists only copGetHitHard.
            new AnimInfo(target, "hitBounce") { layer = 0 }.crossFades.Add(pCopGetHitHard, 0.2f);
            // copShootIdle and sniperAim name each other, and copReload below also names
            // sniperAim, all at 0.5 on layer 1.
            new AnimInfo(target, "copShootIdle") { layer = 1 }.crossFades.Add(pSniperAim, 0.5f);
            new AnimInfo(target, "sniperAim") { layer = 1 }.crossFades.Add(pCopShootIdle, 0.5f);

            new AnimInfo(target, "copAttackMelee").layer = 0;
            new AnimInfo(target, "copGrabGun");
            new AnimInfo(target, "copGrabBaton");

            new AnimInfo(target, "copReload") { layer = 1 }.crossFades.Add(pSniperAim, 0.5f);
            new AnimInfo(target, "copShieldIdle") { layer = 2 };
            int pCopShieldAttack = Animator.StringToHash("copShieldAttack");
            // copShieldBash and copShieldBeat both list copShieldAttack at 0.5 but are given no
            // layer here.
            new AnimInfo(target, "copShieldBash").crossFades.Add(pCopShieldAttack, 0.5f);
            new AnimInfo(target, "copShieldBeat").crossFades.Add(pCopShieldAttack, 0.5f);
            new AnimInfo(target, "copShieldLookAround");
            new AnimInfo(target, "copShieldAttack");
            new AnimInfo(target, "copShieldOpenIdle");

            // enemyDirectionX, enemyDirectionY, sniperAimAngle and aim are constructed like states
            // but get no layer or fades.
            new AnimInfo(target, "enemyDirectionX");
            new AnimInfo(target, "enemyDirectionY");
            new AnimInfo(target, "sniperAimAngle");
            int pHover = Animator.StringToHash("hover");
            int pPoliceCaptainIreneAttack = Animator.StringToHash("policeCaptainIreneAttack");
            int pPoliceCaptainIreneAttackHit = Animator.StringToHash("policeCaptainIreneAttackHit");
            // The three police captain entries form a loop. The attack lists hover, the attack hit
            // lists the attack at a short 0.05, and hover lists the attack hit.
            new AnimInfo(target, "policeCaptainIreneAttack").crossFades.Add(pHover, 0.2f);
            new AnimInfo(target, "policeCaptainIreneAttackHit").crossFades.Add(pPoliceCaptainIreneAttack, 0.05f);
            new AnimInfo(target, "hover").crossFades.Add(pPoliceCaptainIreneAttackHit, 0.2f);
            new AnimInfo(target, "aim");
        }
    }
}
