/*
 * Base class for a player ability: public flags and tuning values that subclasses set, plus empty
 * virtual hooks for start, per-step updates, activation checks, jumping and stopping. The
 * constructor stores the player, adds the ability to the player's abilities list and then calls
 * Init, so subclasses put their defaults in Init rather than in their own constructors.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public class Ability
    {
        public Player p;

        public bool normalAnimation;  // Whether we use the player anim handling or use the custom anim handling per ability
        
        public bool normalMovement = true;  // Whether to use the player movement handling
        public bool normalRotation = true;  // Whether to use the player rotation handling
        public bool allowNormalJump;
        public bool keepJumping;
        public bool canStartGrind = true;
        public bool canStartWallrun = true;
        public bool treatPlayerAsSortaGrounded;
        /// <summary>
        /// Each of these four starts at -1. AirTrickAbility puts targetSpeed, rotateSpeed and decc
        /// back to -1 on start, and BoostAbility writes new values into them in each state.
        /// </summary>
        public float targetSpeed = -1;
        public float acc = -1;
        public float decc = -1;
        public float rotateSpeed = -1;
        public bool autoAirTrickFromLauncher = true;

        public bool locked;

        public bool rotateWithPlatform = true;
        public bool canUseSpraycan = true;
        public float setSpeedOnHittingBreakable;

        public Vector3 customVelocity;
        public Vector3 customTargetRot;
        [NonSerialized]
        public CameraMode customCameraMode;
        public float customGravity = -1;

        /// <summary>
        /// C# runs a subclass's field initializers before this base constructor. By the time Init
        /// runs here, fields such as animation hashes already hold their values and p is set, but
        /// the subclass constructor body has not run yet.
        /// </summary>
        public Ability(Player player)
        {
            p = player;
            p.abilities.Add(this);
            Init();
        }

        public virtual void Init() {}

        public virtual void OnStartAbility() {}

        public virtual void FixedUpdateAbility() {}

        public virtual void UpdateAbility() {}

        public virtual void UpdateAbilityJumpStatus() {}

        public virtual void AfterTransformUpdate() {}

        /// <summary>
        /// The default never activates. Overrides call ActivateAbility and return true, and callers
        /// such as the trick and boost updates return at once when they get true.
        /// </summary>
        public virtual bool CheckActivation() { return false; }

        public virtual void OnStopAbility() {}

        public virtual void OnJump() {}
        
        public virtual void GiveBackVelocity() {}

        public virtual void RecheckLoopingSoundInAbilityUse() {}
    }
}
