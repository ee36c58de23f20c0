/*
 * Runs a gate that lets a player through only while they ride a BMX. On every Core.OnUpdate tick,
 * GatewayUpdate counts down a presence timer and moves a timed state machine forward. SetState
 * resets the state timer, and on entering a state it sets the lights through SetLightMode and
 * plays that state's sound. OnTriggerStay starts a check from STANDBY and keeps refreshing the
 * presence timer while the player stays in the trigger. A granted check runs on to OPENING, which
 * plays the door sequence, and then to STAY_OPEN, which destroys the door; no code here leaves
 * STAY_OPEN.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
    public class BMXOnlyGateway : MonoBehaviour
    {
        enum State
        {
            STANDBY,
            CHECKING,
            ACCESS_DENIED,
            ACCESS_GRANTED,
            OPENING,
            STAY_OPEN
        }

        /// <summary>
        /// Not initialized, so it starts as STANDBY, the enum's first member.
        /// </summary>
        State state;

        enum LightMode
        {
            NONE,
            RED,
            GREEN,
            WHITE
        }

        LightMode lightMode;

        /// <summary>
        /// Set only when a check starts from STANDBY, and read only when the CHECKING state reaches
        /// its verdict.
        /// </summary>
        Player p;

        /// <summary>
        /// Seconds since the last SetState call. SetState zeroes it, and the end of each
        /// GatewayUpdate adds to it.
        /// </summary>
        float stateTimer;
        /// <summary>
        /// Countdown that OnTriggerStay sets to 0.5 on every physics step the player is inside. A
        /// value above zero means the player was seen within the last half second.
        /// </summary>
        float playerOnPlatform;

        public GameObject door;

        public GameObject offLight;
        public GameObject redLight;
        public GameObject greenLight;
        public GameObject whiteLight;

        public AudioSource audioSource;

        const SfxCollectionID sfxCollectionID = SfxCollectionID.EnvironmentSfx;
        const AudioClipID audioClipChecking = AudioClipID.BMXGatewayChecking;
        const AudioClipID audioClipDenied = AudioClipID.BMXGatewayDenied;
        const AudioClipID audioClipApproved = AudioClipID.BMXGatewayApproved;

        public PlayableDirector openDoorSequence;

        private void OnEnable()
        {
            // Ticks follow Core's update loop and Core.dt, not Unity's Update.
            Core.OnUpdate += GatewayUpdate;
        }

        private void OnDisable()
        {
            Core.OnUpdate -= GatewayUpdate;
        }

        private void OnDestroy()
        {
            Core.OnUpdate -= GatewayUpdate;
        }

        void GatewayUpdate()
        {
            if(playerOnPlatform > 0)
            {
                // This can drop slightly below zero, which the <= 0 test in CHECKING still treats
                // as absent.
                playerOnPlatform -= Core.dt;
            }

            switch(state)
            {
                case State.CHECKING:
                    // The verdict comes 1.35 s after the check starts and uses the move style at
                    // that moment, so a player who switches to BMX during the check is granted.
                    if(stateTimer > 1.35f)
                    {
                        // The player left more than half a second ago, so the gate goes back to
                        // idle without a verdict.
                        if(playerOnPlatform <= 0)
                        {
                            SetState(State.STANDBY);
                        }
                        else if(p.moveStyle == MoveStyle.BMX)
                        {
                            SetState(State.ACCESS_GRANTED);
                        }
                        else
                        {
                            SetState(State.ACCESS_DENIED);
                        }
                    }
                    break;

                case State.ACCESS_DENIED:
                    // Red shows for 2 s. Back in STANDBY, OnTriggerStay starts a fresh check if
                    // the player is still inside.
                    if(stateTimer > 2)
                    {
                        SetState(State.STANDBY);
                    }
                    break;

                case State.ACCESS_GRANTED:
                    // Green shows for 2.35 s before the door starts to open.
                    if(stateTimer > 2.35f)
                    {
                        SetState(State.OPENING);
                    }
                    break;

                case State.OPENING:
                    // The door object is removed 0.4 s after the opening sequence starts.
                    if(stateTimer > 0.4f)
                    {
                        SetState(State.STAY_OPEN);
                    }
                    break;
            }

            // This is added after the switch, so a state entered on this tick already has one dt
            // counted.
            stateTimer += Core.dt;
        }

        void SetState(State setState)
        {
            // Each state's duration in GatewayUpdate is measured from this reset.
            stateTimer = 0;
            state = setState;
            switch(state)
            {
                case State.STANDBY:
                    SetLightMode(LightMode.NONE);
                    break;

                case State.CHECKING:
                    SetLightMode(LightMode.WHITE);
                    Core.Instance.AudioManager.PlaySfxGameplay(sfxCollectionID, audioClipChecking, audioSource, 0.0f);
                    break;

                case State.ACCESS_DENIED:
                    SetLightMode(LightMode.RED);
                    Core.Instance.AudioManager.PlaySfxGameplay(sfxCollectionID, audioClipDenied, audioSource, 0.0f);
                    break;

                case State.ACCESS_GRANTED:
                    SetLightMode(LightMode.GREEN);
                    Core.Instance.AudioManager.PlaySfxGameplay(sfxCollectionID, audioClipApproved, audioSource, 0.0f);
                    break;

                case State.OPENING:
                    // With no sequence assigned, nothing plays, but STAY_OPEN still follows after
                    // 0.4 s.
                    if(openDoorSequence != null)
                    {
                        SequenceHandler.instance.StartEnteringSequence(openDoorSequence, null, true, true, true, true, true, null, true);
                    }
                    break;

                case State.STAY_OPEN:
                    // GatewayUpdate has no case for STAY_OPEN, so the gate stays open from here
                    // on.
                    Destroy(door);
                    SetLightMode(LightMode.NONE);
                    break;
            }
        }
        
        void SetLightMode(LightMode setLight)
        {
            lightMode = setLight;
            // Exactly one of the four light objects ends up active.
            offLight.SetActive(setLight == LightMode.NONE);
            redLight.SetActive(setLight == LightMode.RED);
            greenLight.SetActive(setLight == LightMode.GREEN);
            whiteLight.SetActive(setLight == LightMode.WHITE);
        }

        void OnTriggerStay(Collider other)
        {
            if(other.gameObject.layer == 9) //player
            {
                if(state == State.STANDBY)
                {
                    // The player is looked up by walking up from the collider's parent transform.
                    // This expects the collider's transform to have a parent.
                    p = other.transform.parent.GetComponentInParent<Player>();
                    SetState(State.CHECKING);
                }

                // Refreshed in every state, but only CHECKING reads it.
                playerOnPlatform = 0.5f;
            }
        }
    }
}
