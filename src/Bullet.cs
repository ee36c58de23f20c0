/*
 * A pooled hitscan shot: taking it from the pool casts one ray up to 500 units along its forward
 * direction, hurts a player it hits, spawns impact effects and draws a short tracer. Impact
 * effects come from a small pool owned by each bullet and keyed by prefab name. With a tracer the
 * bullet stays active for 0.2 s while the tracer texture scrolls, then pools itself; without one
 * it is pooled as soon as the hit scan ends.
 */
using UnityEngine;

namespace Reptile
{
    public class Bullet : MonoBehaviour, IPoolable
    {
        [SerializeField] protected int damage = 1;

        [SerializeField] protected LineRenderer tracer;
        [SerializeField] protected LayerMask layerMask;

        [SerializeField] protected GameObject environmentImpactVFXPrefab;
        [SerializeField] protected GameObject playerImpactVFXPrefab;

        [SerializeField] protected bool bigKnockback;

        protected PoolableState state = PoolableState.Pooled;
        protected Vector3 startPos;
        protected Vector3 prevPos;
        protected Transform tf;
        protected PoolableObjectToName playerImpactEffect;
        protected PoolableObjectToName environmentImpactEffect;
        protected string poolableName;
        private float tracerLife;
        private float shotLength;

        protected System.Collections.Generic.List<IPoolable> poolables = new System.Collections.Generic.List<IPoolable>();

        private Vector2 uvOffset = Vector2.zero;

        public PoolableState State
        {
            get => state; 
            set => state = value;
        }

        public string PoolableName 
        {
            get => poolableName; 
            set => poolableName = value;
        }

        public void InitPoolable(Vector3 position, Quaternion rotation)
        {
            // Only a pooled bullet can be fired; calling this on an active one does nothing until
            // it has pooled itself.
            if (state == PoolableState.Pooled)
            {
                gameObject.SetActive(true);

                tf = transform;

                tf.position = position;
                tf.rotation = rotation;
                startPos = prevPos = tf.position;
                // Effect keys are built on the first firing and kept for every later reuse of this
                // bullet.
                if (playerImpactEffect == null)
                {
                    playerImpactEffect = new PoolableObjectToName(playerImpactVFXPrefab, playerImpactVFXPrefab.name);
                }

                if (environmentImpactEffect == null)
                {
                    environmentImpactEffect = new PoolableObjectToName(environmentImpactVFXPrefab, environmentImpactVFXPrefab.name);
                }

                // Set before the hit scan, which pools a bullet without a tracer at once.
                state = PoolableState.Active;
                HitScan();
            }
        }

        private void HitScan()
        {
            RaycastHit hitInfo;
            if (Physics.Raycast(startPos, tf.forward, out hitInfo, 500, layerMask, QueryTriggerInteraction.Ignore))
            {
                if (hitInfo.collider.gameObject.layer == 9)
                {
                    // A hit on layer 9 expects the Player component two parents above the
                    // collider.
                    Player player = hitInfo.collider.transform.parent.parent.GetComponent<Player>();
                    // A player sliding while on the ground takes no hit at all; any other ability
                    // or movement style does.
                    if ((player.ability != player.slideAbility) || player.moveStyle != MoveStyle.ON_GROUND)
                    {
                        IPoolable poolable = GetPoolableFromPoolOrInstantiate(playerImpactEffect);
                        poolable.InitPoolable(hitInfo.point, Quaternion.LookRotation(tf.forward));

                        // Knockback starts as STATIONARY, dancing lowers it to NO_KNOCKBACK, and
                        // bigKnockback overrides both to FAR, even while dancing; the hit
                        // direction points back along the shot.
                        KnockbackAbility.KnockbackType knockbackType = KnockbackAbility.KnockbackType.STATIONARY;
                        if (player.ability == player.danceAbility)
                            knockbackType = KnockbackAbility.KnockbackType.NO_KNOCKBACK;
                        if (bigKnockback)
                            knockbackType = KnockbackAbility.KnockbackType.FAR;
                        player.GetHit(damage, tf.forward * -1, knockbackType);
                    }
                }
                // Checked separately from the player hit: layer 0 and the non-stable ground layers
                // get an environment impact turned to match the surface normal.
                if (hitInfo.collider.gameObject.layer == 0 || GroundDetection.LayerIsNonStable(hitInfo.collider.gameObject.layer))
                {
                    GetPoolableFromPoolOrInstantiate(environmentImpactEffect).InitPoolable(hitInfo.point, Quaternion.LookRotation(Vector3.forward, hitInfo.normal));
                }
            }
            else
            {
                // On a miss the tracer still ends 500 units down the line.
                hitInfo.point = startPos + tf.forward * 500;
            }
            if (tracer != null)
            {
                tracer.SetPosition(0, startPos);
                tracer.SetPosition(1, hitInfo.point);
                shotLength = (hitInfo.point - startPos).magnitude;
                tracerLife = 0.2f;
            }
            else
            {
                Pool();
            }
        }

        private void Update()
        {
            if (tracer != null)
            {
                if (tracerLife > 0)
                {
                    // As tracerLife falls from 0.2 to 0, the offset moves from 1 to
                    // -shotLength/10: for a 30-unit shot it is 1 at first, -1 halfway and -3 at
                    // the end.
                    uvOffset.x = Mathf.Lerp(1, -shotLength / 10, 1 - (tracerLife / 0.2f));
                    tracer.material.SetTextureOffset("_MainTex", uvOffset);
                    tracerLife -= Core.dt;
                    if (tracerLife <= 0)
                    {
                        // Pooling deactivates the object, which also stops Update until the next
                        // InitPoolable.
                        Pool();
                        tracerLife = 0;
                    }
                }
            }
        }

        private void SetLinePos()
        {
            tracer.SetPosition(0, startPos);
            tracer.SetPosition(1, tf.position);
        }

        private void Pool()
        {
            state = PoolableState.Pooled;
            gameObject.SetActive(false);

        }

        protected IPoolable GetPoolableFromPoolOrInstantiate(PoolableObjectToName poolableObject)
        {
            IPoolable poolable = null;
            for (int i = 0; i < poolables.Count; i++)
            {
                // Reuses the first pooled effect with the same name; otherwise it instantiates the
                // prefab, tags it with that name and keeps it in this bullet's own list.
                if (poolables[i].PoolableName == poolableObject.name && poolables[i].State == PoolableState.Pooled)
                {
                    poolable = poolables[i];
                    return poolable;
                }
            }

            if (poolable == null)
            {
                poolable = Instantiate(poolableObject.obj).GetComponent<IPoolable>();
                poolable.PoolableName = poolableObject.name;
                poolables.Add(poolable);
            }

            return poolable;
        }
    }
}
