/*
 * Sets up the tankwalker's animation entries on an EnemyAnimations target after the base setup
 * runs. Each AnimInfo is built with target and held only in a reused local, so any lasting effect
 * of creating one comes through its constructor. Four crossfades are added: idle to walk at 0.5,
 * idle to headStab at 1, walk to idle at 0.5, and aimMachineguns to prepareMachineguns at 0.5.
 */
using UnityEngine;
// ReSharper disable all

namespace Reptile
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class TankwalkerAnimInfo : EnemyAnimInfos
    {
        public override void Init(EnemyAnimations target)
        {
            base.Init(target);

            AnimInfo ai = new AnimInfo(target, "idle");
            // Crossfade keys are Animator.StringToHash values, so each name must match the other
            // entry's name exactly, case included.
            ai.crossFades.Add(Animator.StringToHash("walk"), 0.5f);
            ai.crossFades.Add(Animator.StringToHash("headStab"), 1f);
            
            ai = new AnimInfo(target, "walk");
            ai.crossFades.Add(Animator.StringToHash("idle"), 0.5f);

            ai = new AnimInfo(target, "pound");
            ai = new AnimInfo(target, "slapRight");
            ai = new AnimInfo(target, "slapLeft");
            ai = new AnimInfo(target, "headStab");
            ai = new AnimInfo(target, "prepareMachineguns");
            ai = new AnimInfo(target, "aimMachineguns");
            // Only this later entry gets a crossfade, and it goes back toward prepareMachineguns.
            ai.crossFades.Add(Animator.StringToHash("prepareMachineguns"), 0.5f);
            ai = new AnimInfo(target, "machinegunsEnd");
            ai = new AnimInfo(target, "ventStart");
            ai = new AnimInfo(target, "ventEnd");
            ai = new AnimInfo(target, "AimDistance");
            ai = new AnimInfo(target, "AimAngle");
            ai = new AnimInfo(target, "tankwalkerLoseLeftArm");
            ai = new AnimInfo(target, "tankwalkerLoseRightArm");
            ai = new AnimInfo(target, "tankwalkerDie");
            ai = new AnimInfo(target, "tankwalkerMortarShoot");
            ai = new AnimInfo(target, "MoveX");
            ai = new AnimInfo(target, "MoveY");
        }
    }
}
