/*
 * Plays the grounded transition between the equipped move style and going without one.
 * OnStartAbility toggles the style and records the one being left. It then picks a standing or
 * moving animation and the delay before the visual props swap, and sets the speed targets.
 * FixedUpdateAbility swaps the props once, buffers jump and slide input near the end, and may hand
 * over to vert, jump or slide. It ends after duration, plus durationStanding when starting from
 * rest, or 0.5 s after leaving the ground.
 */
using UnityEngine;

namespace Reptile
{
    public class SwitchMoveStyleAbility : Ability
    {
        float duration = 0.75f;
        /// <summary>
        /// Extra time for a switch from standing. It is zeroed while a moving switch runs and
        /// restored to 1 in OnStopAbility.
        /// </summary>
        float durationStanding = 1f;
        float cancelBeforeEnd = 0.3f;

        bool stopDecided;
        bool wantToStop;

        MoveStyle switchingFromMovestyle;

        float changePropAfterDuration;
        bool propChanged;

        bool bufferedTrick;
        bool bufferedSlide;
        bool bufferedJump;

        int stopRunHash = Animator.StringToHash("stopRun");

        int[] switchFromEquippedMovestyleSkateboardHashes = new int[]
        {
            Animator.StringToHash("switchFromEquippedMovestyleSkateboardStanding"),
            Animator.StringToHash("switchFromEquippedMovestyleSkateboardMoving"),
        };

        int[] switchFromEquippedMovestyleBMXHashes = new int[]
        {
            Animator.StringToHash("switchFromEquippedMovestyleBMXStanding"),
            Animator.StringToHash("switchFromEquippedMovestyleBMXMoving"),
        };

        int[] switchFromEquippedMovestyleSkatesHashes = new int[]
        {
            Animator.StringToHash("switchFromEquippedMovestyleSkatesStanding"),
            Animator.StringToHash("switchFromEquippedMovestyleSkatesMoving"),
        };

        int[] switchToEquippedMovestyleHashes = new int[]
        {
            Animator.StringToHash("switchToEquippedMovestyleStanding"),
            Animator.StringToHash("switchToEquippedMovestyleMoving"),
        };

        bool isMoving;

        public SwitchMoveStyleAbility(Player player) : base(player)
        {
            canUseSpraycan = false;
        }

        public override void OnStartAbility()
        {
            switchingFromMovestyle = p.moveStyle;
            p.SwitchToEquippedMovestyle(!p.usingEquippedMovestyle);
            if (p.IsComboing()) p.DoComboTimeOut();

            isMoving = p.GetForwardSpeed() > p.minMoveSpeed;
            // Converting the bool gives 0 for standing and 1 for moving, which matches the order
            // of entries in each hash array.
            int hashIndex = System.Convert.ToInt32(isMoving);


            // The prop-change delay depends on the style being left and on movement. For example,
            // leaving a skateboard from rest swaps props at 1.2 s, and leaving it while moving
            // swaps them at 0.5 s. Any other style uses 0, so props swap on the first update.
            if (switchingFromMovestyle == MoveStyle.SKATEBOARD || switchingFromMovestyle == MoveStyle.SPECIAL_SKATEBOARD)
            {
                changePropAfterDuration = 0.5f;
                if (!isMoving)
                {
                    changePropAfterDuration = 1.2f;
                }
                p.PlayAnim(switchFromEquippedMovestyleSkateboardHashes[hashIndex], true);
            }
            else if (switchingFromMovestyle == MoveStyle.BMX)
            {
                changePropAfterDuration = 0.65f;
                if (!isMoving)
                {
                    changePropAfterDuration = 0.8f;
                }
                p.PlayAnim(switchFromEquippedMovestyleBMXHashes[hashIndex], true);
            }
            else if (switchingFromMovestyle == MoveStyle.INLINE)
            {
                changePropAfterDuration = 0.3f;
                if (!isMoving)
                {
                    changePropAfterDuration = 0.5f;
                }
                p.PlayAnim(switchFromEquippedMovestyleSkatesHashes[hashIndex], true);
            }
            else
            {
                changePropAfterDuration = 0;
                p.PlayAnim(switchToEquippedMovestyleHashes[hashIndex], true);
            }

            // A moving switch holds its current forward speed. A standing switch targets 0, and
            // decc is reduced to 1/2.5 of the normal ground deceleration.
            targetSpeed = isMoving ? p.GetForwardSpeed() : 0;
            rotateSpeed = 3f;
            acc = 35f;
            decc = p.stats.groundDecc / 2.5f;

            bufferedTrick = bufferedJump = bufferedSlide = propChanged = stopDecided = false;
        }

