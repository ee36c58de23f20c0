/*
 * Holds the player captive after a turret catch, pinning them to a target transform each frame,
 * with a screen shake and a combat blocker for the catch duration. Trick input counts as
 * struggling, at most once per 0.2 s, and each struggle plays an alternating animation and removes
 * a cuff. More than five struggles call BreakFree, which stops the ability, bounces the player and
 * tells the turret. If 6.3 s pass first, the player is marked caught and damaged, and the
 * animation set depends on whether both cuff slots are filled.
 */
using UnityEngine;

namespace Reptile
{
    public class CaughtAbility : Ability
    {
        /// <summary>
        /// Seconds until capture. Struggles count only before 5.5 s, so none can be added in the
        /// last 0.8 s.
        /// </summary>
        float duration = 6.3f;
        /// <summary>
        /// Counted struggles; the sixth one triggers BreakFree.
        /// </summary>
        int inputs;
        public bool caught;

        public Transform target;
        
        int turretCaughtHash = Animator.StringToHash("turretCaught");
        int turretCaughtNoChainsHash = Animator.StringToHash("turretCaughtNoChains");
        int turretStruggleAHash = Animator.StringToHash("turretStruggleA");
        int turretStruggleNoChainsAHash = Animator.StringToHash("turretStruggleNoChainsA");
        int turretStruggleBHash = Animator.StringToHash("turretStruggleB");
        int turretStruggleNoChainsBHash = Animator.StringToHash("turretStruggleNoChainsB");
        
        bool currentStruggleAnim;
        float lastStrugTime;
        bool struggling;

        public TurretEnemy turret;

        Vector3 startPos = Vector3.zero;

        public CaughtAbility(Player player) : base(player)
        {
        }

        public override void Init()
        {
            normalMovement = false;
            normalRotation = false;
            canStartGrind = false;
            canStartWallrun = false;
        }

        public override void OnStartAbility()
        {
            p.SwitchToEquippedMovestyle(false, false, true, true);
            p.StartScreenShake(ScreenShakeType.MEDIUM, 0.6f, false);
            startPos = p.tf.position;
            p.SetPosAndRotHard(target.position, target.rotation);
            // Both cuff slots filled selects the chained animation set; otherwise the no-chains
            // set is used.
            if(p.attachedCuffs[0] != null && p.attachedCuffs[1] != null)
            {
                p.PlayAnim(turretCaughtHash);
            }
            else
            {
                p.PlayAnim(turretCaughtNoChainsHash);
            }

            // UpdateAbility sets this same value every frame, and it goes back to 0 after 5.5 s,
            // on breaking free and on stop.
            p.breakChainContextAvailable = 10;
            targetSpeed = 0;

            inputs = 0;
            caught = false;


            WorldHandler.instance.AddCombatBlocker(duration);
        }

        public override void UpdateAbility()
        {
            p.breakChainContextAvailable = 10;

            // Each frame the player is placed 0.9 below the target, not at the exact target used
            // on start, and the visual orientation is reset.
            p.SetPosAndRotHard(target.position - Vector3.up * 0.9f, target.rotation);
            p.OrientVisualInstantReset();

            p.characterVisual.feetIK = false;

            if (p.abilityTimer > duration)
            {
                caught = true;
                p.ChangeHP(6); // Kill the player
            }

            if (p.AnyTrickInput() && p.abilityTimer < 5.5f)
            {
                struggling = true;
                // Holding trick input struggles at most every 0.2 s, timed with Time.time rather
                // than abilityTimer.
                if (Time.time > lastStrugTime + 0.2f)
                {
                    if (p.attachedCuffs[0] != null && p.attachedCuffs[1] != null)
                    {
                        p.PlayAnim(currentStruggleAnim ? turretStruggleAHash : turretStruggleBHash);
                    }
                    else
                    {
                        p.PlayAnim(currentStruggleAnim ? turretStruggleNoChainsAHash : turretStruggleNoChainsBHash);
                    }
                    // Flips between the A and B struggle animations.
                    currentStruggleAnim = !currentStruggleAnim;
                    lastStrugTime = Time.time;
                    p.RemoveCuff();
                    inputs ++;
                }
            }
            else if(Time.time > lastStrugTime + 0.5f && struggling)
            {
                struggling = false;
                if (p.attachedCuffs[0] != null && p.attachedCuffs[1] != null)
                {
                    p.PlayAnim(turretCaughtHash, false, false, p.abilityTimer / 6.2f);
                }
                else
                {
                    p.PlayAnim(turretCaughtNoChainsHash, false, false, p.abilityTimer / 6.2f);
                }
            }

            // After 5.5 s the shake restarts every frame, and the value set to 10 at the top of
            // this method is brought back to 0.
            if (p.abilityTimer > 5.5f)
            {
                p.StartScreenShake(ScreenShakeType.MEDIUM, 0.6f, false);
                p.breakChainContextAvailable = 0;
            }

            if (inputs > 5)
            {
                BreakFree();
            }
        }

        /// <summary>
        /// The ability stops before the bounce starts. turret must have been assigned for the
        /// escape notice.
        /// </summary>
        public void BreakFree()
        {
            p.StopCurrentAbility();
            p.hitBounceAbility.FreeformBounce(HitBounceAbility.BounceType.TURRET_CLAW_BOUNCE);
            p.breakChainContextAvailable = 0;
            turret.PlayerEscaped();
            p.RemoveAllCuffs();
        }

        public override void OnStopAbility()
        {
            base.OnStopAbility();
            p.breakChainContextAvailable = 0;
        }
    }
}
