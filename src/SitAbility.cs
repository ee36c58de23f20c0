/*
 * Sitting as a two-state machine. SIT plays startSit and waits; after one second a move tap or new
 * jump press switches to END_SIT. END_SIT plays stopSit and ends the ability once that animation
 * is no longer current. The player UI is hidden at start and shown again on stop. CheckActivation
 * always returns false, so the ability is only entered through ActivateAbility calls made
 * elsewhere.
 */
using UnityEngine;

namespace Reptile
{
    public class SitAbility : Ability
    {
        int stopSitHash = Animator.StringToHash("stopSit");
        int startSitHash = Animator.StringToHash("startSit");

        public SitAbility(Player player) : base(player)
        {
            
        }

        public override void Init()
        {
            normalMovement = true;
            normalRotation = false;
            canStartGrind = false;
            canStartWallrun = false;
            targetSpeed = 0;
        }

        public override void OnStartAbility()
        {
            // Stops the player and straightens the visual before the sit animation begins.
            p.SetVelocity(Vector3.zero);
            p.ResetVisualRot();
            SetState(State.SIT);
            p.ui.TurnOn(false);
            
        }

        /// <summary>
        /// Plays the sit loop directly, skipping startSit; the state field is not changed.
        /// </summary>
        public void SkipStartSit()
        {
            p.PlayAnim(Animator.StringToHash("sit"));
        }

        /// <summary>
        /// Every state change also starts that state's animation.
        /// </summary>
        public void SetState(State setState)
        {
            state = setState;
            switch (state)
            {
                case State.SIT:
                    p.PlayAnim(startSitHash);
                    break;
                
                case State.END_SIT:
                    p.PlayAnim(stopSitHash);
                    break;
            }
        }

        public override void FixedUpdateAbility()
        {
            switch (state)
            {
                case State.SIT:
                    // The 1 s guard stops input from the moment of sitting down from ending the
                    // sit at once.
                    if (p.abilityTimer > 1f && (p.moveTap != Vector3.zero || p.jumpButtonNew))
                    {
                        SetState(State.END_SIT);
                    }
                    break;

                case State.END_SIT:
                    // Ends once stopSit has handed over to another animation.
                    if (p.curAnim != stopSitHash) p.StopCurrentAbility();
                    break;
            }

        }
        public override void OnStopAbility()
        {
            p.ui.TurnOn(true);
            base.OnStopAbility();
        }

        public override bool CheckActivation()
        {
            // don't call this function from CheckActivation() of other abilities! this is activated elsewhere
            return false;
        }

        public enum State
        {
            SIT,
            END_SIT
        }
        public State state;
    }
}
