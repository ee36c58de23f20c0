/*
 * Pooled timed bomb. InitPoolable moves an idle instance into place, activates it, arms the
 * countdown and plays a visible or hidden incoming animation. While enabled it ticks from
 * Core.OnUpdate: it explodes when the countdown reaches zero, then returns to the pool after the
 * explosion particles have finished. The explosion shakes the camera when the player is near, hits
 * and knocks back the player inside the radius, and damages each subscribed enemy that has an
 * EnemyHitResponse inside the radius.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class Explosive : MonoBehaviour, IPoolable
    {
        protected const SfxCollectionID collectionID = SfxCollectionID.CombatSfx;

        [SerializeField] private float countDownDuration = 2f;

        [SerializeField] private float radius = 3f;

        [SerializeField] private int playerDamage = 2;
        [SerializeField] private int enemyDamage = 2;

        [SerializeField] private ParticleSystem explosionParticleSystem;

        [SerializeField] [AudioClipFilter(nameof(collectionID))]
        protected AudioClipID explosionAudioClipID = AudioClipID.NONE;

        private PoolableState state = PoolableState.Pooled;
        private string poolableName;

        private float countDown;
        private Transform tf;
		private AudioSource audioSource;

		public PoolableState State
        {
            get { return state; }
            set { state = value; }
        }

        public string PoolableName
        {
            get { return poolableName; }
            set { poolableName = value; }
        }

        public void InitPoolable(Vector3 position, Quaternion rotation)
        {
            // Calls on an instance that is already active do nothing, so a live bomb is not reset
            // in mid-countdown.
            if (state.Equals(PoolableState.Pooled))
            {
                tf = transform;
                tf.position = position;
                tf.rotation = rotation;

                gameObject.SetActive(true);

                // A duration of 0 plays the hidden animation and explodes on the first tick, since
                // 0 passes the >= 0 check below. A negative duration skips that branch entirely
                // and pools the bomb as soon as its particles are not alive, without exploding.
                countDown = countDownDuration;

                if (countDown > 0)
                {
                    GetComponent<Animator>().Play("incomingMissile");
                }
                else
                {
                    GetComponent<Animator>().Play("incomingMissileHidden");
                }

				audioSource = GetComponent<AudioSource>();

				state = PoolableState.Active;
            }
        }

        private void UpdateExplosive()
        {
            if (state.Equals(PoolableState.Pooled))
            {
                return;
            }

            // Example: a duration of 2 at a dt of 0.016 explodes on about the 125th tick. That
            // leaves the countdown negative, so this branch is skipped from then on.
            if (countDown >= 0)
            {
                countDown -= Core.dt;

                if (countDown <= 0.0f)
                {
                    Explode();
                }
            }

            // Waiting until explosionParticleSystem is no longer alive keeps deactivation from
            // cutting the effect short. On the tick of the explosion, Play has just been called,
            // so the bomb stays active.
            if (countDown <= 0.0f && !explosionParticleSystem.IsAlive())
            {
                Pool();
            }
        }

        private void Pool()
        {
            state = PoolableState.Pooled;
            // Deactivating runs OnDisable, which unsubscribes from Core.OnUpdate, so a pooled bomb
            // costs nothing until InitPoolable activates it again.
            gameObject.SetActive(false);
        }

        private void Explode()
        {
            // 2500 is 50 squared, so the heavy shake reaches the player within 50 units, far
            // beyond the default damage radius of 3.
            if ((WorldHandler.instance.GetCurrentPlayer().tf.position - tf.position).sqrMagnitude < 2500f)
            {
                GameplayCamera.StartScreenShake(ScreenShakeType.HEAVY);
            }

            Vector3 direction = WorldHandler.instance.GetCurrentPlayer().tf.position - tf.position;

            // Comparing squared lengths avoids a square root. The direction runs from the bomb to
            // the player, so the knockback pushes the player away from the blast.
            if (direction.sqrMagnitude < radius * radius)
            {
                WorldHandler.instance.GetCurrentPlayer().GetHit(playerDamage, direction.normalized,
                    KnockbackAbility.KnockbackType.BIG);
            }

            // Null entries are skipped, and enemies without an EnemyHitResponse take no explosion
            // damage.
            for (var i = 0; i < WorldHandler.instance.subscribedEnemies.Count; i++)
            {
                if (WorldHandler.instance.subscribedEnemies[i] != null)
                {
                    EnemyHitResponse enemyHitResponse =
                        WorldHandler.instance.subscribedEnemies[i].GetComponent<EnemyHitResponse>();
                    if (enemyHitResponse != null)
                    {
                        direction = WorldHandler.instance.subscribedEnemies[i].tf.position - tf.position;
                        if (direction.sqrMagnitude < radius * radius)
                        {
                            enemyHitResponse.ManualDamage(EnemyHitResponse.HitType.EXPLOSION, direction.normalized,
                                direction.magnitude, 2f, 3f, enemyDamage);
                        }
                    }
                }
            }

            explosionParticleSystem.Play();
            // Plays through the AudioSource fetched in InitPoolable, so the sound comes from the
            // bomb's position.
            Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, explosionAudioClipID, audioSource);
        }

        private void OnEnable()
        {
            // Tying the subscription to enable and disable matches pooling, which works by
            // activating and deactivating the object.
            Core.OnUpdate += UpdateExplosive;
        }

        private void OnDisable()
        {
            Core.OnUpdate -= UpdateExplosive;
        }
    }
}