        public override void FixedUpdateAbility()
        {
            p.OrientVisualToSurfaceInAbility();

            if (isMoving)
            {
                durationStanding = 0;
            }

            // Runs once per switch. If the player now has no move style, the sound is chosen from
            // the style being left. SPECIAL_SKATEBOARD has no sound branch here.
            if (!propChanged && p.abilityTimer > changePropAfterDuration)
            {
                MoveStyle _moveStyle = p.moveStyle;
                if (_moveStyle == MoveStyle.NONE) _moveStyle = switchingFromMovestyle;
                if (_moveStyle == MoveStyle.BMX)
                {
                    p.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.TailWhip, p.playerOneShotAudioSource);
                }
                else if (_moveStyle == MoveStyle.INLINE)
                {
                    p.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_3_Inline, AudioClipID.land, p.playerOneShotAudioSource);
                }
                if (_moveStyle == MoveStyle.SKATEBOARD)
                {
                    p.AudioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_2_SkateBoard, AudioClipID.groundTrick2, p.playerOneShotAudioSource);
                }

                p.characterVisual.SetMoveStyleVisualProps(p, p.moveStyle, false);
                p.characterVisual.DoMoveStyleEquipEffect(p.moveStyleEquipped);
                propChanged = true;
            }

            // With duration 0.75, input is buffered from 0.25 s on, so a press made before the
            // cancel window still counts once the window opens.
            if (p.abilityTimer > duration - 0.5f)
            {
                if (p.AnyTrickInput()) bufferedTrick = true;
                if (p.slideButtonHeld) bufferedSlide = true;
                if (p.jumpButtonNew) bufferedJump = true;
            }

            if (p.vertAbility.CheckActivation()) return;
            // Leaving the ground ends the switch only after 0.5 s; earlier airborne frames just
            // continue.
            if (!p.IsGrounded())
            {
                if (p.abilityTimer > 0.5f)
                {
                    p.StopCurrentAbility();
                    return;
                }
            }
            else
            {
                // A moving switch ends at 0.75 s and a standing one at 1.75 s.
                if (p.abilityTimer > duration + durationStanding)
                {
                    p.StopCurrentAbility();
                    return;
                }


                if (isMoving)
                {
                    // At 0.5 s the choice to stop is made once from the stick magnitude. After
                    // that, the player either accelerates to max speed or brakes to 0 with the
                    // stop animation.
                    if (p.abilityTimer > duration - 0.25f)
                    {
                        if (!stopDecided)
                        {
                            wantToStop = p.moveInput.magnitude < 0.5f;
                            stopDecided = true;
                        }

                        if (!wantToStop)
                        {
                            targetSpeed = p.maxMoveSpeed;
                            rotateSpeed = p.stats.rotSpeedAtMaxSpeed;
                        }
                        else
                        {
                            targetSpeed = 0;
                            p.PlayAnim(stopRunHash);
                        }
                    }
                }

                // The cancel window opens at 0.75 − 0.3 = 0.45 s. A buffered jump takes priority
                // over a buffered slide. A slide also needs the button still held and the slide
                // ability unlocked.
                if (p.abilityTimer > duration - cancelBeforeEnd)
                {
                    if (bufferedJump)
                    {
                        p.StopCurrentAbility();
                        p.Jump();
                        return;
                    }

                    if (bufferedSlide && !p.slideAbility.locked && p.slideButtonHeld)
                    {
                        p.ActivateAbility(p.slideAbility);
                        return;
                    }
                }
            }
        }

        public override void OnStopAbility()
        {
            // Restored here because FixedUpdateAbility zeroes it during moving switches.
            durationStanding = 1f;
            p.characterVisual.SetMoveStyleVisualProps(p, p.moveStyle, false);
            base.OnStopAbility();
        }

        public override bool CheckActivation()
        {
            // Only a fresh press of the switch button counts, and only on the ground, outside walk
            // zones and while switching is not locked.
            if (!p.switchStyleButtonNew) return false;

            if (!p.switchToEquippedMovestyleLocked && p.IsGrounded() && !p.inWalkZone)
            {
                p.ActivateAbility(this);
                return true;
            }

            return false;
        }
    }
}
