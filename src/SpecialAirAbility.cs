/*
 * Launches the player upward into a special air jump. OnStartAbility sets the player's jump flags,
 * overwrites the vertical velocity with jumpSpeed and turns on the radial hitbox.
 * FixedUpdateAbility then runs a timeline on p.abilityTimer: it switches the hitbox off, scores
 * the trick once, lets slide or ledge climb interrupt, and ends on landing or once duration has
 * passed. HitEnemy widens the late window in which an air dash or air trick may take over.
 */
using UnityEngine;

namespace Reptile
{
    public class SpecialAirAbility : Ability
    {
        float jumpSpeed = 11.5f;
        public float duration = 1.4f;

        bool hitEnemy = false;

        int jumpTrick1Hash = Animator.StringToHash("jumpTrick1");

        bool didTrick;

        public SpecialAirAbility(Player player) : base(player)
        {
        }

        public override void OnStartAbility()
        {
            hitEnemy = false;
            p.jumpedThisFrame = true;
            p.isJumping = true;
            p.maintainSpeedJump = false;
            p.jumpConsumed = true;
            p.jumpRequested = false;
            p.jumpedThisFrame = true;
            p.timeSinceLastJump = 0;
            p.ForceUnground();
            // Only y is overwritten and the horizontal velocity is kept, so launch height does not
            // depend on running speed.
            Vector3 newVelocity = p.GetVelocity();
            newVelocity.y = jumpSpeed;
            p.SetVelocity(newVelocity);

            p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.jump_special, p.playerOneShotAudioSource);
            p.PlayVoice(AudioClipID.VoiceJump);

            p.radialHitbox.SetActive(true);
            p.PlayAnim(jumpTrick1Hash, false);
            p.DoHighJumpEffects(p.motor.groundNormalVisual * -1);

            didTrick = false;
        }

        public override void FixedUpdateAbility()
        {

            if (p.abilityTimer > duration * 0.035f && p.radialHitbox.activeSelf)
            {
                p.radialHitbox.SetActive(false);
            }


            // With duration 1.4 the trick is scored once, after 0.35 s; didTrick is cleared on
            // every start.
            if (!didTrick && p.abilityTimer > duration * 0.25f)
            {
                p.DoTrick(Player.TrickType.SPECIAL_AIR, "Corkscrew");
                didTrick = true;
            }


            if (p.slideAbility.CheckActivation())
                return;

            if (p.ledgeClimbAbility.CheckActivation())
                return;

            // The radial hitbox stays on only until 1.4 × 0.035 = 0.049 s into the jump.
            if (p.abilityTimer <= duration * 0.035f)
            {
                p.radialHitbox.SetActive(true);
            }
            else
            {
                p.radialHitbox.SetActive(false);
            }
            
            if (p.IsGrounded() || p.abilityTimer > duration)
            {
                p.StopCurrentAbility();
            }
            else if (p.abilityTimer > duration - (hitEnemy ? 1.2f : 0.35f)) //done like this so that dash does not have to be buffered
            {
                if (p.airDashAbility.CheckActivation())
                    return;

                if (p.airTrickAbility.CheckActivation())
                    return;
            }

            p.SetVisualRotLocal0();
        }

        public void HitEnemy()
        {
            hitEnemy = true;
        }

        public override void OnStopAbility()
        {
            p.radialHitbox.SetActive(false);
        }
    }
}
