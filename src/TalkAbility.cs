/*
 * Holds the player in place during NPC dialogue. OnStartAbility zeroes velocity and disables user
 * input and the phone. StartTalking then binds the NPC, restores input, takes over animation and
 * optionally plays a voice line. StopTalking clears the NPC, resets the camera and ends the
 * ability, and OnStopAbility restores input and the phone.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
    public class TalkAbility : Ability
    {
        public NPC npc;
        public PlayableDirector sequence;

        int idleHash = Animator.StringToHash("idle");

        public TalkAbility(Player playerEntity) : base(playerEntity)
        {
            canUseSpraycan = false;
        }

        public override void Init()
        {
            normalMovement = true; //the player needs to be able to face NPCs
            normalRotation = false;
            // With normal movement on but a target speed of 0, the player can turn toward the NPC
            // without moving.
            targetSpeed = 0;
            canStartGrind = false;
            canStartWallrun = false;
        }

        public override void OnStartAbility()
        {
            p.SetVelocity(Vector3.zero);
            normalAnimation = true;

            p.userInputEnabled = false;
            p.phone.AllowPhone(false, false, false);
        }

        public void StartTalking(NPC setNpc, int dialogueIndex, bool playCharacterTalkingVoice)
        {
            this.npc = setNpc;
            p.userInputEnabled = true;
            normalAnimation = false;

            npc.TalkSequenceIsSet(dialogueIndex);
            p.SetVelocity(Vector3.zero);

            p.PlayAnim(idleHash, true, true);

            // A set useMiscTalkVoice takes precedence and returns early. Otherwise the NPC's
            // character voice plays, unless the character is NONE.
            if (playCharacterTalkingVoice)
            {
                if(npc.useMiscTalkVoice != AudioClipID.NONE)
                {
                    p.AudioManager.PlayVoice(SfxCollectionID.VoiceDialogue, npc.useMiscTalkVoice);
                    return;
                }

                if (npc.character != Characters.NONE)
                {
                    p.AudioManager.PlayVoice(npc.character, AudioClipID.VoiceTalk);
                }
            }
        }

        public void StopTalking()
        {
            npc = null;
            // The ability is stopped before the idle animation is played, so idle is the pose the
            // player is left in.
            p.cam.ResetCameraPositionRotation();
            p.StopCurrentAbility();

            p.PlayAnim(idleHash, true, true);
        }

        public override void OnStopAbility()
        {
            p.userInputEnabled = true;
            p.phone.AllowPhone(true, false, true);
        }
    }
}
