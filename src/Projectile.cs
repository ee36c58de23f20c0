/*
 * Moves a pooled projectile straight along its forward axis every frame and hit-tests the distance
 * it covered with a raycast. Depending on what it hits, it damages the player once, breaks
 * breakable objects, sticks into level geometry, or, after being deflected, hits the bosses. A
 * deflection happens in OnTriggerEnter when the player touches it during a trick: its heading
 * reverses and the raycast switches to the rebound layer mask. InitPoolable resets the per-flight
 * flags and subscribes UpdateProjectile, and Pool removes that subscription and returns the object
 * to the pool.
 */
using UnityEngine;

namespace Reptile
{
    public class Projectile : Bullet, IPoolable
    {
        public void InitPoolable(Vector3 position, Quaternion rotation)
        {
            // Only a pooled instance is reinitialized, so a second call on a live projectile
            // cannot subscribe UpdateProjectile twice.
            if (state != PoolableState.Pooled)
            {
                return;
            }
            gameObject.SetActive(true);
            tf = transform;
            tf.position = position;
            tf.rotation = rotation;
            startPos = prevPos = tf.position;
            player = WorldHandler.instance.GetCurrentPlayer();
            rebound = false;
            state = PoolableState.Active;
            stuck = false;
            hitPlayer = false;
            trail.SetActive(true);
            // Clearing each trail stops it from drawing a streak from where the instance was last
            // pooled to its new start.
            if (trailsRenderers == null)
            {
                trailsRenderers = GetComponentsInChildren<TrailRenderer>(true);
            }
            if (trailsRenderers != null)
            {
                for (int i = 0; i < trailsRenderers.Length; i++)
                {
                    trailsRenderers[i].Clear();
                }
            }
            Core.OnUpdate += UpdateProjectile;
            // The effect wrappers are built once and use the prefab names, which become the pool
            // keys for GetPoolableFromPoolOrInstantiate.
            if (playerImpactEffect == null)
            {
                playerImpactEffect = new PoolableObjectToName(playerImpactVFXPrefab, playerImpactVFXPrefab.name);
            }
            if (environmentImpactEffect == null)
            {
                environmentImpactEffect = new PoolableObjectToName(environmentImpactVFXPrefab, environmentImpactVFXPrefab.name);
            }
            if (bossImpactEffect == null)
            {
                bossImpactEffect = new PoolableObjectToName(bossImpactVFXPrefab, bossImpactVFXPrefab.name);
            }
            if (reboundEffect == null)
            {
                reboundEffect = new PoolableObjectToName(reboundVFXPrefab, reboundVFXPrefab.name);
            }
        }

        internal static void StopLoopingAudioSource(AudioSource audioSource)
        {
            if (audioSource)
            {
                Core.Instance.AudioManager.StopLoopingSfx(audioSource);
            }
        }

