/*
 * Runs an airborne trick. On start it takes a trick number from input, picks a duration by move
 * style and plays either the normal or the boost animation, the boost version spending charge and
 * lengthening the duration. Each fixed step it can upgrade to a boost trick within 0.1 s and
 * awards the trick once 60% of the duration has passed. It lets slide, air dash and ledge climb
 * take over and ends on landing or at the duration. In the last 0.3 s it applies a buffered style
 * switch or allows another trick, and HitEnemy caps speed and pops the player upward.
 */
using UnityEngine;

namespace Reptile
{
    public class AirTrickAbility : Ability
    {
        public enum TrickType
        {
            NORMAL_TRICK,
            VERT_TRICK,
            BOOST_TRICK
        }

        /// <summary>
        /// Each name table has six entries. Indexes 0 to 2 are the normal tricks and 3 to 5 the
        /// boost tricks, which Trick reaches by adding 3 to curTrick.
        /// </summary>
        string[] trickingTrickNames = { "Bullet Spin", "Backflip Grab", "Cheat 720", "Shuriken", "Shuriken", "Shuriken" };
        string[] skateboardTrickNames = { "Backside 360 Varial", "Backflip Indy", "Method Grab", "1080", "1080", "1080" };
        string[] bmxTrickNames = { "Tailwhip 360", "No Hand Backflip", "Superman Seat Grab Indian", "720 Double Backflip", "720 Double Backflip", "720 Double Backflip" };
        string[] inlineTrickNames = { "Cork 720", "Method Grab", "Abstract 360", "1080 California Roll", "1080 California Roll", "1080 California Roll" };

        /// <summary>
        /// Seconds per move style. A boost trick multiplies the chosen value by 1.5, so 0.95
        /// becomes about 1.43.
        /// </summary>
        public float trickingTrickDuration = 0.90000004f;
        public float skateboardTrickDuration = 0.95000005f;
        public float bmxTrickDuration = 0.95000005f;
        public float inlineTrickDuration = 0.95000005f;
        /// <summary>
        /// This class sets only NORMAL_TRICK and BOOST_TRICK here; a VERT_TRICK award comes only
        /// through Trick's argument.
        /// </summary>
        private TrickType trickType;
        private bool hitEnemy;
        public int curTrick = 1;
        /// <summary>
        /// Holds a switch-style press made during the trick so that it is applied in the final 0.3
        /// s rather than at once.
        /// </summary>
        private bool bufferSwitchStyle;

        /// <summary>
        /// Hashes for airTrick0 to airTrick2 and airBoostTrick0 to airBoostTrick2, indexed by
        /// curTrick.
        /// </summary>
        internal int[] airTrickHashes;
        internal int[] airBoostTrickHashes;

        public float duration;


        public AirTrickAbility(Player player) : base(player)
        {
        }

        public override void Init()
        {
            allowNormalJump = true;
            keepJumping = true;

            int tricksPerStyle = 3;

            airTrickHashes = new int[tricksPerStyle];
            for (int i = 0; i < tricksPerStyle; i++)
            {
                string index = i.ToString();
                airTrickHashes[i] = Animator.StringToHash("airTrick" + index);
            }

            airBoostTrickHashes = new int[tricksPerStyle];
            for (int i = 0; i < tricksPerStyle; i++)
            {
                string index = i.ToString();
                airBoostTrickHashes[i] = Animator.StringToHash("airBoostTrick" + index);
            }
        }

        public override void OnStartAbility()
        {
            hitEnemy = false;
            p.SetDustEmission(0);
            // curTrick indexes the three-entry hash arrays, so it must be 0, 1 or 2.
            curTrick = p.InputToTrickNumber();
            bufferSwitchStyle = false;
            // Clears these to -1 so that a speed cap left by HitEnemy in an earlier trick does not
            // carry into this one.
            targetSpeed = -1;
            rotateSpeed = -1;
            decc = -1;
            trickType = TrickType.NORMAL_TRICK;
            // The tricking duration is the default, and ON_FOOT or any other style not listed
            // keeps it.
            duration = trickingTrickDuration;

            if (p.moveStyle == MoveStyle.SKATEBOARD || p.moveStyle == MoveStyle.SPECIAL_SKATEBOARD)
                duration = skateboardTrickDuration;
            else if (p.moveStyle == MoveStyle.BMX)
                duration = bmxTrickDuration;
            else if (p.moveStyle == MoveStyle.INLINE)
                duration = inlineTrickDuration;

            if (p.CheckBoostTrick())
            {
                SetupBoostTrick();
            }
            else
            {
                p.PlayAnim(airTrickHashes[curTrick], true, false, 0f);
            }

            p.hitboxLeftLeg.SetActive(false);
            p.hitboxRightLeg.SetActive(false);
            p.hitboxUpperBody.SetActive(false);
        }

        public void SetupBoostTrick()
        {
            p.PlayAnim(airBoostTrickHashes[curTrick], true, false, 0f);
            p.PlayVoice(AudioClipID.VoiceBoostTrick, VoicePriority.BOOST_TRICK, true);
            p.ringParticles.Emit(1);
            trickType = TrickType.BOOST_TRICK;
            // When this runs through the early upgrade in FixedUpdateAbility, both the 60% award
            // point and the end time move later.
            duration *= 1.5f;

            if (!p.isAI)
            {
                p.SetForwardSpeed(p.boostSpeed);
            }
            
            p.AddBoostCharge(-p.boostTrickCost);
        }

