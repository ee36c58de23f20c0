/*
 * Builds the animation table for this enemy type by creating an AnimInfo against target for each
 * named state. Most entries set no layer, and only the three chest states are put on layer 1.
 * Crossfade keys are Animator.StringToHash values of other entries' names, so each string must
 * match exactly, including case. base.Init runs first.
 */
using UnityEngine;

namespace Reptile
{
    public class SnakeBossAnimInfo : EnemyAnimInfos
    {
        public override void Init(EnemyAnimations target)
        {
            base.Init(target);

            
            // These locals use each state's exact spelling and case, because the hash depends on
            // both.
            int mortarShoot = Animator.StringToHash("mortarShoot");
            int MachineGunPrepare = Animator.StringToHash("MachineGunPrepare");
            int MachineGunVentEnd = Animator.StringToHash("MachineGunVentEnd");
            int startMortar = Animator.StringToHash("startMortar");
            int stopMortar = Animator.StringToHash("stopMortar");
            int MachineGunAim = Animator.StringToHash("MachineGunAim");



            // idle has the longest fades in this table: 1.0 for mortarShoot and MachineGunPrepare,
            // and 0.5 for stopMortar and MachineGunVentEnd.
            var idle = new AnimInfo(target, "idle");
            idle.crossFades.Add(mortarShoot, 1.0f);
            idle.crossFades.Add(stopMortar, 0.5f);
            idle.crossFades.Add(MachineGunVentEnd, 0.5f);
            idle.crossFades.Add(MachineGunPrepare, 1f);
            new AnimInfo(target, "idleNoArms");
            new AnimInfo(target, "startMortar");
            // mortarShoot lists startMortar, and stopMortar lists mortarShoot, both at 0.2.
            new AnimInfo(target, "mortarShoot").crossFades.Add(startMortar, 0.2f);
            new AnimInfo(target, "stopMortar").crossFades.Add(mortarShoot, 0.2f);

            // The idle hash is computed inline here because no local holds it.
            new AnimInfo(target, "MachineGunPrepare").crossFades.Add(Animator.StringToHash("idle"), 0.5f);
            new AnimInfo(target, "MachineGunAim");
            // MachineGunToVent lists MachineGunAim at 0.52; the other machine-gun states have no
            // fades.
            new AnimInfo(target, "MachineGunToVent").crossFades.Add(MachineGunAim, 0.52f);
            new AnimInfo(target, "MachineGunStop");
            new AnimInfo(target, "MachineGunVenting");
            new AnimInfo(target, "MachineGunVentEnd");

            // The recoil and RailRiders variants below are registered by name only.
            new AnimInfo(target, "LoseArmRecoil");
            new AnimInfo(target, "LoseArmRecoilLowLeft");
            new AnimInfo(target, "LoseArmRecoilLowRight");
            new AnimInfo(target, "LoseArmRecoilMidLeft");
            new AnimInfo(target, "LoseArmRecoilMidRight");
            new AnimInfo(target, "LoseArmRecoilHighLeft");
            new AnimInfo(target, "LoseArmRecoilHighRight");

            new AnimInfo(target, "mortarAimDir");

            // The chest states are the only layer-1 entries.
            new AnimInfo(target, "chestClose")
            {
                layer = 1
            };
            new AnimInfo(target, "chestOpen")
            {
                layer = 1
            };
            new AnimInfo(target, "chestPeak")
            {
                layer = 1
            };

            new AnimInfo(target, "RailRidersLowStart");
            new AnimInfo(target, "RailRidersMidStart");
            new AnimInfo(target, "RailRidersHighStart");
            new AnimInfo(target, "RailRidersHighStop");
            new AnimInfo(target, "RailRidersMidStop");
            new AnimInfo(target, "RailRidersLowStop");

            new AnimInfo(target, "RailRidersHighToVent");
            new AnimInfo(target, "RailRidersHighVentEnd");

            new AnimInfo(target, "RailRidersMidToVent");
            new AnimInfo(target, "RailRidersMidVentStart");
            new AnimInfo(target, "RailRidersMidVentEnd");

            new AnimInfo(target, "RailRidersLowToVent");
            new AnimInfo(target, "RailRidersLowVentStart");
            new AnimInfo(target, "RailRidersLowVentEnd");

            new AnimInfo(target, "die");
        }
    }
}
