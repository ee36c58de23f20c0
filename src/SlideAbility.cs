/*
 * Ground slide, shown as a slide, manual or cess slide depending on movestyle. A five-state
 * machine, ROLL then NORMAL, SLOPE or SUPER, then GET_UP, is run from FixedUpdateAbility.
 * SetSlideState resets the per-state timers and does one-time setup: animations, hitboxes, looping
 * audio and effect flags. Each fixed step then sets targetSpeed, acc and decc for the state,
 * checks transitions, checks stop conditions, updates the lean animation and effects, and runs the
 * failsafes. On foot the capsule shrinks to a sphere; RoomToUncrouch raycasts upward, and the stop
 * checks here and in ComboTimeout wait until there is headroom.
 */
using UnityEngine;

namespace Reptile
{
    public class SlideAbility : Ability
    {
        public SlideState slideState;

        int stopRunHash = Animator.StringToHash("stopRun");
        int rollHash = Animator.StringToHash("roll");
        int slideToRunHash = Animator.StringToHash("slideToRun");
        int slideDirectionHash = Animator.StringToHash("slideDirection");
        
        /// <summary>
        /// Reset to 0 on every SetSlideState call.
        /// </summary>
        float stateTimer;
        /// <summary>
        /// Adds up time spent below stopAtSpeed. It is not cleared when speed rises again, only on
        /// a state change, so 0.3 s slow, a fast stretch, then 0.21 s slow still reaches 0.5 s.
        /// </summary>
        float stopBySpeedTimer;
        /// <summary>
        /// Set during GET_UP: stopDecided once the decision window opens, and wantToStop from input
        /// strength.
        /// </summary>
        bool stopDecided;
        bool wantToStop;

        string trickName;

        bool slideEffect;
        bool boostEffectOn;

        /// <summary>
        /// maxMoveSpeed at start; the floor speed for ROLL and the targetSpeed set by SingleBoost.
        /// </summary>
        float baseSpeed;
        /// <summary>
        /// Set to 0.5 s by each SingleBoost and counted down every fixed step.
        /// </summary>
        float singleBoostCooldown;

        public enum SlideState
        {
            ROLL,
            NORMAL,
            SLOPE,
            SUPER,
            GET_UP
        }

        bool crouched;
        float normalCapsuleHeight;
        /// <summary>
        /// Full-height capsule values captured at start, used to restore the capsule and to size
        /// the headroom raycast.
        /// </summary>
        float normalCapsuleCenter;

        /// <summary>
        /// Dot of the horizontal ground-normal direction with the player's facing. The normal leans
        /// downhill, so values near 1 mean facing downhill and values near -1 mean facing uphill.
        /// </summary>
        float slopeDot;

        /// <summary>
        /// Grows while in a speed zone up to maxBuildUp, drains outside, and SUPER returns to
        /// NORMAL when it reaches 0.
        /// </summary>
        float superBuildUp;

        float slideAnimDir;
        float uncuffTimer;

        /// <summary>
        /// Deceleration for GET_UP; stopDecc replaces it when the player chooses to stop.
        /// </summary>
        float normalDecc = 1.6f;
        float stopDecc = 16;
        float normalAcc = 22.5f;

        float superAcc = 100f;
        /// <summary>
        /// Low deceleration used in SLOPE and SUPER so speed is held.
        /// </summary>
        float momentumSlideDecc = 0.8f;

        /// <summary>
        /// Forward speed below which stopBySpeedTimer runs.
        /// </summary>
        public float stopAtSpeed = 5.8f;
        public float superSpeed = 14.2f;

        internal float slopeSlideSpeed = 14f;
        float maxBuildUp = .35f;
        float uncuffInterval = 1f;

        public SlideAbility(Player player) : base(player)
        {
            
        }

        /// <summary>
        /// True for SKATEBOARD, BMX and INLINE; false on foot.
        /// </summary>
        public bool IsPerformingManual => (p.moveStyle == MoveStyle.SKATEBOARD || p.moveStyle == MoveStyle.BMX || p.moveStyle == MoveStyle.INLINE);

