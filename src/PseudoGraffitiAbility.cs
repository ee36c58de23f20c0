/*
 * Runs the graffiti-tagging move. The player is held in front of a GraffitiSpot and plays timed
 * slash animations until a size-dependent count is reached. Then the spot is painted and the
 * ability finishes after a short wait. OnStartAbility reserves a slot on the spot, turns collision
 * off and picks the entry animation. UpdateAbility either calls Animate, which lands one slash
 * every slashDuration seconds, or runs the wait timer, and SetGraffitiPos pulls the player toward
 * the target every frame. graffitiSpot must be assigned before the ability starts, because
 * OnStartAbility reads it at once; OnStopAbility undoes the start-time changes and sets a cooldown
 * that PassiveUpdate counts down.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public class PseudoGraffitiAbility : Ability
    {
        public PseudoGraffitiAbility(Player player) : base(player)
        {
        }

         /// <summary>
         /// Turns off normal movement, rotation, grinding and wallrunning, so this ability alone
         /// places the player. It also builds the slash animation table that Animate indexes by
         /// Side.
         /// </summary>
         override public void Init()
        {
            normalMovement  = false;
            normalRotation  = false;
            canStartGrind   = false;
            canStartWallrun = false;

            //get nice hashes
            grafSlashHashes = new int[8];
            // The table has eight entries, for Side values 0 to 7, so any Side that Animate uses
            // as an index must fall in that range.
            for(int i=0; i<8; ++i)
                grafSlashHashes[i] = Animator.StringToHash("grafSlash" + ((Side)i).ToString());
        }
         override public void OnStartAbility()
        {
            timer = 0f;

            // Collision stays off until OnStopAbility turns it back on, while SetGraffitiPos
            // teleports the player each frame.
            p.motor.HaveCollision(false);

            //boost particles
            p.SetBoostpackAndFrictionEffects(BoostpackEffectMode.GRAFFITI, FrictionEffectMode.OFF);
            
            //sync movestyle
            wasUsingEquippedMoveStyle = p.usingEquippedMovestyle;
            // The previous flag is stored first so OnStopAbility can restore the same movestyle
            // state.
            p.SwitchToEquippedMovestyle(false, false);

            //set status info variables
            p.inGraffitiGame = true;

            //change animation by size
            gTf = graffitiSpot.transform;

            // The returned slot index is -1 when there is no extra slot; SetGraffitiPos then uses
            // a point in front of the spot instead.
            slotInGraffitiSpot = graffitiSpot.StartGraffitiMode(p);


            slashCount = 0;
            // Slash counts by size: M needs 4, L needs 5, XL needs 6, and S or any other size
            // keeps 1.
            slashesNeeded = 1;
            if(graffitiSpot.size == GraffitiSize.M)
            {
                slashesNeeded = 4;
            }else if (graffitiSpot.size == GraffitiSize.L)
            {
                slashesNeeded = 5;
            }
            else if (graffitiSpot.size == GraffitiSize.XL)
            {
                slashesNeeded = 6;
            }

            Vector3 velocity = p.GetPracticalVelocity();

            float speed = velocity.magnitude;

            // S spots play the finisher at once; with one slash needed, the first Animate tick
            // after 0.4 s already completes the painting.
            if (graffitiSpot.size == GraffitiSize.S)
            {
                p.PlayAnim(grafSlashFinisherHash, false, false, -1);
            }
            else
            {
               

                // At or below minMoveSpeed the front slide is used whatever the facing.
                if (speed <= p.minMoveSpeed)
                {
                    p.PlayAnim(grafSlideFHash, false, false, -1);
                }

                else
                {
                    // Facing is compared with the spot's right axis. For example, a facing 60° off
                    // that axis gives cos 60° = 0.5, which is not above 0.5, so the front slide
                    // plays.
                    float dir = Vector3.Dot(p.dir, graffitiSpot.transform.right);

                    if (dir > 0.5f)
                    {
                        p.PlayAnim(grafSlideRHash, false, false, -1);
                    }
                    else if (dir < -0.5f)
                    {
                        p.PlayAnim(grafSlideLHash, false, false, -1);
                    }
                    else
                    {
                        p.PlayAnim(grafSlideFHash, false, false, -1);
                    }
                }
            }

            // Velocity is zeroed because SetGraffitiPos moves the player from here on.
            p.SetVelocity(Vector3.zero);

            SetGraffitiPos();
            // The visual faces against the spot's forward axis, toward the wall.
            p.SetVisualRot(Quaternion.LookRotation(-graffitiSpot.transform.forward));
        }

        public void PassiveUpdate()
        {
            // Counts down only while positive, so it can end slightly below zero: 0.01 minus a
            // 0.016 frame gives -0.006.
            if (cooldown > 0)
            {
                cooldown -= Core.dt;
            }
        }

        override public void UpdateAbility()
        {
            // Once all slashes are done, timer, which CompletePainting reset to 0, counts to
            // ANIM_CONCLUSION_TIME before Finish is called.
            if (slashCount >= slashesNeeded)
            {
                //Finish when the graffiti anim is done
                timer += Core.dt;
                if (timer > ANIM_CONCLUSION_TIME)
                {
                    Finish();
                }
            }
            else
            {
                Animate();
            }

            // Position is pulled toward the target in both the slashing and the waiting phase.
            SetGraffitiPos();
        }

        public void CompletePainting()
        {   
            GraffitiArt newArt = null;
            // Read before Paint is called, so it reflects the spot's bottom crew at that moment
            // and is later passed to GiveRep.
            bool isPlayerTag = graffitiSpot.bottomCrew == Crew.PLAYERS || graffitiSpot.bottomCrew == Crew.ROGUE;

            p.PlayAnim(grafSlashFinisherHash, false, false, -1);
            p.PlayVoice(AudioClipID.VoiceBoostTrick, VoicePriority.BOOST_TRICK, true);

            p.AudioManager.PlaySfxGameplay(SfxCollectionID.GraffitiSfx, AudioClipID.graffitiComplete, p.playerOneShotAudioSource);

            p.RemoveGraffitiSlash();
            p.CreateGraffitiFinishEffect(gTf, graffitiSpot.size);

            // Crew art is chosen by size; for PLAYERS or ROGUE on an S spot it is replaced by the
            // character's own art.
            newArt = graffitiSpot.GraffitiArtInfo.FindCrewArt(p.crew, graffitiSpot.size);
            if (p.crew == Crew.PLAYERS || p.crew == Crew.ROGUE)
            {
                if( graffitiSpot.size == GraffitiSize.S )
                {
                    newArt = graffitiSpot.GraffitiArtInfo.FindByCharacter(p.character);
                }
            }

            // When no art is found the spot is not painted, but the slash count, timer and rep
            // below still run.
            if (newArt != null)
            {
                graffitiSpot.Paint(p.crew, newArt, p);
            }

            // Forces the slash count to its goal so UpdateAbility switches to the wait phase, and
            // restarts timer so the one-second wait begins now.
            slashCount = slashesNeeded;
            timer = 0f;

            //let them have points, yah
            if(p.crew == Crew.PLAYERS || p.crew == Crew.ROGUE)
            {
                // Rep is given only to PLAYERS and ROGUE crews.
                graffitiSpot.GiveRep(true, isPlayerTag);
            }
        }

        public void Finish()
        {
            // Records the player and marks the spot FINISHED before the ability is stopped.
            graffitiSpot.SetLastPlayer(p);
            graffitiSpot.SetState(GraffitiState.FINISHED);

            p.StopCurrentAbility();
        }

        /// <summary>
        /// Each call adds frame time, and one slash lands every time timer passes slashDuration.
        /// For example, an M spot lands slashes at about 0.4, 0.8 and 1.2 s, and the fourth at 1.6
        /// s completes the painting.
        /// </summary>
        public void Animate(bool justKeepGoing = false)
        {
            timer += Core.dt;
            if (timer > slashDuration)
            {
                p.anim.speed = 1f;
                timer = 0f;
                ++slashCount;

                int trickEffectIndex = UnityEngine.Random.Range(1, 4); //1 to 3
                if (slashCount == slashesNeeded)
                {
                    // With justKeepGoing set, the last slash plays as an ordinary slash and
                    // CompletePainting is not called.
                    if (!justKeepGoing)
                    {
                        CompletePainting();
                        return;
                    }
                    else
                    {
                        p.RemoveGraffitiSlash();

                        Vector3 extPos = Vector3.zero;
                        // A random direction is mapped to the closest cardinal Side on the spot,
                        // and extPos receives the position for the slash effect.
                        Side slashSide = GraffitiGame.GetClosestCardinalDirection(UnityEngine.Random.rotation * Vector3.forward, graffitiSpot, ref extPos);
                        if (slashSide == lastSlashSide)
                        {
                            // Avoids repeating the previous side by stepping to the next Side,
                            // wrapping to UP when the next value would reach MAX.
                            slashSide = ((int)slashSide+1 < (int)Side.MAX)? slashSide+1:Side.UP;
                        }
                        p.PlayAnim(grafSlashHashes[(int)slashSide], true, false, -1);
                        p.CreateGraffitiSlashEffect(p.visualTf, extPos);
                        p.AudioManager.PlaySfxGameplay(SfxCollectionID.GraffitiSfx, AudioClipID.graffitiSlash, p.playerOneShotAudioSource);

                        lastSlashSide = slashSide;
                    }
                }
                else
                {
                    p.RemoveGraffitiSlash();

                    Vector3 extPos = Vector3.zero;

                    Side slashSide = GraffitiGame.GetClosestCardinalDirection(UnityEngine.Random.rotation * Vector3.forward, graffitiSpot, ref extPos);
                    if(slashSide == lastSlashSide)
                    {
                        slashSide = ((int)slashSide+1 < (int)Side.MAX)? slashSide+1:Side.UP;
                    }
                    p.PlayAnim(grafSlashHashes[(int)slashSide], true, false, -1);
                    p.CreateGraffitiSlashEffect(p.visualTf, extPos);
                    p.AudioManager.PlaySfxGameplay(SfxCollectionID.GraffitiSfx, AudioClipID.graffitiSlash, p.playerOneShotAudioSource);

                    lastSlashSide = slashSide;
                }

            }
        }

        private void SetGraffitiPos()
        {
            // Default target is one unit along the spot's forward axis and one unit down from its
            // origin.
            Vector3 targetPos = gTf.position + gTf.forward + gTf.up * -1f;

            if(slotInGraffitiSpot != -1)
                targetPos = graffitiSpot.extraSlotsContainer.GetChild(slotInGraffitiSpot).position;
            
            // Moves 10% of the remaining gap per call, so a 2 m gap becomes 1.8 m, then 1.62 m.
            Vector3 nPos = Vector3.Lerp(p.tf.position, targetPos, 0.1f);
            p.motor.SetPositionTeleport(nPos);
        }

        override public void OnStopAbility()
        {
            // Starts the one-second cooldown that PassiveUpdate drains.
            cooldown = 1f;

            p.motor.HaveCollision(true);
            p.ResetVisualRot();
            p.inGraffitiGame = false;

            // Hands the reserved slot back to the spot; the index may be -1.
            graffitiSpot.FreeExtraSlot(slotInGraffitiSpot);
            p.SwitchToEquippedMovestyle(wasUsingEquippedMoveStyle, false);

            p.RemoveGraffitiSlash();
            p.characterVisual.SetSpraycan(false, p.character);
        }

        bool wasUsingEquippedMoveStyle;
        int slashesNeeded;
        int slotInGraffitiSpot;

        public GraffitiSpot graffitiSpot;

        Transform gTf;

        float timer;
        /// <summary>
        /// Seconds between slashes in Animate.
        /// </summary>
        float slashDuration = 0.40f;
        int slashCount;
        int[] grafSlashHashes;

        internal float cooldown;

        /// <summary>
        /// Starts at NONE, so the first slash is never shifted to another side.
        /// </summary>
        Side lastSlashSide = Side.NONE;
        private int grafSlashFinisherHash = Animator.StringToHash("grafSlashFinisher");

        const float ANIM_CONCLUSION_TIME = 1f;

        int grafSlideRHash = Animator.StringToHash("grafSlideR");
        int grafSlideLHash = Animator.StringToHash("grafSlideL");
        int grafSlideFHash = Animator.StringToHash("grafSlideF");
    }
}
