/*
 * Reverses the player on the ground. OnStartAbility negates the current velocity and forward
 * speed. Each fixed step then raises the signed speed by 35 units/s² toward maxMoveSpeed along
 * p.dir. The ability stops when airborne, on jump, at max speed, or when input is released after
 * 0.25 s.
 */
using UnityEngine;

namespace Reptile
{
    // performs a quick turn
    public class QuickTurnAbility : Ability
    {
        private float speed;
        private float accel;
        private int   runHash         = Animator.StringToHash("run");
        private int   turnRunHash     = Animator.StringToHash("turnRun");

        public QuickTurnAbility(Player player) : base(player)
        {
        }

        public override void Init()
        {
            allowNormalJump   = true;
            normalMovement    = false;
            normalRotation    = false;

            accel             = 35;
        }

        public override void OnStartAbility()
        {
            p.PlayAnim(turnRunHash, false, false);
            customVelocity = -p.GetVelocity();
            // Speed starts negative, so the player keeps moving backward until acceleration brings
            // it past zero.
            speed          = -p.GetForwardSpeed();
        }

        public override void FixedUpdateAbility()
        {
            // The lower clamp bound is the current speed, so speed never drops. For example, from
            // -8 with dt 0.02 it rises by 0.7 per step.
            speed = Mathf.Clamp(speed + accel * Core.dt, speed, p.maxMoveSpeed);
            customVelocity = speed * p.dir;

            // After 0.15 s the run animation is requested on every step.
            if (p.abilityTimer > 0.15f)
            {
                p.PlayAnim(runHash, false, false);
            }
            if (!p.IsGrounded())
            {
                p.StopCurrentAbility();
                return;
            }

            // quit when player decides to no longer do the turn
            if (p.moveInput.sqrMagnitude == 0 && p.abilityTimer > quickTurnInputCheckingTimeStart)
            {
                p.StopCurrentAbility();
                return;
            }

            // Reaching max speed means the turn is complete.
            if (speed >= p.maxMoveSpeed)
            {
                p.StopCurrentAbility();
            }
        }

        public override void OnJump()
        {
            p.StopCurrentAbility();
        }

        const float quickTurnInputCheckingTimeStart = 0.25f;
    }
}