        public override void OnStartAbility()
        {
            // The capsule is read before Crouch(true) below shrinks it, so the stored values are
            // the full size.
            setSpeedOnHittingBreakable = baseSpeed = p.maxMoveSpeed;
            singleBoostCooldown = 0;

            normalCapsuleHeight = p.motor.GetCapsule().height;
            normalCapsuleCenter = p.motor.GetCapsule().center.y;
            autoAirTrickFromLauncher = false;
            wantToStop = stopDecided = false;

            // Only on foot does the slide crouch; for any other movestyle trickName keeps its
            // earlier value.
            if (p.moveStyle == MoveStyle.ON_FOOT)
            {
                trickName = "Slide";
                Crouch(true);
            }

            else if(p.moveStyle == MoveStyle.SKATEBOARD)
            {
                trickName = "Manual";
            }

            else if (p.moveStyle == MoveStyle.INLINE)
            {
                trickName = "Cess Slide";
            }

            else if (p.moveStyle == MoveStyle.BMX)
            {
                trickName = "Manual";
            }
            SetSlideState(SlideState.ROLL);

            //If you slide down an incline, you don't need to get the boost for it.
            if (p.lastElevationForSlideBoost > p.tf.position.y + 0.5f)
            {
                SingleBoost(p.boostSpeed - 1f);
            }
                
        }

        /// <summary>
        /// Every call, even re-entering the same state, clears build-up, the state timer and the
        /// slow-speed timer before the state-specific setup.
        /// </summary>
        public void SetSlideState(SlideState setState)
        {
            superBuildUp = 0;
            stateTimer = 0;
            slideState = setState;
            stopBySpeedTimer = 0;

            switch (slideState)
            {
                case SlideState.ROLL:
                    // Refills the combo timeout when not comboing; an already expired timer then
                    // lands the combo just below.
                    if (!p.IsComboing()) p.RefillComboTimeOut();
                    slideEffect = false;
                    boostEffectOn = false;

                    p.PlayAnim(rollHash);
                    rotateSpeed = 0.3f;
                    targetSpeed = baseSpeed;
                    // Speed is raised to at least baseSpeed, never lowered.
                    p.SetSpeedFlat(Mathf.Max(baseSpeed, p.GetForwardSpeed()));
                    if (p.comboTimeOutTimer <= 0) p.LandCombo();
                    // Hitboxes stay off for the roll and are turned on by the sliding states.
                    p.hitbox.SetActive(false);
                    p.hitboxLeftLeg.SetActive(false);
                    p.hitboxRightLeg.SetActive(false);
                    break;

                case SlideState.NORMAL:
                    slideEffect = true;
                    boostEffectOn = false;

                    rotateSpeed = 2f;
                    // Low target speed, so a normal slide slowly bleeds speed through the decc
                    // chosen each step.
                    targetSpeed = 2.5f;
                    // Non-foot styles use the body hitbox; on foot only the leg hitboxes.
                    if (p.moveStyle != MoveStyle.ON_FOOT)
                    {
                        p.hitbox.SetActive(true);
                    }
                    else
                    {
                        p.hitboxLeftLeg.SetActive(true);
                        p.hitboxRightLeg.SetActive(true);
                    }
                    // The loop moves to the movement source and the separate slide source is
                    // stopped.
                    p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.slideLoop, p.playerMovementLoopAudioSource);
                    p.AudioManager.StopLoopingSfx(p.playerSlideAudioSource);
                    break;

                case SlideState.SLOPE:
                    slideEffect = true;
                    boostEffectOn = true;

                    if (p.moveStyle != MoveStyle.ON_FOOT)
                    {
                        p.hitbox.SetActive(true);
                    }
                    else
                    {
                        p.hitboxLeftLeg.SetActive(true);
                        p.hitboxRightLeg.SetActive(true);
                    }
                    // One cuff removal try on entering; TryToRemoveCuffs repeats it every
                    // uncuffInterval.
                    p.TryToRemoveCuff(1);
                    rotateSpeed = 2;
                    uncuffTimer = 0;
                    p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.slideLoop, p.playerMovementLoopAudioSource);
                    p.AudioManager.StopLoopingSfx(p.playerSlideAudioSource);
                    break;

                case SlideState.SUPER:
                    slideEffect = true;
                    boostEffectOn = true;