        public void Trick(TrickType type)
        {
            string name = "";
            // Boost tricks read the second half of the table, so curTrick 1 becomes index 4.
            int trickNum = curTrick + (type == TrickType.BOOST_TRICK ? 3 : 0);

            switch (p.moveStyle)
            {
                case MoveStyle.ON_FOOT:
                    name = trickingTrickNames[trickNum];
                    break;
                case MoveStyle.BMX:
                    name = bmxTrickNames[trickNum];
                    break;
                case MoveStyle.INLINE:
                    name = inlineTrickNames[trickNum];
                    break;
                // This branch covers both skateboard styles and any style not named above.
                default:
                    name = skateboardTrickNames[trickNum];
                    break;
            }

            if (type == TrickType.VERT_TRICK)
            {
                p.DoTrick(Player.TrickType.AIR_VERT, name, curTrick);
            }
            else if (type == TrickType.NORMAL_TRICK)
            {
                p.DoTrick(Player.TrickType.AIR, name, curTrick);
            }
            else if (type == TrickType.BOOST_TRICK)
            {
                p.DoTrick(Player.TrickType.AIR_BOOST, name, curTrick);
            }
        }

        /// <summary>
        /// Caps forward speed at 35% of max move speed and sets vertical speed to 5. With a max of
        /// 20 the cap is 7. targetSpeed stays at that cap until the next OnStartAbility resets it,
        /// and an equipped move style in use is switched off first.
        /// </summary>
        public void HitEnemy()
        {
            hitEnemy = true;

            if (p.usingEquippedMovestyle)
                p.SwitchToEquippedMovestyle(false, false, true, true);

            float target = p.maxMoveSpeed * 0.35f;
            targetSpeed = target;
            if (p.GetForwardSpeed() > target) p.SetForwardSpeed(target);
            Vector3 vel = p.GetVelocity();
            vel.y = 5;
            p.SetVelocity(vel);
        }

        public override void FixedUpdateAbility()
        {
            p.SetVisualRotLocal0();

            // The boost upgrade and the award happen only while no trick has been recorded for
            // this use.
            if(!p.didAbilityTrick)
            {
                // Boost input in the first 0.1 s upgrades a normal trick. The trickType check
                // keeps the upgrade, and its charge cost, from happening twice.
                if (p.abilityTimer < 0.1f && trickType != TrickType.BOOST_TRICK && p.CheckBoostTrick())
                    SetupBoostTrick();

                // With a duration of 0.95 the award comes after 0.57 s; as a boost trick lasting
                // 1.425 s it comes after 0.855 s.
                if (p.abilityTimer > duration * 0.6f)
                    Trick(trickType);
            }

            // For boost tricks the boostpack effect shows for the first 0.15 s, and non-AI players
            // get vibration for the first 0.35 s.
            if(trickType == TrickType.BOOST_TRICK)
            {
                if (p.abilityTimer < 0.15f)
                    p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.BOOSTING);
                else
                    p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.OFF);

                if(p.abilityTimer < 0.35f && !p.isAI)
                {
                    Core.Instance.GameInput.SetVibrationOnCurrentController(0.19f, 0.19f);
                }
            }

            if (!p.switchToEquippedMovestyleLocked && p.switchStyleButtonNew)
            {
                bufferSwitchStyle = true;
            }

            // Each takeover that succeeds returns at once, so the hitbox and end checks below are
            // skipped for that step.
            if (p.slideAbility.CheckActivation())
            {
                return;
            }

            if (p.airDashAbility.CheckActivation())
            {
                return;
            }

            if (p.ledgeClimbAbility.CheckActivation())
            {
                return;
            }

            // Styles other than ON_FOOT get the aerial hitbox only between 0.15 s and 0.4 s. On
            // foot this code leaves it as it is.
            if (p.abilityTimer > 0.15f && p.abilityTimer < 0.4f && p.moveStyle != MoveStyle.ON_FOOT)
            {
                p.airialHitbox.SetActive(true);
            }
            else if (p.moveStyle != MoveStyle.ON_FOOT)
            {
                p.airialHitbox.SetActive(false);
            }

            // Landing or passing the duration ends the trick before any buffered switch is
            // applied.
            if (p.IsGrounded() || p.abilityTimer > duration)
            {
                p.StopCurrentAbility();
                return;
            }

            // In the last 0.3 s a buffered switch toggles the equipped style; otherwise a new
            // trick input can activate this ability again.
            if (p.abilityTimer > duration - 0.3f)
            {
                if (bufferSwitchStyle)
                {
                    p.SwitchToEquippedMovestyle(!p.usingEquippedMovestyle, true, true, true);
                }
                else
                {
                    CheckActivation();
                }
            }
        }

        public override bool CheckActivation()
        {
            if (p.AnyTrickInput() && !p.IsGrounded() && !locked)
            {
                p.ActivateAbility(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns off every hitbox the trick may have enabled and realigns the visual to the ground
        /// normal the same way the air dash does.
        /// </summary>
        public override void OnStopAbility()
        {
            p.airialHitbox.SetActive(false);
            p.hitbox.SetActive(false);
            p.hitboxLeftLeg.SetActive(false);
            p.hitboxRightLeg.SetActive(false);
            p.hitboxUpperBody.SetActive(false);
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
