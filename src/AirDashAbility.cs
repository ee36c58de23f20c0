/*
 * Performs a single mid-air dash. It needs a fresh jump press while airborne, haveAirDash set, and
 * the press not being spent on a normal jump. OnStartAbility aims the player flat along the steer
 * input or a fallback direction, sets a horizontal dash speed and an upward push, and
 * FixedUpdateAbility ends the dash on landing or after 0.35 s. On the special skateboard style the
 * start hands off to the air trick ability instead.
 */
using UnityEngine;

namespace Reptile
{
    public class AirDashAbility : Ability
    {
        /// <summary>
        /// CheckActivation requires this flag and a normal dash start clears it, so each grant
        /// allows one dash.
        /// </summary>
        public bool haveAirDash;
        public float airDashSpeed;

        float duration = 0.35f;
        float airDashStartSpeed = 9.0f;
        float airDashInitialUpSpeed = 4.0f;

        int airDashHash = Animator.StringToHash("airDash");

        /// <summary>
        /// A fallback facing that is non-null only during the CheckActivation(Vector3) call. The
        /// rest of the time the null-coalesce below falls through to the player's own direction.
        /// </summary>
        private Vector3? dirIfNoSteer = null;

        public AirDashAbility(Player player) : base(player)
        {
        }

        public override void Init()
        {
            decc = p.stats.groundDecc;
            allowNormalJump = false;
        }

        public override void OnStartAbility()
        {
            if(p.moveStyle == MoveStyle.SPECIAL_SKATEBOARD) // skydash input no matter what on swaggerboard
            {
                p.ActivateAbility(p.airTrickAbility);
                Vector3 vel = p.GetVelocity();
                vel.y = 5.0f;
                p.SetVelocity(vel);
                return;
            }
            p.ringParticles.Emit(1);
            airDashSpeed = airDashStartSpeed;
            Vector3 dir = p.moveInput;
            if (dir.sqrMagnitude == 0)
                dir = dirIfNoSteer ?? p.dir;
            dir = Vector3.ProjectOnPlane(dir, Vector3.up).normalized;
            if (p.smoothRotation)
            {
                p.SetRotHard(dir);
            }
            else 
            {
                p.SetRotation(dir);
            }
            p.OrientVisualInstantReset();
            // Speed above the start speed is kept in proportion to how closely the dash lines up
            // with the current travel. At flat speed 15 and a dot of 0.5 the speed is 9 + (15 - 9)
            // * 0.5 = 12, while a turn of 90 degrees or more clamps dot to 0 and gives exactly 9.
            if (p.GetFlatVelocity().magnitude > airDashStartSpeed)
            {
                float dot = Vector3.Dot(dir, p.GetFlatVelocity().normalized);
                if (dot < 0) dot = 0;
                airDashSpeed = airDashStartSpeed + (p.GetFlatVelocity().magnitude - airDashStartSpeed) * dot;
            }
            // Vertical speed is at least 4, and a faster upward velocity is kept as it is.
            p.SetVelocity(new Vector3(dir.x * airDashSpeed, Mathf.Max(airDashInitialUpSpeed, p.GetVelocity().y), dir.z * airDashSpeed));
            targetSpeed = airDashSpeed;
            haveAirDash = false;
            p.PlayAnim(airDashHash, true);

            Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.airdash, p.playerOneShotAudioSource);
            p.wallrunAbility.cooldownTimer = 0;
            p.wallrunAbility.wallrunLine = null;
        }

        public override void FixedUpdateAbility()
        {
            p.airialHitbox.SetActive(true);

            p.SetBoostpackAndFrictionEffects(BoostpackEffectMode.AIRDASH, FrictionEffectMode.OFF);
            
            // The dash ends on landing or once abilityTimer passes 0.35 s.
            if (p.IsGrounded() || p.abilityTimer > duration)
            {
                p.StopCurrentAbility();
                return;
            }

            p.ledgeClimbAbility.CheckActivation();

            p.SetVisualRotLocal0();
        }

        /// <summary>
        /// The fallback is set only around the inner check, so OnStartAbility can read it if
        /// activation happens during this call. It is cleared again whatever the result.
        /// </summary>
        public bool CheckActivation(Vector3 _dirIfNoSteer)
        {
            dirIfNoSteer = _dirIfNoSteer;
            bool result = CheckActivation();
            dirIfNoSteer = null;
            return result;
        }

        public override bool CheckActivation()
        {
            if (p.jumpButtonNew && !p.IsGrounded() && haveAirDash)
            {
                // Dashes only when the same press won't become a normal jump: either no jump was
                // requested or jumping isn't allowed.
                if (!p.jumpRequested || !p.JumpIsAllowed())
                {
                    if (!locked)
                    {
                        p.ActivateAbility(this);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Realigns the visual's tilt to the ground normal. It uses the smoothed setter when
        /// smoothRotation is on, and otherwise sets up directly and then reapplies the motor's yaw.
        /// </summary>
        public override void OnStopAbility()
        {
            p.airialHitbox.SetActive(false);
            if (p.smoothRotation)
            {
                p.SetVisualRotXZ(Quaternion.FromToRotation(Vector3.up, p.motor.groundNormalVisual));
            }
            else
            {
                p.visualTf.up = p.motor.groundNormalVisual;
                p.visualTf.Rotate(0, p.motor.transform.localEulerAngles.y, 0, Space.Self);
            }
        }
    }
}
