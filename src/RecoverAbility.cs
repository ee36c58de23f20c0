/*
 * Get-up state: leaves the equipped movestyle, plays the getUp animation, and blocks combat for 7
 * seconds. Normal movement stays on with a target speed of 0, and the ability stops itself after
 * 3.5 seconds.
 */
using UnityEngine;

namespace Reptile
{
    public class RecoverAbility : Ability
    {
        private int getUpHash = Animator.StringToHash("getUp");

        public RecoverAbility (Player player) : base(player)
        {

        }
        public override void Init()
        {
            normalMovement = true;
            normalRotation = false;
            canStartGrind = false;
            canStartWallrun = false;
            targetSpeed = 0;
        }

        public override void OnStartAbility()
        {
            p.SwitchToEquippedMovestyle(false, false);
            p.PlayAnim(getUpHash);
            WorldHandler.instance.AddCombatBlocker(7f);

        }

        public override void UpdateAbility()
        {
            if (p.abilityTimer > 3.5f) p.StopCurrentAbility();
            
        }
    }
}
