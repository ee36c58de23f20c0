/*
 * Runs a pooled mine that flies to the first surface along its forward axis, lands there and
 * blinks while it waits. It arms when the player comes near, then explodes and returns to the pool
 * once its particles finish. InitPoolable finds the landing point, SetState applies each state's
 * entry effects, and UpdateExplosive moves the mine through the MOVING, WAITING, DELAYEDTRIGGER
 * and EXPLODED states. UpdateExplosive is subscribed in OnEnable and removed in OnDisable, so when
 * Pool deactivates the object the updates stop. Every distance check is a multiple of
 * distanceFromPlayer.
 */
using UnityEngine;

namespace Reptile
{
    public class ProximityMine : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// Read by the pool lookup, which reuses an instance only while its state is Pooled.
        /// </summary>
        public PoolableState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public string PoolableName
        {
            get
            {
                return poolableName;
            }
            set
            {
                poolableName = value;
            }
        }

        public void InitPoolable(Vector3 position, Quaternion rotation)
        {
            // Only a pooled mine can be launched again.
            if (state != PoolableState.Pooled)
            {
                return;
            }
            tf = transform;
            tf.position = position;
            tf.rotation = rotation;
            startPos = tf.position;
            gameObject.SetActive(true);
            remainingLife = lifeTime;
            delayedTrigger = false;
            exploded = false;
            player = WorldHandler.instance.GetCurrentPlayer();
            audioSource = GetComponent<AudioSource>();
            state = PoolableState.Active;
            proximityRenderer.enabled = false;
            audioManager = Core.Instance.AudioManager;
            // The landing point is the first surface within 100 units along the launch direction,
            // and dist then sets how long the flight lasts.
            if (Physics.Raycast(tf.position, tf.forward, out RaycastHit raycastHit, 100f, layerMask, QueryTriggerInteraction.Ignore))
            {
                targetPos = raycastHit.point;
                targetUp = raycastHit.normal;
                dist = Vector3.Distance(targetPos, startPos);
            }
            else
            {
                Pool();
            }
            SetState(MineState.MOVING);
        }

        /// <summary>
        /// Overrides the landing point. dist is measured from startPos, so this call needs
        /// InitPoolable to have set startPos first.
        /// </summary>
        public void SetTargetPos(Vector3 targetPosition, Vector3 targetNormal)
        {
            targetPos = targetPosition;
            targetUp = targetNormal;
            dist = Vector3.Distance(targetPos, startPos);
        }

