/*
 * Drives a boost in three states. START_BOOST holds for 0.25 s, BOOST runs at boost speed while
 * spending charge, and BRAKE slows to a stop on the ground. SetState applies each state's
 * animation, effects, sound and speed or rotation tuning. FixedUpdateAbility first lets slide,
 * ground trick, air dash, vert and air trick take over, then advances the state. Leaving the
 * ground in BOOST switches to air tuning through LeaveGround, and the equipped move style is
 * switched off on start (unless it is inline) and restored on brake or stop.
 */
using UnityEngine;
namespace Reptile
{
    public class BoostAbility : Ability
    {
        public enum State
        {
            START_BOOST,
            BOOST,
            BRAKE
        }

        /// <summary>
        /// Whether the equipped move style was in use at start, so that BRAKE and OnStopAbility can
        /// restore it.
        /// </summary>
        bool equippedMovestyleWasUsed;
        float stateTimer;
        /// <summary>
        /// Counts up during BOOST; each time it passes uncuffInterval (1 s) a cuff removal is tried
        /// and the count restarts at 0.
        /// </summary>
        float uncuffTimer;
        /// <summary>
        /// Lets CheckActivation accept an airborne player. The grind and wallrun entry points set
        /// it, and OnStartAbility clears it.
        /// </summary>
        public bool haveAirStartBoost = false;
        float uncuffInterval = 1.0f;
        /// <summary>
        /// True after leaving the ground during BOOST, which selects the air branch of that state.
        /// </summary>
        bool inAir;

        State state;

        int boostBrakeHash = Animator.StringToHash("boostBrake");
        int fallHash = Animator.StringToHash("fall");
        int jumpHash = Animator.StringToHash("jump");
        int boostRunHash = Animator.StringToHash("boostRun");
        int startBoostHash = Animator.StringToHash("startBoost");

        public BoostAbility(Player player) : base(player)
        {
        }

        public override void Init()
        {
            allowNormalJump = true;
        }

        public override void OnStartAbility()
        {
            haveAirStartBoost = false;
            equippedMovestyleWasUsed = p.usingEquippedMovestyle;
            
            // hardcoded fix for inline
            if (p.moveStyleEquipped != MoveStyle.INLINE)
            {
                p.SwitchToEquippedMovestyle(false, false, true, false);
            }

            SetState(State.START_BOOST);
        }

        /// <summary>
        /// Sets BOOST with air tuning directly, bypassing START_BOOST, and plays the jump
        /// animation. The run-off variant below does the same without the animation.
        /// </summary>
        public void StartFromJumpGrindOrWallrun()
        {
            haveAirStartBoost = true;
            SetState(State.BOOST);
            LeaveGround();
            p.PlayAnim(jumpHash);
        }

        public void StartFromRunOffGrindOrWallrun()
        {
            haveAirStartBoost = true;
            SetState(State.BOOST);
            LeaveGround();
        }

