/*
 * Launches the player off a vert wall and keeps them in a vertical plane through jumpOffPoint
 * until they land. Trigger stores the launch point and plane normal, then activates the ability.
 * OnStartAbility builds the launch velocity and snaps the position onto that plane.
 * FixedUpdateAbility times air tricks and scores each one after a delay, smooths the visual
 * rotation and offset, and ends on ground that is not on layer 23. After 0.1 s in the air it also
 * offers an air dash along or against the plane normal.
 */
using UnityEngine;

namespace Reptile
{
    public class VertAbility : Ability
    {
        float trickDuration;

        /// <summary>
        /// Set when a trick starts. The score is awarded 0.25 s later in FixedUpdateAbility, not
        /// immediately.
        /// </summary>
        bool trickScoreBuffered;
        float trickTimer;
        AirTrickAbility.TrickType trickType;

        public Vector3 jumpOffPoint;
        public bool readyToLaunch;
        public Vector3 readyToLaunchNormal;

        Vector3 planeRight;
        Vector3 planeNormal;

        /// <summary>
        /// The visual is offset 0.6 units against planeNormal and 1 unit up from the physics
        /// transform while in the air. OnStopAbility zeroes it again.
        /// </summary>
        float visualPosOffsetHorizontal = -0.6f;

        /// <summary>
        /// Null means the next airborne frame takes the target rotation directly instead of
        /// blending toward it.
        /// </summary>
        Quaternion? visualRotation;

        public VertAbility(Player player) : base(player) { }

        public override void Init()
        {
            normalRotation = false;
            normalMovement = true;
            acc = 0;
            decc = 0;
            targetSpeed = 0;
            treatPlayerAsSortaGrounded = true;

            customCameraMode = new CameraModeVert(this);
        }

        public override void OnStartAbility()
        {
            p.hitbox.SetActive(true);

            canStartGrind = false;
            readyToLaunch = false;
            trickDuration = p.airTrickAbility.trickingTrickDuration;
            // The trick duration defaults to the tricking value and is replaced by the skateboard,
            // BMX or inline value for those styles.
            if (p.moveStyle == MoveStyle.SKATEBOARD || p.moveStyle == MoveStyle.SPECIAL_SKATEBOARD) trickDuration = p.airTrickAbility.skateboardTrickDuration;
            else if (p.moveStyle == MoveStyle.BMX) trickDuration = p.airTrickAbility.bmxTrickDuration;
            else if (p.moveStyle == MoveStyle.INLINE) trickDuration = p.airTrickAbility.inlineTrickDuration;

            p.PlayAnim(Animator.StringToHash("jump"), false);
            p.ForceUnground(false);

            p.SetRotHard(planeNormal);

            //determine velocity
            Vector3 jumpDirection = Vector3.ProjectOnPlane(p.reallyMovedVelocity, planeNormal).normalized;
            // If the direction leans more than vertMaxSideJumpAngle from straight up, it is
            // rotated back toward up by the excess. For example, 50° against a 30° limit is
            // rotated 20°, so it ends at the limit.
            float curAngle = Vector3.Angle(Vector3.up, jumpDirection);
            if (curAngle > p.vertMaxSideJumpAngle)
            {
                jumpDirection = Quaternion.AngleAxis(curAngle - p.vertMaxSideJumpAngle, Vector3.Cross(jumpDirection, Vector3.up)) * jumpDirection;
            }

            // The planeNormal component, scaled by vertJumpAway, is added, and the sum is
            // renormalized before scaling to vertTopJumpSpeed.
            jumpDirection = (jumpDirection + (planeNormal * p.vertJumpAway)).normalized;
            jumpDirection *= p.vertTopJumpSpeed;

            p.SetVelocity(jumpDirection);
            // Removes the player's offset along planeNormal, which puts them on the plane through
            // jumpOffPoint. The height is then clamped to no lower than jumpOffPoint.
            Vector3 launchPosition = jumpOffPoint + Vector3.ProjectOnPlane(p.tf.position - jumpOffPoint, planeNormal);
            launchPosition.y = Mathf.Max(launchPosition.y, jumpOffPoint.y);
            p.motor.SetPositionTeleport(launchPosition);

            // Determine visual rotation
            p.SetVisualRot(Quaternion.LookRotation(jumpDirection, planeNormal), true);
            // 1 − exp(−k·dt) gives a blend that is independent of frame rate; k is 18 here and 2
            // while airborne, so the first frame snaps much harder.
            p.visualTf.position = Vector3.Lerp(p.visualTf.position, p.tf.position + (planeNormal * visualPosOffsetHorizontal) + Vector3.up, 1f - Mathf.Exp(-18 * Core.dt));
            visualRotation = null;
        }

