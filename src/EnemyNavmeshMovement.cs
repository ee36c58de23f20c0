/*
 * Moves one enemy and turns it on a Unity NavMesh through a small state machine. Init hooks
 * UpdateMovement, Pause and UnPause to the owning enemy's events. Each update, UpdateMovement runs
 * the branch for the current MovementState, then eases the agent's base offset toward its target,
 * then applies the current RotationMode. Public calls such as MoveToStaticTarget, MoveToPlayer,
 * CirclePlayer, BackOffIfPossible, DoKnockBack and DoDropDown store their parameters in fields and
 * then call SetState, which runs ExitState on the old state before setting up the new one.
 * Off-mesh links are crossed by coroutines that move the transform by hand and return control to
 * the agent with CompleteOffMeshLink, while FLY_BACK and DROP_DOWN disable the agent and move by
 * raycasts until they land on a sampled NavMesh point.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Unity.AI.Navigation;
using System.Collections;
using System.Collections.Generic;

namespace Reptile
{
    /// <summary>
    /// Init must run once before anything else. It leaves the component deactivated with the agent
    /// disabled, so Activate has to follow before the enemy moves.
    /// </summary>
    public class EnemyNavmeshMovement : MonoBehaviour
    {
        /// <summary>
        /// Entry work for each value is in SetState and exit work is in ExitState. IDLE,
        /// TARGETREACHED and MOVE_ONSPOT share STATIONARY's value, so a switch can hold only one
        /// case for all four.
        /// </summary>
        public enum MovementState
        {
            STATIONARY,
            /// <summary>
            /// Walks to targetLocation and becomes STATIONARY once within the agent's stopping
            /// distance.
            /// </summary>
            STATIC_LOCATION,
            /// <summary>
            /// Re-targets the player's position, pulled back by targetDistance along the flat
            /// direction to the player, on every update.
            /// </summary>
            TRACKING_PLAYER,
            /// <summary>
            /// Follows the player at circlingOffset, which is rolled again each time changeDirTimer
            /// runs out.
            /// </summary>
            CIRCLE_PLAYER,
            /// <summary>
            /// Walks to the backOffPosition chosen by BackOffIfPossible, then becomes STATIONARY.
            /// </summary>
            BACK_OFF_PLAYER,
            /// <summary>
            /// Pushes the agent along knockbackDirection while it stays on the NavMesh, raising and
            /// then lowering its base offset over knockbackDuration.
            /// </summary>
            KNOCK_BACK,
            /// <summary>
            /// Disables the agent and moves the transform through the air until a raycast hit lands
            /// it.
            /// </summary>
            FLY_BACK,
            /// <summary>
            /// Disables the agent and moves in a straight line along dropDownDir, speeding up,
            /// until a raycast ahead hits something.
            /// </summary>
            DROP_DOWN,
            // A move that came to rest, and a walker turning on the spot, are STATIONARY.
            IDLE = STATIONARY,
            TARGETREACHED = STATIONARY,
            MOVE_ONSPOT = STATIONARY
        }
        /// <summary>
        /// Chosen by the LookAt methods and applied in UpdateRotationState, which skips every mode
        /// while the agent is on an off-mesh link.
        /// </summary>
        public enum RotationMode
        {
            ROTATE_VELOCITY,
            ROTATE_STATIC_LOCATION,
            ROTATE_VELOCITY_INVERSE,
            ROTATE_TO_PLAYER,
            /// <summary>
            /// Holds cachedForward, which is set by LookAtCurrentDir and by Activate.
            /// </summary>
            STATIC
        }

        /// <summary>
        /// Deactivate disables it, and so do FLY_BACK and DROP_DOWN. ExitState enables it again
        /// when either airborne state ends.
        /// </summary>
        [SerializeField] NavMeshAgent navMeshAgent = null;
        [SerializeField] Rigidbody rigidBody = null;
        [SerializeField] bool ignoreTargetHeight = false; // Usually the navmesh does a check if a location is doable with the target height and sampling radius. Sometimes need to disable this for flying enemies.
        [SerializeField] LayerMask layerMask = 0; //Used for obstacle checking
        [SerializeField] float vaultHandHeight = 1; // How high the vaulting enemies hands should be above the center of the their nav mesh elevation - Used to position the vault animation ontop of the hurdle the enemy is vaulting over.
        [SerializeField] float baseOffset = 0; // Base offset from the nav mesh
        [SerializeField] float escalatorSpeed = 5f; // Speed of the enemy movement when traveling along an escalator (nav mesh links with a vertical element)
        [SerializeField] float vaultStartDelay = 0f; // Delay before starting the vault animation
        [SerializeField] float vaultLandDelay = 0f; // Delay after landing after the vault animation before moving to the destination

        /// <summary>
        /// Cached transform set in Init. Some methods use transform directly, which is the same
        /// object.
        /// </summary>
        Transform tf;

        /// <summary>
        /// Rate for the exponential smoothing 1 - exp(-rotationSpeed * dt) used by
        /// UpdateRotationState. At 10 with a 60 Hz step, about 15% of the remaining turn is closed
        /// each update.
        /// </summary>
        float rotationSpeed = 10f;
        /// <summary>
        /// Supplies FlatDirToPlayer, DirToPlayer and DistToPlayer. They are only read here, never
        /// computed.
        /// </summary>
        EnemyPositioningInfo positioningInfo;
        Player player;
        Transform playerTf;

        /// <summary>
        /// UpdateMovement returns at once while this is false.
        /// </summary>
        bool activated;
        /// <summary>
        /// Changed through SetState, except in Activate, which sets STATIONARY directly without
        /// running ExitState or any entry work.
        /// </summary>
        MovementState movementState;
        RotationMode rotationMode;
        /// <summary>
        /// When true, every rotation lerp uses factor 1 and snaps at once. The link coroutines read
        /// it too.
        /// </summary>
        bool rotateInstant;
        /// <summary>
        /// Read only by ROTATE_VELOCITY.
        /// </summary>
        bool rotateFlat;
        /// <summary>
        /// Read only by ROTATE_TO_PLAYER, which then faces away from the player.
        /// </summary>
        bool rotationOppositeDirection;
        /// <summary>
        /// Last speed passed to SetMovementSpeed. The walking states copy it into
        /// navMeshAgent.speed each update, KNOCK_BACK uses it as the push speed, and DROP_DOWN
        /// raises it each update.
        /// </summary>
        float movementSpeed;
        /// <summary>
        /// Read by SetAreaMask, which adds the Jump area to the agent's mask only when this is
        /// true. The move, circling, back-off, knock-back and drop-down calls set it before calling
        /// SetState.
        /// </summary>
        bool canUseOffMeshLinks;

        // Static movement state
        Vector3 targetLocation;
        float targetDistance; // Used for MoveToPlayer to stop near the player. Default is 0 which will have the enemy try to move ontop of the player position. Negative value will create a minus offset.

        // Knock back, fly back and drop down state
        Vector3 lastPosition = Vector3.zero;
        /// <summary>
        /// Displacement over the previous update while in FLY_BACK or DROP_DOWN. GetFallAngle reads
        /// it.
        /// </summary>
        Vector3 lastMovement = Vector3.zero;
        /// <summary>
        /// Counts down from knockbackDuration. The halfway point separates the rise from the fall.
        /// </summary>
        float knockbackTimer = 0f;
        float knockbackDuration = 0f;
        float knockbackStartHeight = 0f;
        /// <summary>
        /// Peak base offset for the knock-back: the agent's offset at the hit plus the requested
        /// height, never below 0.
        /// </summary>
        float knockbackHeight = 0f;
        Vector3 knockbackDirection;
        /// <summary>
        /// Position when FLY_BACK began from a grounded state. It is the landing point used when no
        /// drop destination can be found.
        /// </summary>
        Vector3 lastNavMeshPosition;
        Vector3 dropDownDestination;
        /// <summary>
        /// Unit direction from the drop's start to dropDownDestination, fixed when DoDropDown is
        /// called.
        /// </summary>
        Vector3 dropDownDir;
        /// <summary>
        /// vaultSpeed and dropSpeed are read only by GetLinkDuration. The link coroutines use their
        /// own timings.
        /// </summary>
        float vaultSpeed = 1.5f;
        float dropSpeed = 2.2f;

        // Circling and looking state
        Vector3 rotationTargetPosition;
        /// <summary>
        /// Facing held by RotationMode.STATIC.
        /// </summary>
        Vector3 cachedForward;

        // Circling state
        float minChangeDirInterval;
        float maxchangeDirInterval;
        /// <summary>
        /// Seconds until the circling offset is rolled again.
        /// </summary>
        float changeDirTimer;
        /// <summary>
        /// Distance from the player of every circling point.
        /// </summary>
        float circlingRadius;
        float circlingRange;
        /// <summary>
        /// Degrees added, in a random direction, to the enemy's current bearing from the player
        /// when a new circling point is chosen.
        /// </summary>
        float minRepositionAngle;
        float maxRepositionAngle;
        /// <summary>
        /// Flat offset from the player's position that CIRCLE_PLAYER walks toward.
        /// </summary>
        Vector3 circlingOffset;
        /// <summary>
        /// Speed multiplier used while the circling move points backward relative to the enemy's
        /// facing. With 0.5 and movementSpeed 6, the enemy backs up at 3.
        /// </summary>
        float backOffSpeedPercentage;

        // Backing off state
        Vector3 backOffPosition;

        // Hovering state
        float targetBaseOffset;
        /// <summary>
        /// Signed value: negative from Descend, positive from Ascend. The base-offset block in
        /// UpdateMovement moves descendAscendCurrentSpeed toward it.
        /// </summary>
        float descendAscendTargetSpeed;
        /// <summary>
        /// Changes by up to 70 units per second and is clamped between zero and the target speed.
        /// </summary>
        float descendAscendCurrentSpeed;

        /// <summary>
        /// The agent's area mask captured in Init. SetAreaMask and
        /// ValidateCanReachPlayerFromNavmesh build on it.
        /// </summary>
        int defaultAreaMask;
        /// <summary>
        /// Stops UpdateMovement and freezes the link coroutines in place while they keep yielding.
        /// </summary>
        bool paused;
        /// <summary>
        /// While true in FLY_BACK, the timer stops once it is past halfway, and the enemy is pulled
        /// toward a point in front of the player instead of flying along knockbackDirection.
        /// </summary>
        public bool pauseKnockBack;

        /// <summary>
        /// The state before the most recent SetState. FLY_BACK entry reads it.
        /// </summary>
        MovementState lastMovementState;
        /// <summary>
        /// Vertical step for the current FLY_BACK update. The downward ground raycast's length is
        /// derived from it.
        /// </summary>
        float vertSpeed;

        /// <summary>
        /// Set when a link coroutine starts, and cleared when it finishes or on Deactivate. It
        /// stops UpdateMovement from starting a second coroutine for the same link, and stops
        /// knock-back from pushing the agent mid-link.
        /// </summary>
        bool moveAcrossNavMeshesStarted;
        /// <summary>
        /// Cleared when a drop or vault begins and set once the enemy is placed at the link's end.
        /// </summary>
        public bool Landed = false; // Can be used in animations
        /// <summary>
        /// Scales the height of the drop arc in MoveAcrossDrop.
        /// </summary>
        float ratio;
        /// <summary>
        /// Height fallen in the current drop, positive when going down.
        /// </summary>
        float drop;
        /// <summary>
        /// Fraction of the vault done, from 0 toward 1. It is not reset after the vault ends.
        /// </summary>
        float moveAcrossVaultProgress;
        /// <summary>
        /// True for the whole run of MoveAcrossEscalator, including both legs.
        /// </summary>
        bool moveAcrossEscalator;

        public MovementState CurrentMovementState => movementState;
        public bool Activated => activated;
        /// <summary>
        /// Reads the agent's live offset, which knock-back and descend or ascend change, rather
        /// than the configured baseOffset field.
        /// </summary>
        public float CurrentBaseOffset => navMeshAgent.baseOffset;
        public NavMeshAgent Agent => navMeshAgent;
        public float MovementSpeed => movementSpeed;
        public float MoveAcrossVaultProgress => moveAcrossVaultProgress;

        public void Init(BasicEnemy enemy, EnemyPositioningInfo enemyPositioningInfo, Player playerToTarget)
        {
            tf = transform;
            positioningInfo = enemyPositioningInfo;
            player = playerToTarget;
            playerTf = player.tf;
            // Movement is driven by the enemy's OnUpdateActive event rather than by a Unity
            // message on this component.
            enemy.OnUpdateActive.AddListener(UpdateMovement);
            enemy.OnPause.AddListener(Pause);
            enemy.OnUnPause.AddListener(UnPause);

            // Captured before any SetAreaMask call, so the Jump bit can be added and removed on
            // top of it.
            defaultAreaMask = navMeshAgent.areaMask;
            // Starts deactivated, so the agent does nothing until Activate.
            Deactivate();
        }

        public void Activate()
        {
            activated = true;
            navMeshAgent.enabled = true;
            // The int overload of Random.Range excludes its upper bound, so the priority shifts by
            // -5 to 4. The shift is added on each activation.
            navMeshAgent.avoidancePriority += Random.Range(-5, 5);
            navMeshAgent.baseOffset = baseOffset;
            movementState = MovementState.STATIONARY;
            // Targets the spot the enemy stands on, so no earlier path carries over.
            navMeshAgent.SetDestination(tf.position);
            // Seeds cachedForward, so RotationMode.STATIC holds the facing the enemy has on
            // activation.
            cachedForward = tf.forward;
        }
        /// <summary>
        /// Stops any link coroutine, clears the link flags and gives rotation back to the agent
        /// before disabling it.
        /// </summary>
        public void Deactivate()
        {
            activated = false;
            StopAllCoroutines();
            moveAcrossNavMeshesStarted = false;
            moveAcrossEscalator = false;
            navMeshAgent.updateRotation = true;
            // A link coroutine stopped here never restores its link's costModifier. It is set to
            // -1 here, the same value the coroutines restore when they finish.
            if (navMeshAgent.isOnOffMeshLink)
            {
                NavMeshLink navMeshLink = (NavMeshLink)navMeshAgent.navMeshOwner;
                if (navMeshLink != null)
                {
                    navMeshLink.costModifier = -1;
                }
            }
            // Disabled last, because isOnOffMeshLink and navMeshOwner are read from the enabled
            // agent above.
            navMeshAgent.enabled = false;
        }

        /// <summary>
        /// Common end of knock-back, fly-back and drop-down: speed 0 and STATIONARY, whose entry
        /// stops the agent. The area mask then follows whatever canUseOffMeshLinks was last set to.
        /// </summary>
        public void StopMoving()
        {
            targetDistance = 0;
            targetLocation = tf.position;
            SetMovementSpeed(0);
            SetState(MovementState.STATIONARY);
        }

        /// <summary>
        /// Moves the agent without travelling a path. The movement state is not changed.
        /// </summary>
        public void WarpToPosition(Vector3 position)
        {
            navMeshAgent.Warp(position);
        }

        /// <summary>
        /// flat keeps the target at the enemy's own height. The agent always stops at a static
        /// target and moves at its own speed, which is what stopAtEnd and usePlayerVelocity ask for.
        /// </summary>
        public void MoveToStaticTarget(Vector3 newTargetLocation, bool useOffMeshLinks = false, bool flat = false, bool stopAtEnd = true, bool usePlayerVelocity = false)
        {
            canUseOffMeshLinks = useOffMeshLinks;
            targetDistance = 0;
            if (flat) newTargetLocation.y = tf.position.y;
            targetLocation = newTargetLocation;
            // SetState issues SetDestination once. After that, UpdateMovement only watches for
            // links and arrival.
            SetState(MovementState.STATIC_LOCATION);
        }

        /// <summary>
        /// The agent always tracks the player's position, which is what usePhysicsTarget false
        /// asks for.
        /// </summary>
        public void MoveToPlayer(float newTargetOffset, bool useOffMeshLinks = false, bool usePhysicsTarget = false)
        {
            canUseOffMeshLinks = useOffMeshLinks;
            // Subtracted along the flat direction to the player each update. A value of 2 stops
            // the destination 2 units short on the enemy's side, and -2 puts it 2 units past the
            // player.
            targetDistance = newTargetOffset;
            // No destination is set here. The TRACKING_PLAYER branch sets one on every update.
            SetState(MovementState.TRACKING_PLAYER);
        }

        /// <summary>
        /// Makes enemy go to set elevation, base offset says how high from the navMeshAgent it should hover.
        /// Speed says how fast it should descend
        /// </summary>
        public void Descend(float speed = 10f)
        {
            // The target offset is 0, and the speed is stored as negative so the base-offset block
            // drives the offset down.
            targetBaseOffset = 0;
            descendAscendTargetSpeed = -speed;
        }

        /// <summary>
        /// Makes the enemy go to set nav mesh elevation, based on the default base offset
        /// </summary>
        public void Ascend(float speed = 4f)
        {
            // Targets the configured baseOffset, the same height the agent returns to after a
            // knock-back or a drop.
            targetBaseOffset = baseOffset;
            descendAscendTargetSpeed = speed;
        }

        /// <summary>
        /// Makes enemy go back to a grounded behaviour, with no base offset
        /// </summary>
        public void Ground()
        {
            // Changing baseOffset also changes where the ends of KNOCK_BACK and DROP_DOWN and any
            // Ascend return the agent, and the height test in AirBorne.
            baseOffset = 0;
            targetBaseOffset = 0;
        }

        /// <summary>
        /// Used to change the base offset directly without any transition smoothingx
        /// </summary>
        public void ResumeHover(float offset)
        {
            // Only the field is set. navMeshAgent.baseOffset stays as it is until something copies
            // the field into it, such as Activate, the end of a knock-back or drop, or an Ascend.
            baseOffset = offset;
        }

        /// <summary>
        /// The enemy turns toward the player from any angle, so ignoreAngle true is how it already
        /// behaves.
        /// </summary>
        public void LookAtPlayer(bool instant = false, bool oppositeDirection = false, bool ignoreAngle = true)
        {
            rotationMode = RotationMode.ROTATE_TO_PLAYER;
            rotateInstant = instant;
            rotationOppositeDirection = oppositeDirection;
        }

        /// <summary>
        /// As with LookAtPlayer, any angle is turned, so ignoreAngle true is how it already behaves.
        /// </summary>
        public void LookAtPosition(Vector3 newRotationTargetPosition, bool instant = false, bool ignoreAngle = true)
        {
            // UpdateRotationState replaces the stored point's height with the enemy's own, so the
            // enemy turns only around the vertical axis.
            rotationTargetPosition = newRotationTargetPosition;
            rotationMode = RotationMode.ROTATE_STATIC_LOCATION;
            rotateInstant = instant;
        }

        public void LookAtMoveDir(bool instant)
        {
            // This overload keeps inverse and flat false.
            LookAtMoveDir(false, instant);
        }

        /// <summary>
        /// flat faces the velocity without its up and down part.
        /// </summary>
        public void LookAtMoveDir(bool inverse = false, bool instant = false, bool flat = false)
        {
            // With inverse, the enemy faces against the velocity. While the agent is disabled,
            // UpdateRotationState uses the levelled position change since lastPosition instead.
            rotationMode = inverse ? RotationMode.ROTATE_VELOCITY_INVERSE : RotationMode.ROTATE_VELOCITY;
            rotateInstant = instant;
            rotateFlat = flat;
        }

        /// <summary>
        /// flat levels the held facing.
        /// </summary>
        public void LookAtCurrentDir(bool instant = false, bool flat = false)
        {
            rotationMode = RotationMode.STATIC;
            // Captured once here. STATIC then rewrites tf.forward to this value on every update.
            cachedForward = flat ? Vector3.ProjectOnPlane(tf.forward, Vector3.up).normalized : tf.forward;
            rotateInstant = instant;
        }

        public void SetMovementSpeed(float speed)
        {
            movementSpeed = speed;
            // Writes the agent's speed too. The walking states copy movementSpeed back each
            // update, so a direct write to navMeshAgent.speed elsewhere is overwritten.
            navMeshAgent.speed = movementSpeed;
        }

        public void SetRotationSpeed(float rotationSpeed)
        {
            this.rotationSpeed = rotationSpeed;
        }

        public Vector3 GetVelocity()
        {
            return navMeshAgent.velocity;
        }

        public Vector3 GetLocalMovementDirection()
        {
            // Velocity in the enemy's own axes. CIRCLE_PLAYER reads the sign of its z to tell
            // backward movement from forward.
            return tf.InverseTransformDirection(navMeshAgent.velocity.normalized);
        }

        public Vector3 GetLocalMovementVelocity()
        {
            // Unlike GetLocalMovementDirection, this keeps the magnitude, scaled by the
            // transform's scale.
            return tf.InverseTransformVector(navMeshAgent.velocity);
        }

        /// <summary>
        /// Returns the ratio of vertical to horizontal movement over the last FLY_BACK or DROP_DOWN
        /// step, not an angle in degrees. Falling 0.3 while moving 0.6 sideways gives -0.5.
        /// lastMovement is not cleared when those states end, so the last value stays.
        /// </summary>
        public float GetFallAngle()
        {
            Vector3 movement = lastMovement; 
            if (movement.magnitude > 0)
            {
                float verticalMovement = movement.y;
                float horizontalMovement = new Vector3(movement.x, 0, movement.z).magnitude;
                return verticalMovement / horizontalMovement;
            }
            return 0;
        }

        public bool IsOnNavMeshLink()
        {
            return navMeshAgent.isOnOffMeshLink;
        }

        /// <summary>
        /// True from the start of a link coroutine until it completes the link. For drops and
        /// vaults this includes the wait after landing.
        /// </summary>
        public bool IsMovingAlongNavMeshLink()
        {
            return moveAcrossNavMeshesStarted;
        }

        /// <summary>
        /// If nav mesh link has y distance
        /// </summary>
        public bool IsEscalator()
        {
            // The link vector is flipped to point upward when it descends, so a link gets the same
            // angle in either direction.
            Vector3 dist = navMeshAgent.currentOffMeshLinkData.endPos - navMeshAgent.currentOffMeshLinkData.startPos;

            if (dist.y < 0)
            {
                dist *= -1;
            }

            float angle = Vector3.Angle(Vector3.up, dist.normalized);

            // A link is an escalator when it rises or falls more than 0.5 and leans more than 45
            // degrees from vertical. (4, 2, 0) is about 63 degrees with height 2, so it is one;
            // (0.5, 2, 0) is about 14 degrees, so it is not.
            return Mathf.Abs(dist.y) > 0.5f && angle > 45;
        }

        public bool IsDrop()
        {
            // Any link with more than 0.4 height difference, up or down. UpdateMovement tests
            // IsEscalator first, so only links within 45 degrees of vertical, or with a height
            // difference between 0.4 and 0.5, reach MoveAcrossDrop.
            return Mathf.Abs(navMeshAgent.currentOffMeshLinkData.startPos.y - navMeshAgent.currentOffMeshLinkData.endPos.y) > 0.4f;
        }

        public bool IsOnEscalator()
        {
            return moveAcrossEscalator;
        }

        public float GetLinkDuration()
        {
            // Link length over twice the drop or vault speed. A 6-unit drop link gives 6 / (2.2 *
            // 2), about 1.36 seconds. The coroutines time themselves differently.
            return (navMeshAgent.currentOffMeshLinkData.endPos - navMeshAgent.currentOffMeshLinkData.startPos).magnitude / ((IsDrop() ? dropSpeed :  vaultSpeed) * 2);
        }

        public void DoKnockBack(Vector3 direction, float distance, float duration, bool forceKnockBack = false)
        {
            // Passes true as lookAtMoveDir, which the long form hands to LookAtMoveDir as its
            // inverse flag. The enemy therefore turns at once to face against the push.
            DoKnockBack(direction, distance, 0, duration, true, forceKnockBack);
        }

        public void DoKnockBack(Vector3 direction, float distance, float height, float duration, bool lookAtMoveDir = false, bool forceKnockBack = false)
        {
            canUseOffMeshLinks = false;
            // The push is horizontal. Height comes from the base-offset curve instead.
            direction.y = 0;
            knockbackDirection = direction;
            knockbackTimer = knockbackDuration = duration;
            // Peak height is relative to the current agent offset. Offset 0.5 with height 2 gives
            // 2.5, which is over 1.5 and leads to FLY_BACK.
            knockbackHeight = navMeshAgent.baseOffset + height;
            knockbackHeight = Mathf.Max(0, knockbackHeight);

            // Speed is distance over duration, capped at twice the player's boost speed. 8 units
            // in 0.5 seconds asks for 16. When the ratio is not positive, the previous
            // movementSpeed stays.
            if (distance / duration > 0)
            {
                SetMovementSpeed(Mathf.Clamp(distance / duration, 0, player.boostSpeed * 2));
            }

            bool doFlyBack = false;
            // FLY_BACK is chosen for a high peak, or when the enemy is already in FLY_BACK or
            // DROP_DOWN, unless the caller forces a knock-back or the enemy is mid-link.
            if (knockbackHeight > 1.5f || movementState == MovementState.FLY_BACK || movementState == MovementState.DROP_DOWN)
            {
                if (!forceKnockBack && !moveAcrossNavMeshesStarted)
                {
                    doFlyBack = true;
                    if (knockbackHeight <= 0 && Physics.Raycast(tf.position, -Vector3.up, -1.5f, layerMask, QueryTriggerInteraction.Ignore))
                    {
                        doFlyBack = false;
                    }
                }
            }

            if (doFlyBack)
            {
                SetState(MovementState.FLY_BACK);
            }
            else
            {
                SetState(MovementState.KNOCK_BACK);
            }

            LookAtMoveDir(lookAtMoveDir, true);
        }

        public void DoDropDown(Vector3 destination)
        {
            canUseOffMeshLinks = false;
            dropDownDestination = destination;
            // The direction is fixed here. DROP_DOWN keeps moving along it and never steers toward
            // the destination again.
            dropDownDir = (dropDownDestination - tf.position).normalized;
            // Entry sets speed 5 and disables the agent.
            SetState(MovementState.DROP_DOWN);
        }

        public void CirclePlayer(float targetMinRepositionInterval, float targetMaxRepositionInterval, float targetCirclingRadius, float targetCirclingRange, 
                                    float targetMinAngle, float targetMaxAngle, float backOffSpeedPerc = 0.5f, bool useOffMeshLinks = false, bool useDeltaTimeWhenNear = false)
        {
            canUseOffMeshLinks = useOffMeshLinks;
            minChangeDirInterval = targetMinRepositionInterval;
            maxchangeDirInterval = targetMaxRepositionInterval;
            circlingRadius = targetCirclingRadius;
            circlingRange = targetCirclingRange;
            minRepositionAngle = targetMinAngle;
            maxRepositionAngle = targetMaxAngle;
            changeDirTimer = 0;
            backOffSpeedPercentage = backOffSpeedPerc;
            // Zeroes velocity so earlier movement does not carry into the first circling path.
            navMeshAgent.velocity = Vector3.zero;
            SetState(MovementState.CIRCLE_PLAYER);
            LookAtPlayer(false); // By default the enemy should look at the player when circling
        }

        /// <summary>
        /// Returns true and enters BACK_OFF_PLAYER for the first candidate that samples onto the
        /// NavMesh within the agent radius and gets a path. Candidates lie on the enemy's side of
        /// the player, then to the left, then to the right. It returns false with the state
        /// unchanged if none passes.
        /// </summary>
        public bool BackOffIfPossible(float desiredTargetRange, float minTargetRange)
        {
            int tries = 5; // Max 5 tries

            // First try behind player
            for (int i = 0; i < tries; i++)
            {
                // Distance goes from desiredTargetRange toward minTargetRange over the tries, plus
                // the agent radius. With desired 8 and min 4 the tries use 8, 7.2, 6.4, 5.6 and
                // 4.8.
                if(NavMesh.SamplePosition(player.tf.position - (positioningInfo.FlatDirToPlayer * (Mathf.Lerp(desiredTargetRange, minTargetRange, (float)i / tries) + navMeshAgent.radius)), out NavMeshHit nearestPosition, navMeshAgent.radius, NavMesh.AllAreas))
                {
                    NavMeshPath path = new NavMeshPath();
                    if (NavMesh.CalculatePath(tf.position, nearestPosition.position, NavMesh.AllAreas, path))
                    {
                        backOffPosition = nearestPosition.position;
                        canUseOffMeshLinks = false;
                        SetState(MovementState.BACK_OFF_PLAYER);
                        return true;
                    }
                }
            }

            // Fallback to Left side of player
            for (int i = 0; i < tries; i++)
            {
                // Side points lie minTargetRange plus the radius from the player along the enemy's
                // own right axis; the left side subtracts it.
                if (NavMesh.SamplePosition(player.tf.position - (tf.right * (minTargetRange + navMeshAgent.radius)), out NavMeshHit nearestPosition, navMeshAgent.radius, NavMesh.AllAreas))
                {
                    NavMeshPath path = new NavMeshPath();
                    if (NavMesh.CalculatePath(tf.position, nearestPosition.position, NavMesh.AllAreas, path))
                    {
                        backOffPosition = nearestPosition.position;
                        canUseOffMeshLinks = false;
                        SetState(MovementState.BACK_OFF_PLAYER);
                        return true;
                    }
                }
            }

            // Fallback to right side of player
            for (int i = 0; i < tries; i++)
            {
                // Mirror of the left-side test, adding the enemy's right axis instead.
                if (NavMesh.SamplePosition(player.tf.position + (tf.right * (minTargetRange + navMeshAgent.radius)), out NavMeshHit nearestPosition, navMeshAgent.radius, NavMesh.AllAreas))
                {
                    NavMeshPath path = new NavMeshPath();
                    if (NavMesh.CalculatePath(tf.position, nearestPosition.position, NavMesh.AllAreas, path))
                    {
                        backOffPosition = nearestPosition.position;
                        canUseOffMeshLinks = false;
                        SetState(MovementState.BACK_OFF_PLAYER);
                        return true;
                    }
                }
            }

            // Reached only when every candidate fails.
            return false;
        }

        public void DoMove(Vector3 movement)
        {
            // Moves the agent by the given offset, constrained to the NavMesh, without changing
            // its path or state.
            navMeshAgent.Move(movement);
        }

        public void Pause()
        {
            paused = true;
            // isStopped can be set only on an enabled agent placed on the NavMesh, so it is
            // skipped while FLY_BACK or DROP_DOWN has the agent disabled.
            if (navMeshAgent.isOnNavMesh && navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.isStopped = true;
            }

            navMeshAgent.velocity = Vector3.zero;
        }

        public void UnPause()
        {
            // UpdateMovement and the link coroutines resume on their next tick.
            paused = false;
            if (navMeshAgent.isOnNavMesh && navMeshAgent.isActiveAndEnabled)
            {
                navMeshAgent.isStopped = false;
            }
        }

        public void StopObstacleAvoidance()
        {
            navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
        }

        public void StartObstacleAvoidance()
        {
            navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        }

        public bool RespondingToHit()
        {
            // True in the three states that DoKnockBack and DoDropDown put the enemy in.
            return movementState == MovementState.DROP_DOWN || movementState == MovementState.FLY_BACK || movementState == MovementState.KNOCK_BACK;
        }

        public bool AirBorne()
        {
            // Counts a hover as airborne when the configured baseOffset, not the live agent
            // offset, is above 1.
            return movementState == MovementState.DROP_DOWN || movementState == MovementState.FLY_BACK || baseOffset > 1;
        }

        public int GetAreaMask()
        {
            return navMeshAgent.areaMask;
        }

        public void PauseKnockBack()
        {
            pauseKnockBack = true;
        }

        public void ResumeKnockBack()
        {
            pauseKnockBack = false;
        }

        /// <summary>
        /// Exit runs first, so the old state's exit work is done before the new state's entry
        /// touches the agent. That work is restarting the agent after STATIONARY, re-enabling it
        /// after FLY_BACK or DROP_DOWN, or restoring the offset after KNOCK_BACK. Calling this with
        /// the current state exits and re-enters that state.
        /// </summary>
        private void SetState(MovementState newState)
        {
            // Saved before the change, so FLY_BACK entry can tell whether it came from another
            // airborne state.
            lastMovementState = movementState;
            ExitState(movementState);
            movementState = newState;

            switch (movementState)
            {
                case MovementState.STATIONARY:
                    // isStopped is set only when the agent can take it. ExitState clears it when
                    // STATIONARY ends.
                    SetAreaMask();
                    if (navMeshAgent.isActiveAndEnabled && navMeshAgent.isOnNavMesh)
                        navMeshAgent.isStopped = true;
                    break;
                case MovementState.STATIC_LOCATION:
                    SetAreaMask();
                    // The only SetDestination for this state. The path is not refreshed later.
                    navMeshAgent.SetDestination(targetLocation);
                    break;
                case MovementState.TRACKING_PLAYER:
                    SetAreaMask();
                    break;
                case MovementState.CIRCLE_PLAYER:
                    SetAreaMask();
                    circlingOffset = -(positioningInfo.FlatDirToPlayer * 10); // Done to cause a reposition in first frame
                    // Starting at the longest interval makes the first re-roll come that many
                    // seconds after entering.
                    changeDirTimer = maxchangeDirInterval;
                    circlingOffset = GetPlayerCirclingPosition(circlingRadius, circlingRange, minRepositionAngle, maxRepositionAngle);
                    break;
                case MovementState.BACK_OFF_PLAYER:
                    SetAreaMask();
                    // Single SetDestination. BACK_OFF_PLAYER afterwards only checks for arrival.
                    navMeshAgent.SetDestination(backOffPosition);
                    break;
                case MovementState.KNOCK_BACK:
                    // Mid-link, the coroutine keeps control, so the path and offset are left
                    // alone.
                    if (!moveAcrossNavMeshesStarted)
                    {
                        SetAreaMask();
                        // Clears the path so only the velocity written each update moves the
                        // agent.
                        navMeshAgent.ResetPath();
                        navMeshAgent.baseOffset = knockbackStartHeight = navMeshAgent.baseOffset;
                    }
                    break;
                case MovementState.FLY_BACK:
                    SetAreaMask();
                    // The position is saved only when first leaving the ground. A chain of hits in
                    // the air keeps the last grounded spot as the fallback.
                    if (lastMovementState != MovementState.DROP_DOWN && lastMovementState != MovementState.FLY_BACK)
                    {
                        lastNavMeshPosition = tf.position;
                    }
                    // From here the transform is moved by hand. ExitState enables the agent again.
                    navMeshAgent.enabled = false;
                    break;
                case MovementState.DROP_DOWN:
                    SetAreaMask();
                    // The drop starts at speed 5 and gains 10 per second in UpdateMovement.
                    SetMovementSpeed(5);
                    navMeshAgent.enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Order each update: the state branch, then the base-offset easing, then rotation. Two
        /// landing paths in the airborne states return early and skip both later steps.
        /// </summary>
        public void UpdateMovement()
        {
            if (!activated)
                return;
            if (paused)
                return;

            // Movement Logic
            switch (movementState)
            {
                case MovementState.STATIC_LOCATION:
                    if (navMeshAgent.isOnOffMeshLink)
                    {
                        if (!moveAcrossNavMeshesStarted)
                        {
                            // A link starts exactly one coroutine: an escalator if IsEscalator,
                            // else a drop if IsDrop, else a vault. The flag stays set until that
                            // coroutine completes the link.
                            StartCoroutine(IsEscalator() ? MoveAcrossEscalator() : IsDrop() ? MoveAcrossDrop() : MoveAcrossVault());
                            moveAcrossNavMeshesStarted = true;
                        }
                    }
                    else
                    {
                        // Reapplied each update off links, so the agent uses the last
                        // SetMovementSpeed value.
                        navMeshAgent.speed = movementSpeed;
                    }

                    // Arrival means being within stoppingDistance of the agent's destination.
                    if (ReachedDestination())
                    {
                        SetState(MovementState.STATIONARY);
                    }
                    break;
                case MovementState.TRACKING_PLAYER:
                    if (navMeshAgent.isOnOffMeshLink)
                    {
                        if (!moveAcrossNavMeshesStarted)
                        {
                            StartCoroutine(IsEscalator() ? MoveAcrossEscalator() : IsDrop() ? MoveAcrossDrop() : MoveAcrossVault());
                            moveAcrossNavMeshesStarted = true;
                        }
                    }
                    else
                    {
                        navMeshAgent.speed = movementSpeed;
                    }

                    bool foundDestination = false;
                    // With ignoreTargetHeight, the direct SetDestination is skipped and the
                    // sampled search below always runs.
                    if (!ignoreTargetHeight)
                    {
                        // A false result, when the point cannot be used as a destination, sends
                        // control to the fallback search.
                        foundDestination = navMeshAgent.SetDestination(playerTf.position - (positioningInfo.FlatDirToPlayer * targetDistance));
                    }

                    if(!foundDestination)
                    {
                        NavMeshHit nearestPosition;
                        // Player is likely in the air and high above the enemy
                        Vector3 target = playerTf.position - (positioningInfo.FlatDirToPlayer * targetDistance);
                        // The target is moved to the enemy's own height before sampling, so a
                        // player in the air is chased on the ground below.
                        target.y = tf.position.y;
                        // Search order: within 3 at the enemy's height, then within 6 around
                        // points 5 and 10 above, then 5 and 10 below. The first hit wins, and no
                        // destination is set if all fail.
                        if (NavMesh.SamplePosition(target, out nearestPosition, 3, NavMesh.AllAreas))
                        {
                            navMeshAgent.SetDestination(nearestPosition.position);
                        }
                        else if (NavMesh.SamplePosition(target + (Vector3.up * 5), out nearestPosition, 6, NavMesh.AllAreas))
                        {
                            navMeshAgent.SetDestination(nearestPosition.position);
                        }
                        else if (NavMesh.SamplePosition(target + (Vector3.up * 10), out nearestPosition, 6, NavMesh.AllAreas))
                        {
                            navMeshAgent.SetDestination(nearestPosition.position);
                        }
                        else if (NavMesh.SamplePosition(target - (Vector3.up * 5), out nearestPosition, 6, NavMesh.AllAreas))
                        {
                            navMeshAgent.SetDestination(nearestPosition.position);
                        }
                        else if (NavMesh.SamplePosition(target - (Vector3.up * 10), out nearestPosition, 6, NavMesh.AllAreas))
                        {
                            navMeshAgent.SetDestination(nearestPosition.position);
                        }
                    }
                    break;
                case MovementState.CIRCLE_PLAYER:
                    changeDirTimer -= Core.dt;
                    if (changeDirTimer <= 0)
                    {
                        // The next interval is random between min and max. The new offset is built
                        // around the enemy's bearing from the player at that moment.
                        changeDirTimer = Random.Range(minChangeDirInterval, maxchangeDirInterval);

                        circlingOffset = GetPlayerCirclingPosition(circlingRadius, circlingRange, minRepositionAngle, maxRepositionAngle);
                    }

                    // Refreshed every update, so the target point follows the player while the
                    // offset stays fixed.
                    navMeshAgent.SetDestination(playerTf.position + circlingOffset);

                    // Backward movement relative to facing uses the reduced speed. In that case
                    // the link check below is not reached for that update.
                    if (GetLocalMovementDirection().z < 0)
                    {
                        navMeshAgent.speed = movementSpeed * backOffSpeedPercentage;
                    }
                    else if (navMeshAgent.isOnOffMeshLink)
                    {
                        if (!moveAcrossNavMeshesStarted)
                        {
                            StartCoroutine(IsEscalator() ? MoveAcrossEscalator() : IsDrop() ? MoveAcrossDrop() : MoveAcrossVault());
                            moveAcrossNavMeshesStarted = true;
                        }
                    }
                    else
                    {
                        navMeshAgent.speed = movementSpeed;
                    }
                    break;
                case MovementState.BACK_OFF_PLAYER:
                    navMeshAgent.speed = movementSpeed;
                    if (ReachedDestination())
                    {
                        SetState(MovementState.STATIONARY);
                    }
                    break;
                case MovementState.KNOCK_BACK:
                    // The timer runs even mid-link, so a knock-back taken on a link still ends
                    // with StopMoving after its duration.
                    knockbackTimer -= Core.dt;

                    if (!moveAcrossNavMeshesStarted)
                    {
                        // Velocity is written directly each update. With the path reset, it slides
                        // the agent along the NavMesh.
                        navMeshAgent.velocity = knockbackDirection * movementSpeed;

                        if (knockbackTimer > knockbackDuration / 2)
                        {
                            // First half: the offset eases toward the peak with factor 1 - (1 -
                            // p)^2, where p is the fraction of the first half elapsed. With a
                            // 1-second duration and 0.75 seconds left, p is 0.5 and the factor is
                            // 0.75.
                            navMeshAgent.baseOffset = Mathf.Lerp(navMeshAgent.baseOffset, Mathf.Max(0, knockbackHeight), 1f - Mathf.Pow(1f - ((knockbackDuration / 2) - (knockbackTimer - (knockbackDuration / 2))) / (knockbackDuration / 2), 2));
                        }
                        else
                        {
                            // Second half: the offset goes from the peak back to baseOffset by the
                            // square of the fraction of the second half elapsed. With 0.25 seconds
                            // left of 1, the factor is 0.25.
                            navMeshAgent.baseOffset = Mathf.Lerp(Mathf.Max(0, knockbackHeight), baseOffset, Mathf.Pow(((knockbackDuration / 2) - knockbackTimer) / (knockbackDuration / 2), 2));
                        }
                    }

                    if (knockbackTimer <= 0)
                    {
                        // Ends through StopMoving, whose switch to STATIONARY runs the KNOCK_BACK
                        // exit that restores baseOffset.
                        StopMoving();
                    }
                    break;
                case MovementState.FLY_BACK:
                    // With pauseKnockBack on, the timer stops once it reaches halfway, holding the
                    // fall until ResumeKnockBack.
                    knockbackTimer -= pauseKnockBack && knockbackTimer <= knockbackDuration / 2 ? 0 : Core.dt;

                    // lastMovement records the previous update's step. lastPosition then marks
                    // where this step starts, which UpdateRotationState compares against after the
                    // move.
                    lastMovement = tf.position - lastPosition;
                    lastPosition = tf.position;

                    // Create next position
                    Vector3 newPos = transform.position;
                    Vector3 playerWorldVelocity = player.GetVelocity();
                    // Only the upward part of the player's vertical velocity is kept.
                    playerWorldVelocity.y = Mathf.Max(playerWorldVelocity.y, 0);
                    // Pull point: 1.5 ahead of the player's visual root along the player's facing,
                    // and one unit lower.
                    Vector3 toPlayerLocation = (player.characterVisual.root.position + (player.tf.forward * 1.5f) - Vector3.up) - tf.position;

                    // With pauseKnockBack, the enemy jumps the whole way to the pull point in one
                    // update whenever it is not already there. Otherwise it flies along
                    // knockbackDirection at movementSpeed.
                    newPos += pauseKnockBack ? (toPlayerLocation.sqrMagnitude * Core.dt > 0f ? toPlayerLocation : playerWorldVelocity * Core.dt) : knockbackDirection.normalized * movementSpeed * Core.dt;

                    if (knockbackTimer > knockbackDuration / 2)
                    {
                        // Rise speed is twice the clamped peak height over the half duration, per
                        // second, then eased toward zero by the same curve as KNOCK_BACK. Height 2
                        // on a 1-second knock gives 8 per second; at p 0.5 the step is 8 * dt *
                        // 0.25.
                        vertSpeed = Mathf.Clamp(knockbackHeight, -100, 100) / (knockbackDuration / 2) * 2;
                        vertSpeed = Mathf.Lerp(vertSpeed * Core.dt, 0, 1f - Mathf.Pow(1f - ((knockbackDuration / 2) - (knockbackTimer - (knockbackDuration / 2))) / (knockbackDuration / 2), 2));
                        newPos.y += vertSpeed;

                        // Check if moving upwards created a hit
                        if (Physics.Raycast(tf.position, Vector3.up, out RaycastHit upwardsHit, 2, layerMask, QueryTriggerInteraction.Ignore))
                        {
                            // Upwards hit, start falling and do logic for falling hit checking
                            Vector3? sampledNavMeshLoc = FindDropDestination(-knockbackDirection);

                            // The search runs back against the push direction, starting from the
                            // current position.
                            if (sampledNavMeshLoc != null)
                            {
                                // Within about 0.7 units (squared distance under 0.5), the enemy
                                // is snapped there and stopped. Farther away, it drops toward the
                                // point in DROP_DOWN.
                                if ((sampledNavMeshLoc.Value - tf.position).sqrMagnitude < 0.5f)
                                {
                                    transform.position = sampledNavMeshLoc.Value;
                                    StopMoving();
                                }
                                else
                                {
                                    DoDropDown(sampledNavMeshLoc.Value); // Drop emediately to location
                                }
                            }
                            else
                            {
                                // Fallback to last NavMesh Position
                                transform.position = lastNavMeshPosition + (Vector3.up * 0.2f);
                                StopMoving();
                            }

                            // Returns before this update's position change, base-offset easing and
                            // rotation.
                            return;
                        }
                    }
                    else
                    {
                        // The downward step grows with the square of the fraction of the second
                        // half elapsed, up to 20 / half-duration per second. A 1-second knock
                        // reaches 40 per second at the end.
                        vertSpeed = Mathf.Lerp(0, -20 / (knockbackDuration / 2) * Core.dt, Mathf.Pow((knockbackDuration / 2 - knockbackTimer) / (knockbackDuration / 2), 2));
                        newPos.y += pauseKnockBack ? 0 : vertSpeed;
                    }

                    // Check if the next position will create a hit, then drop down from that position and to a new navmesh position
                    if(Physics.Raycast(tf.position, Vector3.down, out RaycastHit hit, -vertSpeed + 0.2f, layerMask, QueryTriggerInteraction.Ignore))
                    {
                        // Ground was found within this update's downward step plus 0.2. The search
                        // goes forward along the push, and the enemy snaps to the first NavMesh
                        // point found or else to its last grounded position.
                        Vector3? sampledNavMeshLoc = FindDropDestination(knockbackDirection);

                        if (sampledNavMeshLoc != null)
                        {
                            transform.position = sampledNavMeshLoc.Value;
                            StopMoving();
                        }
                        else
                        {
                            // Fallback to last NavMesh Position
                            transform.position = lastNavMeshPosition + (Vector3.up * 0.2f);
                            StopMoving();
                        }
                    }
                    else if(Physics.Raycast(tf.position, (newPos - tf.position).normalized, out RaycastHit sphereRayHit, 
                                            (newPos - tf.position).magnitude + navMeshAgent.radius, layerMask, QueryTriggerInteraction.Ignore))
                    { // Check if there is something infront, then drop down
                        // An obstacle lies within the step plus the agent radius. The search goes
                        // back against the push, then the enemy snaps or drops as it does after a
                        // ceiling hit.
                        Vector3? sampledNavMeshLoc = FindDropDestination(-knockbackDirection);

                        if (sampledNavMeshLoc != null)
                        {
                            if ((sampledNavMeshLoc.Value - tf.position).sqrMagnitude < 0.5f)
                            {
                                transform.position = sampledNavMeshLoc.Value;
                                StopMoving();
                            }
                            else
                            {
                                DoDropDown(sampledNavMeshLoc.Value);
                            }
                        }
                        else
                        {
                            // Fallback to last NavMesh Position
                            transform.position = lastNavMeshPosition + (Vector3.up * 0.2f);
                            StopMoving();
                        }
                    }
                    else
                    {
                        // Nothing was hit, so the computed position is applied directly while the
                        // agent stays disabled.
                        transform.position = newPos;
                    }
                    break;
                case MovementState.DROP_DOWN:
                    lastMovement = tf.position - lastPosition;
                    lastPosition = tf.position;

                    // Speed grows by 10 per second, so starting from 5, one second of dropping
                    // reaches 15.
                    SetMovementSpeed(movementSpeed + (10 * Core.dt));

                    Vector3 movAmount = dropDownDir * movementSpeed * Core.dt;

                    // Check if the next position will create a hit, then drop down from that position and to a new navmesh position
                    if (Physics.Raycast(tf.position, dropDownDir, out hit, movementSpeed * Core.dt, layerMask, QueryTriggerInteraction.Ignore))
                    {
                        // Any hit ahead within this update's step ends the drop at
                        // dropDownDestination, not at the hit point.
                        transform.position = dropDownDestination;
                        StopMoving();
                        return;
                    }
                    else
                    {
                        tf.position += movAmount;
                    }

                    break;
            }

            // Update base offset
            if (targetBaseOffset != navMeshAgent.baseOffset)
            {
                // Ascending: the current speed changes by 70 per second in the direction chosen
                // below, then is clamped into 0..target speed.
                if (descendAscendTargetSpeed > 0 && descendAscendCurrentSpeed < descendAscendTargetSpeed)
                {
                    // Speeds up while the remaining gap exceeds the current offset, and slows
                    // otherwise. From offset 1 toward 4 the gap of 3 exceeds 1, so speed rises.
                    if (targetBaseOffset - navMeshAgent.baseOffset > navMeshAgent.baseOffset)
                    {
                        descendAscendCurrentSpeed += 70 * Core.dt;
                    }
                    else
                    {
                        descendAscendCurrentSpeed -= 70 * Core.dt;
                    }
                    descendAscendCurrentSpeed = Mathf.Clamp(descendAscendCurrentSpeed, 0, descendAscendTargetSpeed);
                }
                else if (descendAscendTargetSpeed < 0 && descendAscendCurrentSpeed >= descendAscendTargetSpeed)
                {
                    // Descending mirrors this, but compares against baseOffset rather than
                    // targetBaseOffset and clamps into target speed..0.
                    if (baseOffset - navMeshAgent.baseOffset > navMeshAgent.baseOffset)
                    {
                        descendAscendCurrentSpeed += 70 * Core.dt;
                    }
                    else
                    {
                        descendAscendCurrentSpeed -= 70 * Core.dt;
                    }
                    descendAscendCurrentSpeed = Mathf.Clamp(descendAscendCurrentSpeed, descendAscendTargetSpeed, 0);
                }

                // Applied on every update where the offset differs from its target. A zero current
                // speed leaves the offset unchanged.
                navMeshAgent.baseOffset += descendAscendCurrentSpeed * Core.dt;

                // Reaching or passing an ascend target at baseOffset snaps onto it.
                if (navMeshAgent.baseOffset > targetBaseOffset && targetBaseOffset == baseOffset)
                {
                    navMeshAgent.baseOffset = targetBaseOffset;
                    targetBaseOffset = baseOffset;
                }
                else if (navMeshAgent.baseOffset < targetBaseOffset && targetBaseOffset < baseOffset)
                {
                    navMeshAgent.baseOffset = targetBaseOffset;
                    targetBaseOffset = 0;
                }
            }

            UpdateRotationState();
        }

        /// <summary>
        /// Skips all turning while on a link, where the coroutines set the rotation themselves.
        /// </summary>
        private void UpdateRotationState()
        {
            // Rotation logic
            if (navMeshAgent.isOnOffMeshLink)
            {
                // Do Nothing
            }
            else
            {
                Vector3 lookTargetPosition;
                switch (rotationMode)
                {
                    case RotationMode.ROTATE_TO_PLAYER:
                        // The factor 1 - exp(-rotationSpeed * dt) keeps the turn rate independent
                        // of frame time. rotateInstant uses 1 instead.
                        tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(rotationOppositeDirection ? -positioningInfo.FlatDirToPlayer : positioningInfo.FlatDirToPlayer, Vector3.up), rotateInstant ? 1f : 1f - Mathf.Exp(-rotationSpeed * Core.dt));
                        break;
                    case RotationMode.ROTATE_STATIC_LOCATION:
                        lookTargetPosition = rotationTargetPosition;
                        lookTargetPosition.y = tf.position.y;
                        tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(lookTargetPosition - tf.position), rotateInstant ? 1f : 1f - Mathf.Exp(-rotationSpeed * Core.dt));
                        break;
                    case RotationMode.ROTATE_VELOCITY:
                        Vector3 moveDir = rotateFlat ? Vector3.ProjectOnPlane(navMeshAgent.velocity, Vector3.up) : navMeshAgent.velocity;
                        // Zero velocity keeps the current forward rather than passing a zero
                        // vector to LookRotation.
                        tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(moveDir.magnitude > 0 ? moveDir.normalized : tf.forward), rotateInstant ? 1f : 1f - Mathf.Exp(-rotationSpeed * Core.dt));
                        break;
                    case RotationMode.ROTATE_VELOCITY_INVERSE:

                        // With the agent disabled, as in FLY_BACK and DROP_DOWN, the levelled
                        // position change since lastPosition stands in for the agent velocity.
                        if(navMeshAgent.enabled)
                        { 
                            tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(navMeshAgent.velocity.magnitude > 0 ? -navMeshAgent.velocity.normalized : tf.forward), rotateInstant ? 1f : 1f - Mathf.Exp(-rotationSpeed * Core.dt));
                        }
                        else
                        {
                            Vector3 velocity = tf.position - lastPosition;
                            velocity.y = 0;
                            tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(velocity.magnitude > 0 ? -velocity.normalized : tf.forward), rotateInstant ? 1f : 1f - Mathf.Exp(-rotationSpeed * Core.dt));
                        }
                        break;
                    case RotationMode.STATIC:
                        // Assigned on every update, so STATIC overrides any rotation made
                        // elsewhere in between.
                        tf.forward = cachedForward;
                        break;
                }
            }
        }

        private void ExitState(MovementState state)
        {
            switch (state)
            {
                case MovementState.STATIONARY:
                    // Undoes the stop set on entering STATIONARY.
                    if (navMeshAgent.isActiveAndEnabled && navMeshAgent.isOnNavMesh)
                        navMeshAgent.isStopped = false;
                    break;
                case MovementState.KNOCK_BACK:
                    // Returns the agent to its configured offset, whatever height the push
                    // reached.
                    navMeshAgent.baseOffset = baseOffset;
                    knockbackStartHeight = 0;
                    break;
                case MovementState.FLY_BACK:
                    // Gives control back to the agent after the hand-moved flight.
                    navMeshAgent.enabled = true;
                    break;
                case MovementState.DROP_DOWN:
                    navMeshAgent.enabled = true;
                    navMeshAgent.baseOffset = baseOffset;
                    break;
            }
        }

        /// <summary>
        /// For now drops down from one navmesh link to the next
        /// </summary>
        private IEnumerator MoveAcrossDrop()
        {
            // Link data is read once at the start, so the whole crossing follows this link.
            OffMeshLinkData data = navMeshAgent.currentOffMeshLinkData;
            navMeshAgent.updateRotation = false;
            Landed = false;
            NavMeshLink link = (NavMeshLink)navMeshAgent.navMeshOwner;
            // A cost of 100 makes pathfinding treat the link as expensive while it is being
            // crossed. -1 restores the area's own cost, both at the end here and in Deactivate.
            link.costModifier = 100;

            Vector3 toBridgeEnd = data.startPos - link.transform.position;
            toBridgeEnd.y = 0;

            Vector3 toBridgeStart = link.transform.position - data.endPos;
            toBridgeStart.y = 0;

            // Compares the link object's flat distance from the start with twice its flat distance
            // from the end. A link object 1 from the start and 3 from the end gives 1/6.
            ratio = toBridgeEnd.magnitude / (toBridgeStart.magnitude * 2);

            Vector3 startPos = navMeshAgent.transform.position;
            // The end point is raised by the agent's base offset, so a hovering enemy lands at its
            // hover height.
            Vector3 endPos = data.endPos + (Vector3.up * navMeshAgent.baseOffset);
            drop = startPos.y - endPos.y;

            // Free-fall time for the height at gravity 10: a 5-unit drop gives 1 second, before
            // the speed change below.
            float duration = Mathf.Sqrt((2 * Mathf.Abs(drop)) / 10);

            Vector3 dir = endPos - startPos;
            dir.y = 0;
            dir = dir.normalized;

            float t = 0;
            float tStep = 1 / duration;
            while (t < 1)
            {
                if (!paused)
                {
                    Vector3 pos = Vector3.Lerp(startPos, endPos, t);

                    // The sine arc adds height mid-jump. With drop 5 and ratio 1/6, the peak is
                    // about 0.83 above the straight line at t 0.5.
                    pos.y += Mathf.Sin(t * Mathf.PI) * (drop * ratio);

                    tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(dir), rotateInstant ? 1f : 1f - Mathf.Exp(-10 * Core.dt));
                    tf.position = pos;

                    navMeshAgent.velocity = pos - tf.position;

                    // Progress speeds up along the arc, from half to twice the base rate. A
                    // 1-second drop starts at 0.5 per second and nears 2 per second at the end.
                    t += Mathf.Lerp(tStep / 2, tStep * 2, t) * Core.dt;
                }
                yield return null;
            }

            transform.position = endPos;
            Landed = true;
            // The enemy stays on the link for half a second after landing before completing it.
            yield return new WaitForSeconds(0.5f);
            navMeshAgent.updateRotation = true;
            // CompleteOffMeshLink hands the agent back. The flag is cleared afterwards, which lets
            // UpdateMovement start a coroutine for the next link.
            navMeshAgent.CompleteOffMeshLink();
            moveAcrossNavMeshesStarted = false;
            link.costModifier = -1;
        }

        private IEnumerator MoveAcrossVault()
        {
            OffMeshLinkData data = navMeshAgent.currentOffMeshLinkData;
            navMeshAgent.updateRotation = false;
            Landed = false;
            NavMeshLink link = (NavMeshLink)navMeshAgent.navMeshOwner;
            link.costModifier = 100;

            Vector3 startPos = navMeshAgent.transform.position;
            Vector3 endPos = data.endPos + (Vector3.up * navMeshAgent.baseOffset);

            Vector3 dir = endPos - startPos;
            dir = dir.normalized;
            // A fixed 1.1 seconds for the arc whatever the link length, plus vaultStartDelay
            // before and vaultLandDelay after.
            float duration = 1.1f;

            // Arc height is the link object's height above the midpoint of start and end, less
            // vaultHandHeight. A link 2 above the midpoint with vaultHandHeight 1 lifts the path
            // by 1 at mid-vault.
            float linkHeight = link.transform.position.y - (startPos.y + endPos.y) / 2;
            float handOffset = linkHeight - vaultHandHeight; //Ensures the vault follows through with the vault animation

            float t = 0;
            float tStep = 1 / duration;

            // A plain wait that the paused flag does not extend.
            yield return new WaitForSeconds(vaultStartDelay);
            while (t < 1)
            {
                if (!paused)
                {
                    moveAcrossVaultProgress = t;

                    Vector3 pos = Vector3.Lerp(startPos, endPos, t);

                    pos.y += Mathf.Sin(t * Mathf.PI) * handOffset;

                    tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(dir), rotateInstant ? 1f : 1f - Mathf.Exp(-10 * Core.dt));
                    tf.position = pos;

                    t += tStep * Core.dt;
                }
                yield return null;
            }

            Landed = true;
            transform.position = endPos;
            yield return new WaitForSeconds(vaultLandDelay);
            navMeshAgent.updateRotation = true;
            navMeshAgent.CompleteOffMeshLink();
            moveAcrossNavMeshesStarted = false;
            link.costModifier = -1;
        }

        /// <summary>
        /// Moves to the start of the escalator link, then along it to its end
        /// </summary>
        private IEnumerator MoveAcrossEscalator()
        {
            moveAcrossEscalator = true;
            OffMeshLinkData data = navMeshAgent.currentOffMeshLinkData;
            navMeshAgent.updateRotation = false;
            NavMeshLink link = (NavMeshLink)navMeshAgent.navMeshOwner;
            link.costModifier = 100;

            // Go to bottom of escalator first
            Vector3 startPos = navMeshAgent.transform.position;
            // The first leg goes from where the enemy stands to the link's start point.
            Vector3 endPos = data.startPos + (Vector3.up * navMeshAgent.baseOffset);

            Vector3 dir = endPos - startPos;
            float dist = dir.magnitude;
            dir = dir.normalized;

            // Leg time is length over escalatorSpeed, so 10 units at 5 takes 2 seconds.
            float duration = dist / escalatorSpeed;

            float t = 0;
            float tStep = 1 / duration;
            while (t < 1)
            {
                // Progress also holds during KNOCK_BACK, which leaves the agent alone while
                // mid-link.
                if (!paused && movementState != MovementState.KNOCK_BACK)
                {
                    Vector3 pos = Vector3.Lerp(startPos, endPos, t);
                    // Height follows the ground hit by a ray cast from 1 above the enemy down to 4
                    // below it, so the enemy rides the steps. With no hit, the straight-line
                    // height is kept.
                    if(Physics.Raycast(tf.position + (Vector3.up),-Vector3.up, out RaycastHit hit, 5, layerMask, QueryTriggerInteraction.Ignore))
                    {
                        pos.y = hit.point.y;
                    }

                    tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(dir), rotateInstant ? 1f : 1f - Mathf.Exp(-10 * Core.dt));
                    tf.position = pos;

                    t += tStep * Core.dt;
                }
                yield return null;
            }

            // Go to other side of escalator next
            startPos = navMeshAgent.transform.position;
            // The second leg starts wherever the first ended, including any ground height
            // adjustment.
            endPos = data.endPos + (Vector3.up * navMeshAgent.baseOffset);
            dir = endPos - startPos;
            dist = dir.magnitude;
            dir = dir.normalized;

            duration = dist / escalatorSpeed;

            t = 0;
            tStep = 1 / duration;
            while (t < 1)
            {
                if (!paused && movementState != MovementState.KNOCK_BACK)
                {
                    Vector3 pos = Vector3.Lerp(startPos, endPos, t);
                    if (Physics.Raycast(tf.position + (Vector3.up), -Vector3.up, out RaycastHit hit, 5, layerMask, QueryTriggerInteraction.Ignore))
                    {
                        pos.y = hit.point.y;
                    }

                    tf.rotation = Quaternion.Lerp(tf.rotation, Quaternion.LookRotation(dir), rotateInstant ? 1f : 1f - Mathf.Exp(-10 * Core.dt));
                    tf.position = pos;

                    t += tStep * Core.dt;
                }
                yield return null;
            }

            // Snaps to the exact end, with no landing wait, unlike drops and vaults.
            transform.position = endPos;
            navMeshAgent.updateRotation = true;
            navMeshAgent.CompleteOffMeshLink();
            moveAcrossNavMeshesStarted = false;
            moveAcrossEscalator = false;
            link.costModifier = -1;
        }

        private Vector3? FindDropDestination(Vector3 searchDirection)
        {
            // Searches from the enemy's current position.
            return FindDropDestination(transform.position, searchDirection);
        }

        /// <summary>
        /// Casts rays 100 long straight down from ten points along searchDirection, each starting
        /// 0.2 above its point. Returns the first ground hit that samples onto the NavMesh within
        /// the agent radius, or null.
        /// </summary>
        private Vector3? FindDropDestination(Vector3 startPosition, Vector3 searchDirection)
        {
            // Find drop down position (Check 10 positions, each 1 apart from another)

            for (int i = 0; i < 10; i++)
            {
                // searchDirection is used as given, so the spacing is 1 only for a unit vector.
                // knockbackDirection keeps its length after its y is zeroed.
                if (Physics.Raycast(startPosition + (searchDirection * 1 * i) + (Vector3.up * 0.2f), -Vector3.up, out RaycastHit dropDownHit, 100, layerMask, QueryTriggerInteraction.Ignore))
                {
                    Vector3? sampledNavMeshLoc = ValidNavMeshLocation(startPosition, dropDownHit.point, navMeshAgent.radius);
                    if (sampledNavMeshLoc != null)
                    {
                        return sampledNavMeshLoc;
                    }
                }
            }

            return null;
        }

        private Vector3? ValidNavMeshLocation(Vector3 originPosition, Vector3 samplePosition, float searchRadius)
        {
            // Check if next drop location is a valid navmesh location
            if (NavMesh.SamplePosition(samplePosition, out NavMeshHit dropWorldLocation, searchRadius, navMeshAgent.areaMask))
            {
                return dropWorldLocation.position;
            }

            return null;
        }

        private bool ReachedDestination()
        {
            // Squared comparison: a stoppingDistance of 0.5 accepts squared distances up to 0.25.
            return (navMeshAgent.destination - tf.position).sqrMagnitude <= navMeshAgent.stoppingDistance * navMeshAgent.stoppingDistance;
        }

        private Vector3 GetPlayerCirclingPosition(float ringRadius, float wallRadius, float minAngleOffset, float maxAngleOffset)
        {
            // Picks a random offset between min and max, in a random direction, added to the
            // enemy's bearing from the player. An enemy east of the player has bearing 90; an
            // offset of 30 gives 120, so the point is (0.87, 0, -0.5) times ringRadius.
            float angleOffset = Random.Range(minAngleOffset, maxAngleOffset);
            angleOffset *= Random.value < 0.5 ? -1 : 1;
            float angle = Vector3.SignedAngle(Vector3.forward, -positioningInfo.FlatDirToPlayer, Vector3.up) + angleOffset;
            angle *= Mathf.Deg2Rad;
            return new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * ringRadius;
        }

        private void SetAreaMask()
        {
            if(!canUseOffMeshLinks)
            {
                navMeshAgent.areaMask = defaultAreaMask;
                return;
            }

            // The Jump bit comes from the area named Jump. The mask is either the default or the
            // default plus that bit.
            navMeshAgent.areaMask = defaultAreaMask | 1 << NavMesh.GetAreaFromName("Jump");
        }

        /// <summary>
        /// Paths to the player's last NavMesh position with Jump allowed. A path whose last corner
        /// is within 1 of that position returns true. Otherwise it returns false only if the enemy
        /// is off screen or a ray at 1.5 height toward the player hits geometry before reaching 1
        /// short of the player.
        /// </summary>
        public bool ValidateCanReachPlayerFromNavmesh()
        {
            NavMeshPath path = new NavMeshPath();

            int initialMask = navMeshAgent.areaMask;
            // The mask is swapped only for this calculation, so the agent's live mask is the same
            // on return.
            navMeshAgent.areaMask = defaultAreaMask | 1 << NavMesh.GetAreaFromName("Jump");
            navMeshAgent.CalculatePath(player.lastNavMeshPosition, path);
            navMeshAgent.areaMask = initialMask;

            // If there is no path to the player, or path is incompleted
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || Vector3.Distance(path.corners[path.corners.Length - 1], player.lastNavMeshPosition) > 1)
            {
                // Could be that the player is unreachable, could be player is too close so we give it a sec to make sure.

                // Player has moved out of screen
                if (!WorldHandler.instance.IsReallyInScreen(tf.position))
                {
                    // Off screen, a failed path is taken as unreachable.
                    return false;
                }

                // Check if there is any geometry between the enemy and player. If so we probably can't reach the player
                if (Physics.Raycast(tf.position + (Vector3.up * 1.5f), positioningInfo.DirToPlayer, out RaycastHit enemyToPlayerHit, positioningInfo.DistToPlayer - 1, layerMask, QueryTriggerInteraction.Ignore))
                {
                    return false;
                }
            }

            // Also reached when the path fails but the enemy is on screen with a clear line to the
            // player.
            return true;
        }
    }
}