        public void SetState(State setState)
        {

            // Every state change restarts stateTimer, which only the BRAKE exit check reads.
            stateTimer = 0;
            state = setState;
            switch (state)
            {
                case State.START_BOOST:
                    p.ResetLean();
                    inAir = false;
                    p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.OFF);
                    p.boosting = false;
                    p.hitbox.SetActive(false);
                    p.PlayAnim(startBoostHash);
                    // The start state brakes toward zero speed with a deceleration of 10 and a
                    // rotation speed of 3.
                    targetSpeed = 0;
                    rotateSpeed = 3;
                    decc = 10;
                    break;
                case State.BOOST:
                    p.ringParticles.Emit(1);

                    p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.boostStart, p.playerOneShotAudioSource);
                    p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource);
                    p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.BOOSTING);
                    p.boosting = true;
                    p.hitbox.SetActive(true);
                    p.PlayAnim(boostRunHash);
                    // Speed is set to boostSpeed immediately rather than only targeted, and the
                    // first cuff removal happens here before the interval timer restarts.
                    targetSpeed = p.boostSpeed;
                    p.SetSpeedFlat(p.boostSpeed);
                    rotateSpeed = 0.9f;
                    p.TryToRemoveCuff();
                    uncuffTimer = 0;

                    break;
                case State.BRAKE:
                    // Restores the style recorded at start, keeping the same inline exception as
                    // OnStartAbility.
                    if (p.moveStyleEquipped != MoveStyle.INLINE)
                    {
                        p.SwitchToEquippedMovestyle(equippedMovestyleWasUsed, false, true, false);
                    }

                    p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.boostStop, p.playerOneShotAudioSource);
                    p.AudioManager.StopLoopingSfx(p.playerUltraBoostLoopAudioSource);
                    p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.OFF);
                    p.boosting = false;
                    p.PlayAnim(boostBrakeHash);
                    rotateSpeed = 0.5f;
                    targetSpeed = 0;
                    decc = 13;
                    p.hitbox.SetActive(false);
                    break;
            }
        }

        public override void FixedUpdateAbility()
        {
            p.OrientVisualToSurfaceInAbility(18);

            stateTimer += Core.dt;
            // Taking over into a slide caps flat speed at the slope-slide speed. Forward speed 30
            // with a slide speed of 20 leaves 20, while a slower player keeps their speed.
            if (p.slideAbility.CheckActivation())
            {
                p.SetSpeedFlat(Mathf.Min(p.slideAbility.slopeSlideSpeed, p.GetForwardSpeed()));
                return;
            }

            if (p.groundTrickAbility.CheckActivation())
            {
                return;
            }

            if (p.airDashAbility.CheckActivation())
            {
                return;
            }

            if (p.vertAbility.CheckActivation())
            {
                return;
            }

            if (p.airTrickAbility.CheckActivation())
            {
                return;
            }

            switch (state)
            {
                case State.START_BOOST:
                    // START_BOOST lasts until abilityTimer passes 0.25 s.
                    if (p.abilityTimer > 0.25f)
                    {
                        SetState(State.BOOST);
                    }
                    break;
                case State.BOOST:
                    if (!p.isAI)
                    {
                        p.StartScreenShake(ScreenShakeType.ULTRALIGHT, 0.3f, true);
                        Core.Instance.GameInput.SetVibrationOnCurrentController(0.19f, 0.19f);
                    }

                    p.UseBoostChargeForBoost();

                    TryToRemoveCuffs();

                    // BOOST ends when charge runs out, or when the button is released after the
                    // first 0.5 s, so even a tap boosts for half a second. On the ground it
                    // brakes; in the air it plays the stop sound and ends the ability.
                    if (!p.HasBoostCharge() || (!p.boostButtonHeld && p.abilityTimer > 0.5f))
                    {
                        if (p.IsGrounded())
                        {
                            SetState(State.BRAKE);
                        }
                        else
                        {
                            p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.boostStop, p.playerOneShotAudioSource);
                            p.StopCurrentAbility();
                        }

                        break;
                    }

                    if (inAir)
                    {
                        // Effect strength follows where speed lies between max move speed and
                        // boost speed, lerped from -1 to 1.5 and floored at 0.62. With a max of
                        // 10, a boost of 20 and a speed of 15, t is 0.5 and the lerp gives 0.25,
                        // so 0.62 is used; at 20 the strength is 1.5.
                        p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.BOOSTING, Mathf.Max(Mathf.Lerp(-1, 1.5f, (p.GetForwardSpeed() - p.maxMoveSpeed) / (p.boostSpeed - p.maxMoveSpeed)), 0.62f));

                        if (p.GetVelocity().y <= 0 && p.curAnim == jumpHash)
                            p.PlayAnim(fallHash);

                        // Landing reruns SetState(BOOST) to restore the boost target speed, speed
                        // and rotation speed, which also replays the start effects and resets both
                        // timers.
                        if (p.IsGrounded())
                        {
                            SetState(State.BOOST);
                            inAir = false;
                        }
                    }
                    else if (!p.IsGrounded())
                    {
                        LeaveGround();
                    }
                    break;
                case State.BRAKE:
                    // BRAKE ends when another animation has replaced the brake, when the player
                    // steers after 0.5 s in this state, or when leaving the ground.
                    if (p.curAnim != boostBrakeHash || ((p.moveInput != Vector3.zero && stateTimer > 0.5f) || !p.IsGrounded()))
                    {
                        p.StopCurrentAbility();
                    }
                    break;
            }

            p.ledgeClimbAbility.CheckActivation();
        }

        private void TryToRemoveCuffs()
        {
            uncuffTimer += Core.dt;
            if (uncuffTimer > uncuffInterval)
            {
                p.TryToRemoveCuff();
                uncuffTimer = 0;
            }
        }

        /// <summary>
        /// Restarts the loop only in BOOST, the one state that starts it.
        /// </summary>
        public override void RecheckLoopingSoundInAbilityUse()
        {
            if (state == State.BOOST)
            {
                p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource);
            }
        }

        public override bool CheckActivation()
        {
            // Needs the button held, some charge and no lock; in the air it also needs
            // haveAirStartBoost.
            if (p.boostButtonHeld && p.HasBoostCharge() && !locked)
            {
                if (haveAirStartBoost || p.IsGrounded())
                {
                    p.ActivateAbility(this);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any positive size turns dust on at 100, zero or a negative size turns it off, and the
        /// size is clamped to at least 0.
        /// </summary>
        void SetDust(float size)
        {
            p.SetDustEmission(size > 0 ? 100 : 0);
            p.SetDustSize(Mathf.Max(size, 0));
        }

        /// <summary>
        /// A jump switches to air tuning straight away rather than waiting for the grounded check
        /// in BOOST.
        /// </summary>
        public override void OnJump()
        {
            LeaveGround();
        }

        /// <summary>
        /// Air tuning drops the target speed to max move speed and sets deceleration to two thirds
        /// of the air stat, so an air deceleration of 6 gives 4.
        /// </summary>
        public void LeaveGround()
        {
            targetSpeed = p.maxMoveSpeed;
            rotateSpeed = 1;
            decc = p.stats.airDecc / 1.5f;
            inAir = true;
        }

        /// <summary>
        /// Puts the equipped style back only if it was in use at start; inline was never switched
        /// off, so it is skipped here too.
        /// </summary>
        public override void OnStopAbility()
        {
            if (equippedMovestyleWasUsed && p.moveStyleEquipped != MoveStyle.INLINE)
            {
                p.SwitchToEquippedMovestyle(true, false, true, false);
            }

            p.boosting = false;
            p.hitbox.SetActive(false);
            p.AudioManager.StopLoopingSfx(p.playerUltraBoostLoopAudioSource);
            p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.OFF);
            SetDust(0);
        }
    }
}