        private void UpdateProjectile()
        {
            if (state != PoolableState.Pooled)
            {
                // prevPos is recorded before the move so that HitScan can sweep exactly the
                // distance covered this frame.
                prevPos = tf.position;
                if (!stuck)
                {
                    // During player hitpause the projectile freezes in place and its fly-by loop
                    // is stopped.
                    if (!player.IsInHitpause())
                    {
                        if (loopingAudioSource && !loopingAudioSource.isPlaying)
                        {
                            Core.Instance.AudioManager.PlaySfxGameplayLooping(flyByLoopSound, loopingAudioSource, 0f, 0f);
                        }
                        tf.position += tf.forward * speed * Core.dt;
                        HitScan();
                        return;
                    }
                    StopLoopingAudioSource(loopingAudioSource);
                    return;
                }
                StopLoopingAudioSource(loopingAudioSource);
                // A stuck projectile stays where it is until it leaves the screen, and then it
                // returns to the pool.
                if (!WorldHandler.instance.IsReallyInScreen(tf.position))
                {
                    Pool();
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // A deflection needs the trigger on layer 18 while the player is in a ground or air
            // trick. It can happen only once per flight, and never after the projectile has stuck
            // or hit the player.
            if (other.gameObject.layer == 18 && !rebound && !stuck && !hitPlayer && (player.ability == player.groundTrickAbility || player.ability == player.airTrickAbility))
            {
                // The rebound effect spawns halfway between the projectile and a point one unit
                // above the player's position.
                GetPoolableFromPoolOrInstantiate(reboundEffect).InitPoolable(Vector3.Lerp(transform.position, player.tf.position + Vector3.up, 0.5f), Quaternion.LookRotation(tf.forward));
                player.StartHitpause(0.3f);
                tf.forward = -tf.forward;
                rebound = true;
                if (oneShotAudioSource != null)
                {
                    Core.Instance.AudioManager.PlaySfxGameplay(reboundSound.collectionId, reboundSound.audioClipId, oneShotAudioSource, 0f);
                }
            }
        }

        private void HitScan()
        {
            // The ray length equals this frame's travel, speed times Core.dt, so the sweep from
            // prevPos covers the whole move. After a rebound the rebound layer mask is used.
            if (Physics.Raycast(prevPos, tf.forward, out RaycastHit raycastHit, speed * Core.dt, rebound ? layerMaskRebound : layerMask, QueryTriggerInteraction.Ignore))
            {
                if (raycastHit.collider.gameObject.layer == 17 && rebound)
                {
                    DJBoss componentInParent = raycastHit.collider.transform.GetComponentInParent<DJBoss>();
                    if (componentInParent != null)
                    {
                        GetPoolableFromPoolOrInstantiate(bossImpactEffect).InitPoolable(raycastHit.point, Quaternion.LookRotation(tf.forward));
                        componentInParent.HitByVinyl();
                        Pool();
                    }
                    DJBossJumper componentInParent2 = raycastHit.collider.transform.GetComponentInParent<DJBossJumper>();
                    if (componentInParent2 != null)
                    {
                        GetPoolableFromPoolOrInstantiate(bossImpactEffect).InitPoolable(raycastHit.point, Quaternion.LookRotation(tf.forward));
                        componentInParent2.HitByVinyl();
                        Pool();
                    }
                }
                if (raycastHit.collider.gameObject.layer == 9 && !hitPlayer)
                {
                    // The Player component is read from the collider's grandparent, and the
                    // knockback direction is the reverse of the flight direction. hitPlayer stops
                    // the same shot from damaging the player twice while it keeps flying.
                    Player componentInParent3 = raycastHit.collider.transform.parent.parent.GetComponent<Player>();
                    GetPoolableFromPoolOrInstantiate(playerImpactEffect).InitPoolable(raycastHit.point, Quaternion.LookRotation(tf.forward));
                    componentInParent3.GetHit(damage, tf.forward * -1f, KnockbackAbility.KnockbackType.FAR);
                    hitPlayer = true;
                }
                if (raycastHit.collider.gameObject.layer == 0 || GroundDetection.LayerIsNonStable(raycastHit.collider.gameObject.layer))
                {
                    // A breakable object is broken, and the projectile keeps flying instead of
                    // sticking.
                    if (raycastHit.collider.gameObject.GetComponent<BreakableObject>() != null)
                    {
                        raycastHit.collider.gameObject.GetComponent<BreakableObject>().Break(false);
                        return;
                    }
                    tf.position = raycastHit.point;
                    stuck = true;
                    trail.SetActive(false);
                    // The environment effect is rotated so that its up axis follows the surface
                    // normal as closely as possible.
                    GetPoolableFromPoolOrInstantiate(environmentImpactEffect).InitPoolable(raycastHit.point, Quaternion.LookRotation(Vector3.forward, raycastHit.normal));
                    StopLoopingAudioSource(loopingAudioSource);
                    return;
                }
            }
            else if ((prevPos - WorldHandler.instance.CurrentCameraPosition).sqrMagnitude >= 250000f)
            {
                // When nothing is hit, the projectile is pooled once prevPos is 500 units or more
                // from the camera, because 250000 is compared with a squared distance.
                Pool();
            }
        }

        public void OnDisable()
        {
            StopLoopingAudioSource(loopingAudioSource);
        }

        /// <summary>
        /// Setting Pooled lets InitPoolable and the instantiator reuse this instance, and
        /// unsubscribing stops the per-frame update.
        /// </summary>
        private void Pool()
        {
            StopLoopingAudioSource(loopingAudioSource);
            state = PoolableState.Pooled;
            gameObject.SetActive(false);
            Core.OnUpdate -= UpdateProjectile;
        }

        /// <summary>
        /// Mask used by HitScan once the projectile has been deflected.
        /// </summary>
        [SerializeField]
        private LayerMask layerMaskRebound;

        [SerializeField]
        private GameObject trail;

        /// <summary>
        /// Travel speed in units per second, which also sets the length of each frame's raycast.
        /// </summary>
        [SerializeField]
        private float speed = 10f;

        [SerializeField]
        protected GameObject bossImpactVFXPrefab;

        [SerializeField]
        protected GameObject reboundVFXPrefab;

        [SerializeField]
        protected SfxClip reboundSound;

        [SerializeField]
        protected SfxClip flyByLoopSound;

        [SerializeField]
        protected AudioSource oneShotAudioSource;

        [SerializeField]
        protected AudioSource loopingAudioSource;

        private PoolableObjectToName bossImpactEffect;

        private PoolableObjectToName reboundEffect;

        private const float maxFlyDistance = 250000f;

        private TrailRenderer[] trailsRenderers;

        private bool stuck;

        private bool hitPlayer;

        private bool rebound;

        private Player player;
    }
}
