/*
 * Homing missile with a TurretEnemy owner. Start hooks UpdateMissileEnemy into Core.OnUpdate,
 * spawns a separate trail line and enters ACTIVE. Each tick adds a trail point and steers
 * according to state: ACTIVE chases the player, OUT_OF_CONTROL drifts toward a random offset while
 * speeding up, REFLECTED flies at the nearest active missile ahead or at the owner's reflect
 * target, and JUNKED leaves motion to the rigidbody as debris. Trigger contacts drive the
 * transitions: hits reflect or junk it, spray junks it, and player, world or owner contacts blow
 * it up. It stays in owner.activeMissiles only while ACTIVE.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class MissileEnemy : MonoBehaviour
    {
        public enum MissileState
        {
            ACTIVE,
            REFLECTED,
            OUT_OF_CONTROL,
            JUNKED,
            SPECIAL_SKATEBOARD
        }

        /// <summary>
        /// Read without null checks by SetState, Hit, targeting, Explode and OnDestroy, so it must
        /// be assigned before Start runs.
        /// </summary>
        internal TurretEnemy owner;

        private Player player;

        private GameObject effect;

        private Rigidbody rBody;

        private bool hadSelectedReflectTarget;
        /// <summary>
        /// Chosen again on every REFLECTED tick. Another missile that goes out of control after
        /// this one strikes it nulls this field if it pointed at that missile.
        /// </summary>
        private Transform reflectTarget;

        private Vector3 targetPos;
        private Quaternion targetRotation;

        /// <summary>
        /// A local-space offset picked on entering OUT_OF_CONTROL. It is rotated by the missile's
        /// current rotation each tick, so the aim point turns with the missile and the path keeps
        /// curving.
        /// </summary>
        private Vector3 outOfControlDeviate;

        public float rotSpeed;

        public float speed;

        public GameObject explosionEffect;

        public GameObject linePrefab;
        private LineRenderer line;

        private float stateTimer;

        /// <summary>
        /// Seconds between trail samples.
        /// </summary>
        private float linePointInterval = 0.25F;
        private float linePointTimer;

        /// <summary>
        /// Seeded with the spawn position so the trail begins at the launch point. Points are
        /// appended for the missile's whole life.
        /// </summary>
        private List<Vector3> chainPosList;

        private MissileState state;

        private void Start()
        {
            player = WorldHandler.instance.GetCurrentPlayer();

            effect = TransformExtentions.FindRecursive(transform, "boostEffect").gameObject;
            rBody = GetComponent<Rigidbody>();

            Core.OnUpdate += UpdateMissileEnemy;

            chainPosList = new List<Vector3>(1) { transform.position };

            // The line is its own object, so Explode and the JUNKED timeout must destroy it
            // explicitly.
            line = Instantiate(linePrefab).GetComponent<LineRenderer>();

            // Runs after rBody and effect are fetched, because ACTIVE setup uses both.
            SetState(MissileState.ACTIVE);
        }

        private void UpdateMissileEnemy()
        {
            stateTimer += Core.dt;

            linePointTimer += Core.dt;

            // Example: at a dt of about 0.0167 the timer first exceeds 0.25 on the 16th tick.
            // Resetting to 0 drops the remainder, so points come about every 0.267 seconds.
            if (linePointTimer > linePointInterval)
            {
                linePointTimer = 0;
                chainPosList.Add(transform.position);
                line.positionCount = chainPosList.Count;
                // The whole list is copied into the line each time a point is added.
                line.SetPositions(chainPosList.ToArray());
            }

            switch (state)
            {
                default:
                    return;
                case MissileState.ACTIVE:
                    targetPos = player.capsuleCenter;
                    MoveToTarget();
                    break;
                case MissileState.OUT_OF_CONTROL:
                    targetPos = (transform.position + (transform.rotation * outOfControlDeviate));
                    MoveToTarget();
                    // Speed rises by 5 per second up to 40. For example, a missile at 20 reaches
                    // the cap after 4 seconds.
                    speed += 5 * Core.dt;
                    if (speed > 40) speed = 40;

                    // stateTimer was reset on entering this state, so the missile self-destructs
                    // 15 seconds after going out of control.
                    if (stateTimer > 15)
                    {
                        Explode();
                    }

                    break;
                case MissileState.REFLECTED:

                    // Spins the first child about its local X axis at 2500 degrees per second
                    // while the root steers.
                    transform.GetChild(0).localRotation *= Quaternion.Euler(2500 * Core.dt, 0, 0);

                    // The target is chosen again every tick, so the missile switches to whichever
                    // active missile ahead is closest, falling back to owner.reflectTarget.
                    reflectTarget = GetClosestActiveMissileOrOwnerInDirection();
                    targetPos = reflectTarget.position;

                    MoveToTarget();

                    if (stateTimer > 15)
                    {
                        Explode();
                    }

                    break;
                case MissileState.JUNKED:
                    // After a second of lying as debris it moves to layer 21. The trigger handler
                    // below treats that layer as solid, so missiles that are not reflected and
                    // touch this junk explode.
                    if (stateTimer > 1) gameObject.layer = 21;

                    // After 40 seconds as junk it removes its trail and itself; OnDestroy then
                    // unsubscribes from Core.OnUpdate.
                    if (stateTimer > 40)
                    {
                        Destroy(line.gameObject);
                        Destroy(gameObject);
                    }

                    break;
                case MissileState.SPECIAL_SKATEBOARD:
                    break;
            }
        }

        public void MoveToTarget()
        {
            // The missile moves along its current nose before turning, and RotateTowards limits
            // turning to rotSpeed degrees per second, so it flies in arcs rather than snapping
            // onto the target.
            transform.position += (transform.forward * speed * Core.dt);

            Vector3 dir = (targetPos - transform.position).normalized;
            targetRotation = Quaternion.LookRotation(dir);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotSpeed * Core.dt);
        }

        public void SetState(MissileState setState)
        {
            // Every state gets a fresh clock for its 15 or 40 second limits.
            stateTimer = 0;
            state = setState;
            if (setState != MissileState.ACTIVE)
            {
                // Only ACTIVE missiles stay in the owner's list, which serves as the pool of
                // reflect targets. List.Remove on an absent entry does nothing, so removing it
                // more than once is harmless.
                owner.activeMissiles.Remove(transform);
            }

            switch (state)
            {
                default:
                    return;
                case MissileState.ACTIVE:
                    ActivatePhysics(false);
                    effect.SetActive(true);
                    GetComponent<BoxCollider>().enabled = true;

                    break;
                case MissileState.OUT_OF_CONTROL:
                    rotSpeed *= 2;
                    ActivatePhysics(false);
                    effect.SetActive(true);
                    GetComponent<BoxCollider>().enabled = true;
                    // Random.insideUnitSphere gives a point inside the unit sphere. Flipping any
                    // point with a forward component places the aim point beside or behind the
                    // nose, so the missile keeps turning instead of flying straight.
                    outOfControlDeviate = Random.insideUnitSphere;
                    if (Vector3.Dot(outOfControlDeviate, transform.forward) > 0)
                    {
                        outOfControlDeviate *= -1;
                    }

                    break;
                case MissileState.REFLECTED:
                    ActivatePhysics(false);

                    // The missile snaps to face owner.reflectTarget at the moment of reflection,
                    // then flies at double speed and double turn rate.
                    transform.rotation =
                        Quaternion.LookRotation((owner.reflectTarget.position - transform.position).normalized);
                    speed *= 2;
                    rotSpeed *= 2;
                    effect.SetActive(false);
                    stateTimer = 0;
                    GetComponent<BoxCollider>().enabled = true;
                    break;
                case MissileState.JUNKED:
                    ActivatePhysics(true);
                    effect.SetActive(false);
                    // Caps the spin at 40 radians per second, then applies an impulse torque of
                    // magnitude 40 about a random axis taken from Random.rotation.
                    float rot = 40;
                    rBody.maxAngularVelocity = rot;
                    rBody.AddTorque((Random.rotation * Vector3.forward) * rot, ForceMode.Impulse);
                    GetComponent<BoxCollider>().enabled = true;
                    break;
                case MissileState.SPECIAL_SKATEBOARD:
                    ActivatePhysics(false);
                    effect.SetActive(true);
                    // The collider is disabled, so no trigger or collision handlers fire, and
                    // UpdateMissileEnemy does not move the missile in this state.
                    GetComponent<BoxCollider>().enabled = false;
                    break;
            }
        }

        private void ActivatePhysics(bool set)
        {
            // In flight the missile is a kinematic trigger on layer 28, which the trigger handler
            // below treats as another missile. As junk it is a solid body under gravity on layer
            // 29, with Junk enabled.
            GetComponent<Junk>().enabled = set;
            GetComponent<BoxCollider>().isTrigger = !set;
            rBody.isKinematic = !set;
            rBody.useGravity = set;
            // Zeroing velocities means a missile turned to junk starts from rest until JunkIt sets
            // its velocity, and one leaving junk keeps no momentum.
            rBody.angularVelocity = Vector3.zero;
            rBody.velocity = Vector3.zero;
            gameObject.layer = set ? 29 : 28;
        }

        public void Hit(Vector3 vel, bool giveUpBounce)
        {
            // Detaches from any parent so the flight or physics that follows happens in world
            // space.
            transform.SetParent(null);

            Vector3 direction = (owner.reflectTarget.position - transform.position);
            // Reflects only if the hit lies within about 37 degrees of the direction to
            // owner.reflectTarget (a dot product above 0.8) and that target is within 60 units
            // (3600 is 60 squared). Example: a hit aimed straight at a target 40 units away
            // reflects; a hit at 90 degrees junks the missile.
            if (Vector3.Dot(vel.normalized, direction.normalized) > 0.8F &&
                direction.sqrMagnitude < 3600)
            {
                SetState(MissileState.REFLECTED);
            }
            else
            {
                JunkIt(vel, giveUpBounce);
            }
        }

        public void JunkIt(Vector3 vel, bool upBounce)
        {
            // SetState runs first because ActivatePhysics zeroes the velocity; the new velocity is
            // assigned after it.
            SetState(MissileState.JUNKED);

            // The vertical part of the hit is replaced with 6 upward for a bounce, or with 0 so
            // the junk slides flat.
            if (upBounce)
            {
                vel.y = 6;
            }
            else
            {
                vel.y = 0;
            }

            rBody.velocity = vel;
        }

        private Transform GetReflectTarget()
        {
            // With no active missiles this returns owner.reflectTarget directly. Otherwise it uses
            // the directional search, which also falls back to that target.
            if (owner.activeMissiles.Count == 0)
            {
                return owner.reflectTarget;
            }

            return GetClosestActiveMissileOrOwnerInDirection();
        }

        private Transform GetClosestActiveMissileOrOwnerInDirection()
        {
            // A dot product above 0.7 keeps only missiles within about 45 degrees of the nose.
            float DIRECTION_TOLERANCE = 0.7F;
            var missilePos = transform.position;

            // owner.reflectTarget is the default, and its distance is the bar a missile must beat.
            // Example: with the owner's target 30 units away, an active missile 10 units straight
            // ahead wins, while one 10 units behind does not.
            float smallestSqrDist = (missilePos - owner.reflectTarget.position).sqrMagnitude;

            Transform closestMissile = owner.reflectTarget;

            foreach (Transform tf in owner.activeMissiles)
            {
                float sqrDist = (missilePos - tf.position).sqrMagnitude;

                if (sqrDist < smallestSqrDist)
                {
                    if (Vector3.Dot((tf.position - missilePos).normalized, transform.forward) > DIRECTION_TOLERANCE)
                    {
                        closestMissile = tf;
                        smallestSqrDist = sqrDist;
                    }
                }
            }

            return closestMissile;
        }

        public void OnCollisionEnter(Collision collision)
        {
            // Layer 9 contacts are looked up as a Player. A player sliding into junk, while not
            // already in SPECIAL_SKATEBOARD move style, turns the missile into SPECIAL_SKATEBOARD
            // and stops the slide ability.
            if (state == MissileState.JUNKED && collision.gameObject.layer == 9)
            {
                Player player = collision.gameObject.GetComponentInParent<Player>();
                if (player.moveStyle != MoveStyle.SPECIAL_SKATEBOARD && player.ability == player.slideAbility)
                {
                    SetState(MissileState.SPECIAL_SKATEBOARD);
                    player.StopCurrentAbility();
                }
            }
        }

        public void OnTriggerStay(Collider other)
        {
            // A JUNKED missile reacts only to layer 18; the return below ignores every other
            // trigger. A spray-named collider junks it again with an upward bounce from rest.
            // Other layer 18 colliders call Hit with a small push along the parent's forward,
            // which can reflect the missile.
            if (state == MissileState.JUNKED)
            {
                if (other.gameObject.layer == 18)
                {
                    if (other.name.Contains("spray"))
                    {
                        JunkIt(Vector3.zero, true);
                    }
                    else
                    {
                        if (state != MissileState.REFLECTED)
                        {
                            Hit(other.transform.parent.forward * 0.2f, true);
                        }
                    }
                }

                return;
            }

            // The first matching branch wins, in this order: player, owner, layer 18, layer 17,
            // another missile, then world layers. A reflected missile passes through the player
            // and the world and explodes on the owner's colliders, while layer 17 explodes any
            // missile.
            if (other.gameObject.layer == 9)
            {
                if (state != MissileState.REFLECTED)
                {
                    Explode();
                }
            }
            else if (other.transform.IsChildOf(owner.transform))
            {
                if (state == MissileState.REFLECTED)
                {
                    Explode();
                }
            }
            else if (other.gameObject.layer == 18)
            {
                if (other.name.Contains("spray"))
                {
                    JunkIt(Vector3.zero, true);
                }
                else
                {
                    if (state != MissileState.REFLECTED)
                    {
                        Hit(other.transform.parent.forward * 0.2f, true);
                    }
                }
            }
            else if (other.gameObject.layer == 17)
            {
                Explode();
            }
            else if (other.gameObject.layer == 28)
            {

                var otherMissile = other.GetComponent<MissileEnemy>();

                // When a reflected missile strikes an active one, a coin flip either sends the
                // active missile out of control or explodes it.
                if (otherMissile.state == MissileState.REFLECTED && state == MissileState.ACTIVE)
                {
                    if (Random.value > 0.5F)
                    {
                        if (otherMissile.reflectTarget == transform)
                        {
                            otherMissile.reflectTarget = null;
                        }
                        SetState(MissileState.OUT_OF_CONTROL);
                    }
                    else
                    {
                        Explode();
                    }
                }
                else
                {
                    // Any other missile overlap pushes the two apart by about 1 unit per second
                    // along the line between their centres.
                    transform.position += (transform.position - other.transform.position).normalized * Core.dt;
                }
            }
            else if (other.gameObject.layer == 0 || other.gameObject.layer == 21 ||
                     other.gameObject.layer == 13 || GroundDetection.LayerIsNonStable(other.gameObject.layer))
            {
                if (state != MissileState.REFLECTED)
                {
                    Explode();
                }
            }
        }

        public void Explode()
        {
            // Destroy is deferred, so OnDestroy still runs afterwards; it removes the missile from
            // the list again and unsubscribes.
            Destroy(line.gameObject);

            Instantiate(explosionEffect, transform.position, Quaternion.identity);
            owner.activeMissiles.Remove(transform);
            Destroy(gameObject);
        }

        public void OnDestroy()
        {
            // Covers the JUNKED timeout and any other destruction. Unsubscribing keeps
            // Core.OnUpdate from calling into a destroyed object.
            owner.activeMissiles.Remove(transform);
            Core.OnUpdate -= UpdateMissileEnemy;
        }
    }
}