        public override void FixedUpdateAbility()
        {
            if (trickTimer > 0)
            {
                trickTimer -= Core.dt;
                // With a trick duration of 1, the score is given once trickTimer drops below 0.75,
                // that is 0.25 s after the start.
                if (trickScoreBuffered && trickTimer < (trickDuration - 0.25f))
                {
                    p.airTrickAbility.Trick(trickType);
                    trickScoreBuffered = false;
                }
            }

            // A new trick can start only once less than 0.3 s of the previous one remains, or when
            // none is running.
            if (trickTimer < 0.3f && p.AnyTrickInput())
            {
                StartTrick();
            }

            // Grinding is allowed from the first frame the vertical velocity is zero or downward,
            // and stays allowed for the rest of the ability.
            bool grindBoardUp = p.GetVelocity().y <= 0;
            if (grindBoardUp)
            {
                canStartGrind = true;
            }

            if (p.OnAnyGround())
            {
                // Landing on a collider on layer 23 does not end the ability; any other ground
                // does.
                if (p.motor.groundCollider.gameObject.layer != 23)
                {
                    p.StopCurrentAbility();
                    return;
                }
            }
            else
            {
                if (p.smoothRotation)
                {
                    Quaternion targetRotation = Quaternion.LookRotation(planeNormal, p.GetVelocity()) * Quaternion.Euler(-90, 90, 90);
                    if (!visualRotation.HasValue)
                    {
                        visualRotation = targetRotation;
                    }
                    else
                    {
                        visualRotation = Quaternion.Lerp(visualRotation.Value, targetRotation, 1f - Mathf.Exp(-5 * Core.dt));
                    }
                    p.SetVisualRot(visualRotation.Value, false);
                }
                else
                {
                    p.visualTf.rotation = Quaternion.Lerp(p.visualTf.rotation, Quaternion.LookRotation(Vector3.down, planeNormal), 1f - Mathf.Exp(-1.3f * Core.dt));
                }

                p.visualTf.position = Vector3.Lerp(p.visualTf.position, p.tf.position + (planeNormal * visualPosOffsetHorizontal) + Vector3.up, 1f - Mathf.Exp(-2 * Core.dt));

                if (p.abilityTimer > 0.1f)
                {
                    // The dash direction follows planeNormal while falling and the opposite
                    // direction while still rising.
                    Vector3 dashDirection = grindBoardUp ? planeNormal : -planeNormal;
                    p.airDashAbility.CheckActivation(dashDirection);
                    return;
                }
            }
        }

        void StartTrick()
        {
            AirTrickAbility airTrick = p.airTrickAbility;
            airTrick.curTrick = p.InputToTrickNumber();
            // A boost trick lasts 1.5 times the trick duration and spends boostTrickCost from the
            // boost charge. A normal trick uses the plain duration and scores as VERT_TRICK.
            if (p.CheckBoostTrick())
            {
                p.PlayVoice(AudioClipID.VoiceBoostTrick, VoicePriority.BOOST_TRICK);
                p.PlayAnim(airTrick.airBoostTrickHashes[airTrick.curTrick], false);
                trickScoreBuffered = true;
                trickTimer = trickDuration * 1.5f;
                p.AddBoostCharge(-p.boostTrickCost);
                trickType = AirTrickAbility.TrickType.BOOST_TRICK;
            }
            else
            {
                p.PlayAnim(airTrick.airTrickHashes[airTrick.curTrick], false);
                trickScoreBuffered = true;
                trickTimer = trickDuration;
                trickType = AirTrickAbility.TrickType.VERT_TRICK;
            }
        }

        public void Trigger(Vector3 jumpOffPoint)
        {
            // This keeps only the horizontal part of readyToLaunchNormal. For example, (0, 0.6,
            // 0.8) gives planeRight (0.8, 0, 0) and planeNormal (0, 0, 0.8), which is not
            // renormalized.
            planeRight = Vector3.Cross(Vector3.up, readyToLaunchNormal) * -1;
            planeNormal = Vector3.Cross(planeRight, Vector3.up) * -1;

            //in case we want a different plane normal based on vert curvature
            Trigger(jumpOffPoint, planeNormal);
        }

        //planeNormal points towards the wall the player is going vert on. 
        public void Trigger(Vector3 jumpOffPoint, Vector3 planeNormal)
        {
            // OnStartAbility reads jumpOffPoint and planeNormal, so both are stored before the
            // ability is activated.
            this.jumpOffPoint = jumpOffPoint;
            this.planeNormal = planeNormal;
            p.ActivateAbility(this);
        }

        public override void OnStopAbility()
        {
            p.hitbox.SetActive(false);
            // Undoes the airborne visual offset so the visual returns to the physics transform.
            p.visualTf.localPosition = Vector3.zero;
            normalMovement = true;
        }
    }
}