        private void SetState(MineState targetState)
        {
            stateTime = 0f;
            mineState = targetState;
            switch (mineState)
            {
                case MineState.MOVING:
                    proximityRenderer.enabled = false;
                    mainVisual.SetActive(true);
                    return;
                case MineState.WAITING:
                    proximityRenderer.enabled = true;
                    mainVisual.SetActive(true);
                    // Snapping here replaces wherever the eased flight ended on its last frame,
                    // and it aligns the mine's up axis with the surface normal.
                    tf.position = targetPos;
                    tf.up = targetUp;
                    return;
                case MineState.DELAYEDTRIGGER:
                    proximityRenderer.enabled = true;
                    mainVisual.SetActive(true);
                    return;
                case MineState.EXPLODED:
                    // Explode runs once on entry, so damage and screen shake use the player's
                    // distance at that moment.
                    Explode();
                    proximityRenderer.enabled = false;
                    mainVisual.SetActive(false);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Sine ease-in from start to end. A value of 0 gives start, 1 gives end, and 0.5 gives
        /// start plus about 0.29 of the difference, so the motion begins slowly and speeds up.
        /// </summary>
        public static Vector3 EaseInSine(Vector3 start, Vector3 end, float value)
        {
            end -= start;
            return -end * Mathf.Cos(value * 1.5707964f) + end + start;
        }

        private void UpdateExplosive()
        {
            if (state != PoolableState.Pooled)
            {
                stateTime += Core.dt;
                switch (mineState)
                {
                    case MineState.MOVING:
                        {
                            prevPos = tf.position;
                            // The flight lasts dist divided by speed seconds, so 20 units at speed
                            // 10 takes 2 seconds. Horizontal motion is linear while height follows
                            // the ease-in, which bends the path into a curve.
                            Vector3 linearPosition = Vector3.Lerp(startPos, targetPos, stateTime / (dist / speed));
                            Vector3 easedPosition = EaseInSine(startPos, targetPos, stateTime / (dist / speed));
                            tf.position = new Vector3(linearPosition.x, easedPosition.y, linearPosition.z);
                            // Up points back along the path just travelled, so the mine's
                            // underside leads the flight.
                            tf.up = (prevPos - tf.position).normalized;
                            if (stateTime > dist / speed)
                            {
                                SetState(MineState.WAITING);
                                return;
                            }
                            break;
                        }
                    case MineState.WAITING:
                        {
                            // The proximity ring grows from zero to four times unit scale over the
                            // first half second.
                            proximityRenderer.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 4f, stateTime * 2f);
                            bool wasLit = proximityRenderer.enabled;
                            // The light blinks on a 0.5 second cycle and is lit for the first 0.35
                            // seconds; the sound plays only on the frame the light turns on.
                            bool lit = stateTime % 0.5f < 0.35f;
                            proximityRenderer.enabled = lit;
                            if (audioSource && lit && wasLit != lit)
                            {
                                audioManager.PlaySfxGameplay(proximitySound, audioSource, 0f);
                            }
                            // Within three times the radius the mine arms. Within the radius
                            // itself, the second check also fires in the same frame and overrides
                            // the first, so the mine explodes at once.
                            if (Vector3.Distance(tf.position, player.tf.position) < distanceFromPlayer * 3f)
                            {
                                SetState(MineState.DELAYEDTRIGGER);
                            }
                            if (Vector3.Distance(tf.position, player.tf.position) < distanceFromPlayer)
                            {
                                SetState(MineState.EXPLODED);
                            }
                            // A mine left waiting for more than 10 seconds is pooled only when it
                            // is off screen. A state change earlier in this frame resets
                            // stateTime, so the mine cannot also be pooled in that frame.
                            if (stateTime > 10f && !WorldHandler.instance.IsReallyInScreen(tf.position))
                            {
                                Pool();
                                return;
                            }
                            break;
                        }
                    case MineState.DELAYEDTRIGGER:
                        {
                            bool wasLit = proximityRenderer.enabled;
                            // Armed blinking is faster, on a 0.15 second cycle lit for half of it.
                            // Player distance is no longer checked in this state, so moving away
                            // does not disarm the mine.
                            bool lit = stateTime % 0.15f < 0.075f;
                            proximityRenderer.enabled = lit;
                            if (audioSource && lit && wasLit != lit)
                            {
                                audioManager.PlaySfxGameplay(proximitySound, audioSource, 0f);
                            }
                            // Here lifeTime is the delay from arming to the explosion, 10 seconds
                            // by default.
                            if (stateTime > lifeTime)
                            {
                                SetState(MineState.EXPLODED);
                                return;
                            }
                            break;
                        }
                    case MineState.EXPLODED:
                        // The mine stays active but invisible until the explosion particles
                        // finish, and then it returns to the pool.
                        if (!explosionParticleSystem.IsAlive())
                        {
                            Pool();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deactivating the object fires OnDisable, which unsubscribes UpdateExplosive.
        /// </summary>
        private void Pool()
        {
            state = PoolableState.Pooled;
            gameObject.SetActive(false);
        }

        private void Explode()
        {
            explosionParticleSystem.Play();
            exploded = true;
            if (audioSource != null)
            {
                audioManager.PlaySfxGameplay(explosionSound.collectionId, explosionSound.audioClipId, audioSource, 0f);
            }
            float playerDistance = Vector3.Distance(tf.position, player.tf.position);
            // Screen shake reaches twice the radius and damage only reaches the radius itself; the
            // knockback points from the mine toward the player.
            if (playerDistance < distanceFromPlayer * 2f)
            {
                GameplayCamera.StartScreenShake(ScreenShakeType.HEAVY, 0.3f, false);
            }
            if (playerDistance < distanceFromPlayer)
            {
                player.GetHit(playerDamage, (player.tf.position - tf.position).normalized, KnockbackAbility.KnockbackType.BIG);
            }
        }

        private void OnEnable()
        {
            Core.OnUpdate += UpdateExplosive;
        }

        private void OnDisable()
        {
            Core.OnUpdate -= UpdateExplosive;
        }

        /// <summary>
        /// Base radius for all checks: explode and damage at 1x, shake at 2x, arm at 3x.
        /// </summary>
        [SerializeField]
        private float distanceFromPlayer;

        [SerializeField]
        private int playerDamage;

        [SerializeField]
        private float lifeTime = 10f;

        [SerializeField]
        private ParticleSystem explosionParticleSystem;

        [SerializeField]
        private MeshRenderer proximityRenderer;

        [SerializeField]
        private GameObject mainVisual;

        [SerializeField]
        private float speed = 10f;

        [SerializeField]
        private LayerMask layerMask;

        [SerializeField]
        private SfxClip explosionSound;

        [SerializeField]
        private SfxClip proximitySound;

        private string poolableName;

        private float countDown;

        private bool exploded;

        private Transform tf;

        /// <summary>
        /// Starts as Pooled so that the first InitPoolable call passes its guard.
        /// </summary>
        private PoolableState state = PoolableState.Pooled;

        private AudioSource audioSource;

        private Player player;

        private Vector3 prevPos = Vector3.zero;

        private float remainingLife;

        private bool delayedTrigger;

        private ProximityMine.MineState mineState;

        private AudioManager audioManager;

        private Vector3 targetPos;

        private Vector3 targetUp;

        private Vector3 startPos;

        private float dist;

        private float stateTime;

        public enum MineState
        {
            MOVING,
            WAITING,
            DELAYEDTRIGGER,
            EXPLODED
        }
    }
}