                    if (p.moveStyle != MoveStyle.ON_FOOT)
                    {
                        p.hitbox.SetActive(true);
                    }
                    else
                    {
                        p.hitboxLeftLeg.SetActive(true);
                        p.hitboxRightLeg.SetActive(true);
                    }
                    rotateSpeed = 2f;
                    p.TryToRemoveCuff(1);
                    // SUPER loop per style; any other movestyle keeps its current loop.
                    if (p.moveStyle == MoveStyle.ON_FOOT || p.moveStyle == MoveStyle.INLINE)
                    {
                        p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.slideSuperLoop, p.playerMovementLoopAudioSource);
                    }
                    else if (p.moveStyle == MoveStyle.SKATEBOARD || p.moveStyle == MoveStyle.BMX)
                    {
                        p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.slideLoop, p.playerMovementLoopAudioSource);
                    }
                    uncuffTimer = 0;
                    break;

                case SlideState.GET_UP:
                    // Uncrouches at once; callers only enter GET_UP when RoomToUncrouch allows it.
                    Crouch(false);
                    p.PlayAnim(slideToRunHash);
                    rotateSpeed = 2f;
                    slideEffect = false;
                    boostEffectOn = false;

                    p.AudioManager.StopLoopingSfx(p.playerMovementLoopAudioSource);
                    p.AudioManager.StopLoopingSfx(p.playerSlideAudioSource);
                    p.hitbox.SetActive(false);
                    p.hitboxLeftLeg.SetActive(false);
                    p.hitboxRightLeg.SetActive(false);
                    break;
            }
        }

        public override void FixedUpdateAbility()
        {
            stateTimer += Core.dt;
            bool stopIt = false;
            if(singleBoostCooldown > 0 )
            {
                singleBoostCooldown -= Core.dt;
            }

            Vector3 moveInput = p.moveInput;
            // Computed once per step and reused by the jump gate, the stop checks and the
            // failsafes.
            bool roomToUncrouch = RoomToUncrouch();

            if (!roomToUncrouch)
            {
                // With no headroom, target speed is held at 6.5 or more. NORMAL does not reassign
                // targetSpeed each step, so its 2.5 stays raised, while SLOPE and SUPER overwrite
                // it below.
                targetSpeed = Mathf.Max(targetSpeed, 6.5f);
            }

            // No jumping during ROLL, or while crouched under low cover.
            allowNormalJump = slideState != SlideState.ROLL && (!crouched || roomToUncrouch);
            slopeDot = Vector3.Dot(Vector3.ProjectOnPlane(p.motor.groundNormal, Vector3.up).normalized, p.dir);

            switch (slideState)
            {
                case SlideState.ROLL:
                    p.DoTrick(Player.TrickType.SLIDE, trickName);
                    SetDust(0);
                    acc = normalAcc;
                    decc = 0f;

                    // The roll ends after 0.15 s or as soon as the roll animation is no longer
                    // current, going to SLOPE when facing downhill.
                    if (p.curAnim != rollHash || stateTimer > .15f)
                    {
                        if (GoingDown()) SetSlideState(SlideState.SLOPE);
                        else SetSlideState(SlideState.NORMAL);
                    }
                    break;

                case SlideState.NORMAL:
                    p.DoTrick(Player.TrickType.SLIDE, trickName);
                    // Forward speed as a share of boostSpeed, capped at 0.95. For example, speed
                    // 10 with boostSpeed 20 gives 0.5, so the combo timer drains dt × 0.5 × 1.3 on
                    // foot.
                    float speedRatio = Mathf.Min(p.GetForwardSpeed() / p.boostSpeed, 0.95f);
                    float velocityMultiplier = 1.3f;
                    if(p.moveStyle == MoveStyle.BMX || p.moveStyle == MoveStyle.SKATEBOARD)
                    {
                        velocityMultiplier = 0.7f;
                    }
                    p.DoComboTimeOut(Core.dt * (1 - speedRatio) * velocityMultiplier);
                    // Deceleration blends from the low-speed to the high-speed stat by that ratio.
                    decc = Mathf.Lerp(p.stats.slideDeccLowSpeed, p.stats.slideDeccHighSpeed, speedRatio);

                    // On foot, uphill slides use normal ground deceleration.
                    if (GoingUp() && p.moveStyle == MoveStyle.ON_FOOT)
                    {
                        decc = p.stats.groundDecc;
                    }

                    if (p.IsGrounded())
                    {
                        SetDust(0.5f);
                    }
                    else
                    {
                        SetDust(0);
                    }

                    

                    // On foot a speed zone wins over the slope check.
                    if (p.inSpeedZone && p.moveStyle == MoveStyle.ON_FOOT)
                    {
                        SetSlideState(SlideState.SUPER);
                    }

                    else if (GoingDown())
                    {
                        SetSlideState(SlideState.SLOPE);
                    }
                    //slot in the slideEffect when running type slide to inline
                    if (p.moveStyle == MoveStyle.INLINE)
                    {
                        slideEffect = true;
                    }
                    break;

                case SlideState.SLOPE:
                    p.DoTrick(Player.TrickType.SLIDE, trickName);
                    // The combo timeout is refilled every step while sliding downhill.
                    p.RefillComboTimeOut();
                    if (p.IsGrounded())
                    {
                        SetDust(0.5f);
                    }
                    else
                    {
                        SetDust(0.0f);
                    }

                    // Aims for slopeSlideSpeed with only slight deceleration.
                    targetSpeed = slopeSlideSpeed;
                    acc = normalAcc;
                    decc = momentumSlideDecc;

                    CheckSingleBoost();
                    TryToRemoveCuffs();

                    if (p.inSpeedZone && p.moveStyle == MoveStyle.ON_FOOT)
                    {
                        SetSlideState(SlideState.SUPER);
                    }
                    else if (!GoingDown()) SetSlideState(SlideState.NORMAL);
                    break;

                case SlideState.SUPER:
                    targetSpeed = superSpeed;
                    acc = superAcc;
                    decc = momentumSlideDecc;

                    if (p.IsGrounded())
                    {
                        SetDust(1);
                    }
                    else
                    {
                        SetDust(0);
                    }

                    if (p.inSpeedZone)
                    {
                        // In a zone build-up caps at 0.35. After leaving, it drains at 1 per
                        // second, so SUPER lasts about 0.35 s more before returning to NORMAL.
                        superBuildUp = Mathf.Clamp(superBuildUp + Core.dt, 0, maxBuildUp);
                        p.DoTrick(Player.TrickType.SLIDE, trickName);
                    }
                    else
                    {
                        superBuildUp = Mathf.Clamp(superBuildUp - Core.dt, 0, float.MaxValue);
                    }

                    CheckSingleBoost();
                    TryToRemoveCuffs();

                    if (superBuildUp > 0) p.RefillComboTimeOut();
                    else SetSlideState(SlideState.NORMAL);
                    break;

                case SlideState.GET_UP:
                    SetDust(0f);
                    targetSpeed = 0;
                    decc = normalDecc;

                    // set intent to stop or keep going
                    if (stateTimer > 0.5f - 0.25f)
                    {
                        stopDecided = true;
                        wantToStop = moveInput.magnitude < 0.5f;

                        if (stateTimer > 0.5f)
                        {
                            stopIt = true;
                        }
                    }

                    // enact post-slide out-states
                    if (stopDecided)
                    {
                        if (wantToStop)
                        {
                            // Stopping uses the strong deceleration and the stopRun animation;
                            // otherwise the player runs out at max speed and full turn rate.
                            decc = stopDecc;
                            p.PlayAnim(stopRunHash);
                        }
                        else
                        {
                            targetSpeed = p.maxMoveSpeed;
                            rotateSpeed = p.stats.rotSpeedAtMaxSpeed;
                        }
                    }
                    break;
            }

            // manage times to stop
            if (slideState != SlideState.ROLL && slideState != SlideState.GET_UP)
            {
                // True when the slide button is not held and the ability has run over 0.7 s.
                bool holdingSlideLongEnough = !p.slideButtonHeld && p.abilityTimer > 0.7f;

                if (p.GetForwardSpeed() < stopAtSpeed)
                {
                    stopBySpeedTimer += Core.dt;
                }

                // Either the release or half a second below stopAtSpeed leads to GET_UP, but only
                // with headroom.
                if ((holdingSlideLongEnough || stopBySpeedTimer > 0.5f) && roomToUncrouch)
                {
                    SetSlideState(SlideState.GET_UP);
                }
            }

            // Lean animation and surface orientation are updated every step in every state.
            DoAnim();

            BoostpackEffectMode boostpackEffect = BoostpackEffectMode.OFF;
            if (boostEffectOn)
                boostpackEffect = BoostpackEffectMode.ON;

            FrictionEffectMode frictionEffect = FrictionEffectMode.OFF;
            // Friction effects show only on foot or inline skates.
            if (slideEffect && p.moveStyle == MoveStyle.ON_FOOT)
                frictionEffect = FrictionEffectMode.ON;
            if (slideEffect && p.moveStyle == MoveStyle.INLINE)
                frictionEffect = FrictionEffectMode.ON;
            p.SetBoostpackAndFrictionEffects(boostpackEffect, frictionEffect);

            //failsafes
            if (p.vertAbility.CheckActivation()) return;
            // Leaving the ground asks for a stop, carried out only when there is headroom.
            if (!p.IsGrounded()) stopIt = true;
            if (stopIt && roomToUncrouch)
            {
                p.StopCurrentAbility();
            }
            else if (slideState != SlideState.ROLL && roomToUncrouch)
            {
                // This branch is reached while airborne only when there is no headroom. On the
                // ground a switch press starts the switch ability; in the air it flips the
                // movestyle directly.
                if (p.switchStyleButtonNew && !p.switchToEquippedMovestyleLocked)
                {
                    if (p.IsGrounded()) p.ActivateAbility(p.switchMoveStyleAbility);
                    else p.SwitchToEquippedMovestyle(!p.usingEquippedMovestyle);
                }
                else
                {
                    // With no switch press, the slide can chain into a ground trick.
                    p.groundTrickAbility.CheckActivation();
                }
            }

            // If we're using skateboard, reset when we're in a walk zone
            if (p.usingEquippedMovestyle && p.inWalkZone)
            {
                p.StopCurrentAbility();
            }
        }

        bool RoomToUncrouch()
        {
            // Only a crouched on-foot slide can be blocked.
            if (p.moveStyle != MoveStyle.ON_FOOT || !crouched) return true;
            else
            {
                float height = p.motor.GetCapsule().height;
                // Casts upward from the crouched height above the capsule's transform for the
                // missing height. For example, normal 1.8 and crouched 0.6 cast 1.2 upward against
                // layers 0, 4, 10 and 23.
                Vector3 pos = p.motor.GetCapsule().transform.position + height * Vector3.up;
                int layers = 1 << 0 | 1 << 4 | 1 << 10 | 1 << 23;
                bool hit = Physics.Raycast(pos, Vector3.up, out RaycastHit hitinfo, normalCapsuleHeight - height, layers);
                return !hit;
            }
        }

        bool GoingDown()
        {
            // Facing within 60° of downhill (dot over 0.5) on ground whose angle is above 1.
            return slopeDot > 0.5f && p.motor.groundAngle > 1;
        }

        bool GoingUp()
        {
            return slopeDot < -0.5f && p.motor.groundAngle > 1;
        }

        void CheckSingleBoost()
        {
            // Needs a new boost press, an expired cooldown and a quarter of max charge, and spends
            // that quarter: with a max of 100 it needs and uses 25.
            if (p.boostButtonNew && singleBoostCooldown <= 0  && p.HasBoostCharge(p.maxBoostCharge / 4))
            {
                SingleBoost(p.boostSpeed);
                p.AddBoostCharge(-(p.maxBoostCharge / 4));
            }
        }

        void TryToRemoveCuffs()
        {
            // Tries one cuff removal per uncuffInterval; the timer is reset on entering SLOPE or
            // SUPER.
            uncuffTimer += Core.dt;
            if(uncuffTimer > uncuffInterval)
            {
                p.TryToRemoveCuff(1);
                uncuffTimer = 0;
            }
        }

        void SingleBoost(float setSpeed)
        {
            singleBoostCooldown = .5f;
            p.ringParticles.Emit(1);
            p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.slideDropdownBoost, p.playerOneShotAudioSource);
            // SLOPE and SUPER overwrite this target on their next step; NORMAL keeps it.
            targetSpeed = baseSpeed; //standard slide speed, set here for consistency.
            // Speed is raised to setSpeed but never lowered.
            p.SetSpeedFlat(Mathf.Max(setSpeed, p.GetForwardSpeed()));
        }

        public void ComboTimeout()
        {
            // Acts only while this slide is the current ability, in NORMAL, and with headroom.
            if (p.ability == this && slideState == SlideState.NORMAL && RoomToUncrouch())
            {
                SetSlideState(SlideState.GET_UP);
            }
        }

        public void DoAnim()
        {
            // Effect from lean, or lack thereof
            Vector3 lean = p.moveInputPlain;
            // Outside the ±0.2 dead zone the value eases toward lean ± 0.25 at rate 10; at dt 0.02
            // that closes about 18% of the gap per step. At exactly ±0.2 no branch applies and the
            // value holds.
            if (lean.x > .2f)
            {
                slideAnimDir = Mathf.Lerp(slideAnimDir, lean.x + .25f, 1 - Mathf.Exp(-10 * Core.dt));
            }

            if (lean.x < -.2f)
            {
                slideAnimDir = Mathf.Lerp(slideAnimDir, lean.x - .25f, 1 - Mathf.Exp(-10 * Core.dt));
            }

            if (Mathf.Abs(lean.x) < .2f)
            {
                // Inside the dead zone it eases more slowly toward half the lean.
                slideAnimDir = Mathf.Lerp(slideAnimDir, lean.x / 2, 1f - Mathf.Exp(-5f * Core.dt));
            }

            p.anim.SetFloat(slideDirectionHash, slideAnimDir);
            p.OrientVisualToSurfaceInAbility();
        }

        public override void OnJump()
        {
            // Jumping with build-up left or from a launcher goes into an air trick.
            if (superBuildUp > 0) p.ActivateAbility(p.airTrickAbility);
            else if (p.onLauncher) p.ActivateAbility(p.airTrickAbility);
            // Every jump from a slide drains 0.125 from the combo timer.
            p.DoComboTimeOut(0.125f);
        }

        public override void OnStopAbility()
        {
            p.ResetVisualRot();

            p.SetDustEmission(0);
            p.SetDustSize(1);

            p.hitbox.SetActive(false);
            p.hitboxLeftLeg.SetActive(false);
            p.hitboxRightLeg.SetActive(false);
            p.hitboxUpperBody.SetActive(false);

            p.AudioManager.StopLoopingSfx(p.playerMovementLoopAudioSource);
            p.AudioManager.StopLoopingSfx(p.playerSlideAudioSource);

            // Restores the full capsule and camera offset however the slide ended.
            Crouch(false);

            base.OnStopAbility();
        }

        void Crouch(bool set)
        {
            crouched = set;

            if (crouched)
            {
                // Crouching turns the capsule into a sphere of its own radius. For example, radius
                // 0.3 with normal height 1.8 gives height 0.6 and a camera posture offset of 0.6 -
                // 1.8 + 0.2 = -1.0; AI players skip the camera.
                float radius = p.motor.GetCapsule().radius;
                p.motor.GetCapsule().center = Vector3.up * radius;
                p.motor.GetCapsule().height = radius * 2;
                if(!p.isAI) p.cam.postureOffsetTarget = p.motor.GetCapsule().height - normalCapsuleHeight + .2f;
            }

            else
            {
                p.motor.GetCapsule().center = Vector3.up * normalCapsuleCenter;
                if (!p.isAI) p.cam.postureOffsetTarget = 0;
                p.motor.GetCapsule().height = normalCapsuleHeight;
            }    
        }

        /// <summary>
        /// Restarts the loop that belongs to the current state; ROLL and GET_UP have none.
        /// </summary>
        public override void RecheckLoopingSoundInAbilityUse()
        {
            //performs sounds other than grind
            switch (slideState)
            {
                case SlideState.ROLL:
                    break;
                case SlideState.NORMAL:
                    p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.slideLoop, p.playerMovementLoopAudioSource);
                    break;
                case SlideState.SLOPE:
                    p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.slideLoop, p.playerMovementLoopAudioSource);
                    break;
                case SlideState.SUPER:
                    if (p.moveStyle == MoveStyle.ON_FOOT || p.moveStyle == MoveStyle.INLINE)
                    {
                        p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.slideSuperLoop, p.playerMovementLoopAudioSource);
                    }
                    else if (p.moveStyle == MoveStyle.SKATEBOARD || p.moveStyle == MoveStyle.BMX)
                    {
                        p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.slideLoop, p.playerMovementLoopAudioSource);
                    }
                    break;
                case SlideState.GET_UP:            
                    break;
            }
        }
        
        public override bool CheckActivation()
        {
            // Starts on a new slide press while grounded and not locked.
            if (p.slideButtonNew && p.IsGrounded() && !locked)
            {
                p.ActivateAbility(this);
                return true;
            }
            return false;
        }

        void SetDust(float size)
        {
            // Dust is shown only on foot: emission 100 for any positive size, otherwise 0.
            if (p.moveStyle != MoveStyle.ON_FOOT)
            {
                return;
            }
            p.SetDustEmission(size > 0 ? 100 : 0);
            p.SetDustSize(size);
        }
    }
}
