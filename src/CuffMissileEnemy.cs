/*
 * Drives a pooled homing cuff missile fired by a CuffMissileLauncher and draws the chain that
 * trails from a launcher origin to it. Init links the missile to its owner, the current player and
 * the chain origin. UpdateMissileEnemy, on Core.OnUpdate, then runs a timed state machine: homing,
 * unguided, deployed drop, attached to the player and returning. UpdateChain, on
 * Core.OnLateUpdate, rebuilds the chain points from the distance moved since prePos and feeds them
 * to a LineRenderer. Trigger contacts choose between attaching and returning, and Delete unlinks
 * the missile from its owner, the static totalCuffs count and the chain update before pooling it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Reptile
{
    public class CuffMissileEnemy : MonoBehaviour, IPoolable
    {
        float maxActiveSpeed = 15f;
        float activeRotateSpeed = 140f;
        float returnSpeed = 60f;
        float returnRotateSpeed = 560f;
        float deployedSpeed = 20f;
        float deployedRotateSpeed = 140f;
        float deploymentDistance = 3f;
        float deployDuration = 0.5f;
        float linePointInterval = 0.4f;
        /// <summary>
        /// Chain points from origin to missile: slot 0 is the chain origin and slot
        /// currentLastIndex is the missile, so at most 200 points are drawn.
        /// </summary>
        Vector3[] chainPointArray = new Vector3[200];
        /// <summary>
        /// Only activates and places the object and marks it Active; Init must still run before it
        /// can fly. ResetState reads transform.position into prePos, so the position set here
        /// should come first.
        /// </summary>
        public void InitPoolable(Vector3 position, Quaternion rotation)
        {
            base.gameObject.SetActive(true);
            base.transform.position = position;
            base.transform.rotation = rotation;
            this.poolableState = PoolableState.Active;
        }

        /// <summary>
        /// Can run many times on one pooled instance. The one-time setup is guarded by a flag. The
        /// chain handler is added on every call and removed again by Delete, so each Init should be
        /// paired with a Delete.
        /// </summary>
        public void Init(CuffMissileLauncher setOwner, Transform chainOrigin)
        {
            if (!this.completedInternalOneTimeInit)
            {
                this.InternalOneTimeInit();
            }
            // Each Init raises totalCuffs once, and partOfTotalCuffs makes sure Delete or
            // OnDestroy lowers it only once.
            CuffMissileEnemy.totalCuffs++;
            this.partOfTotalCuffs = true;
            this.owner = setOwner;
            this.player = WorldHandler.instance.GetCurrentPlayer();
            this.chainOriginTf = chainOrigin;
            this.ResetState();
            Core.OnLateUpdate += this.UpdateChain;
        }
        /// <summary>
        /// UpdateMissileEnemy is subscribed here, once per instance, and is only removed in
        /// OnDestroy. Pooled missiles keep getting the callback and rely on its Pooled check to do
        /// nothing.
        /// </summary>
        private void InternalOneTimeInit()
        {
            this.rBody = base.GetComponent<Rigidbody>();
            // The LineRenderer is a separate instantiated object, not a child, so it is not hidden
            // along with the missile when the missile is pooled; Delete empties its points
            // instead.
            this.line = UnityEngine.Object.Instantiate<GameObject>(this.linePrefab).GetComponent<LineRenderer>();
            this.canisterDeploySmoke = new PoolableObjectToName(this.canisterDeploySmokePrefab, this.canisterDeploySmokePrefab.name);
            this.hitbox = base.GetComponent<BoxCollider>();
            Core.OnUpdate += this.UpdateMissileEnemy;
            this.completedInternalOneTimeInit = true;
        }
        private void ResetState()
        {
            // Restarts the chain with just one point at the origin; UpdateChain grows it again as
            // the missile moves.
            this.chainPointArray[0] = this.chainOriginTf.position;
            this.currentLastIndex = 0;
            this.prePos = base.transform.position;
            this.SetNewTargetOffset();
            this.SetState(CuffMissileEnemy.CuffMissileState.ACTIVE);
        }
        public virtual void ReturnToPool()
        {
            base.gameObject.SetActive(false);
            this.poolableState = PoolableState.Pooled;
        }
        /// <summary>
        /// Runs every frame. Each state uses stateTimer as its clock, and a state ends either by
        /// SetState, which zeroes stateTimer, or by Delete. Timeouts: ACTIVE 3 s then UNGUIDED,
        /// UNGUIDED 2 s then RETURNING, DEPLOYED 2 s then RETURNING, RETURNING 2 s then Delete.
        /// </summary>
        private void UpdateMissileEnemy()
        {
            if (this.poolableState == PoolableState.Pooled)
            {
                return;
            }
            // A destroyed launcher ends the missile at once; later code such as SetState reads
            // owner.activeMissiles.
            if (this.owner == null)
            {
                this.Delete();
                return;
            }
            this.stateTimer += Core.dt;
            this.newTargetOffsetTimer += Core.dt;
            // Uses targetPos from the previous frame, because the states below only update it
            // after this point. It serves only the facing test in the deploy check.
            Vector3 toTarget = this.targetPos - base.transform.position;
            toTarget = toTarget.normalized;
            // UpdateChain, which runs on the late update, measures movement against this position
            // to decide when to lay a new chain point.
            this.prePos = base.transform.position;
            switch (this.state)
            {
                case CuffMissileEnemy.CuffMissileState.ACTIVE:
                    // Turning speed starts at 0 from SetState and grows by 200 degrees per second
                    // each second, up to 140. It reaches the cap after 0.7 s, so early flight is
                    // nearly straight.
                    this.rotSpeed = Mathf.Min(this.rotSpeed + 200f * Core.dt, this.activeRotateSpeed);
                    this.targetPos = this.player.capsuleCenter;
                    // The aim offset fades at 0.25 per second. With intervals of 1.2 to 3 s, it
                    // has decayed to between 0.7 and 0.25 by the time SetNewTargetOffset resets it
                    // to 1.
                    this.targetOffsetFactor = Mathf.Clamp01(this.targetOffsetFactor - Core.dt * 0.25f);
                    if (this.newTargetOffsetTimer > this.targetOffsetInterval)
                    {
                        this.SetNewTargetOffset();
                    }
                    this.MoveToTarget();
                    // Deploying needs more than 0.5 s in a row within 3 units of the target while
                    // mostly facing it, with a dot product above 0.2. Any frame that fails the
                    // test resets deployTimer to zero.
                    if (Vector3.Distance(base.transform.position, this.targetPos) < this.deploymentDistance && Vector3.Dot(toTarget, base.transform.forward) > 0.2f)
                    {
                        this.deployTimer += Core.dt;
                        if (this.deployTimer > this.deployDuration)
                        {
                            this.SetState(CuffMissileEnemy.CuffMissileState.DEPLOYED);
                        }
                    }
                    else
                    {
                        this.deployTimer = 0f;
                    }
                    if (this.stateTimer > 3f)
                    {
                        this.SetState(CuffMissileEnemy.CuffMissileState.UNGUIDED);
						break;
                    }
                    return;
                case CuffMissileEnemy.CuffMissileState.UNGUIDED:
                    // The Lerp factor is stateTimer itself, so rotSpeed moves from 0 toward 70 and
                    // equals exactly 70 once the state is 1 s old.
                    this.rotSpeed = Mathf.Lerp(this.rotSpeed, this.activeRotateSpeed / 2f, this.stateTimer);
                    this.targetPos = this.player.capsuleCenter;
                    this.targetOffsetFactor = Mathf.Clamp01(this.targetOffsetFactor - Core.dt * 0.25f);
                    if (this.newTargetOffsetTimer > this.targetOffsetInterval)
                    {
                        this.SetNewTargetOffset();
                    }
                    this.MoveToTarget();
                    if (Vector3.Distance(base.transform.position, this.targetPos) < this.deploymentDistance && Vector3.Dot(toTarget, base.transform.forward) > 0.2f)
                    {
                        this.deployTimer += Core.dt;
                        if (this.deployTimer > this.deployDuration)
                        {
                            this.SetState(CuffMissileEnemy.CuffMissileState.DEPLOYED);
                        }
                    }
                    else
                    {
                        this.deployTimer = 0f;
                    }
                    if (this.stateTimer > 2f)
                    {
                        this.SetState(CuffMissileEnemy.CuffMissileState.RETURNING);
                        break;
                    }
                    return;
                case CuffMissileEnemy.CuffMissileState.RETURNING:
                    // For the first 0.05 s the missile holds the origin-facing rotation that
                    // SetState snapped it to. After that, turning speed rises from 560 to 1120
                    // degrees per second over the next second.
                    if (this.stateTimer > 0.05f)
                    {
                        this.rotSpeed = Mathf.Lerp(this.returnRotateSpeed, this.returnRotateSpeed * 2f, this.stateTimer - 0.05f);
                        this.targetPos = this.chainOriginTf.position;
                        // Speed carries over from the previous state: 15 from flight and 0 from
                        // DEPLOYED. Gaining 100 per second, a deployed missile reaches the 60 cap
                        // after 0.6 s.
                        this.speed += 100f * Core.dt;
                        if (this.speed > this.returnSpeed)
                        {
                            this.speed = this.returnSpeed;
                        }
                        this.MoveToTarget();
                    }
                    // The missile is deleted after 2 s whether or not it reached the origin; an
                    // earlier touch on the owner's colliders deletes it sooner in OnTriggerStay.
                    if (this.stateTimer > 2f)
                    {
                        this.Delete();
                        break;
                    }
                    return;
                case CuffMissileEnemy.CuffMissileState.DEPLOYED:
                    // The missile hangs still for 0.05 s. On the first frame after that it gets a
                    // forward velocity of 20 without moving, and Drop moves it from the next frame
                    // on.
                    if (this.stateTimer < 0.05f)
                    {
                        this.dropVelocity = Vector3.zero;
                    }
                    else if (this.dropVelocity == Vector3.zero)
                    {
                        this.dropVelocity = base.transform.forward * this.deployedSpeed;
                    }
                    else
                    {
                        this.Drop();
                    }
                    if (this.stateTimer > 2f)
                    {
                        this.SetState(CuffMissileEnemy.CuffMissileState.RETURNING);
                    }
                    this.targetPos = this.player.capsuleCenter;
                    return;
                case CuffMissileEnemy.CuffMissileState.ATTACHED:
                    // Follows the player's attach point every frame. If that transform is
                    // destroyed, Unity's null check sends the missile home with child 0 hidden.
                    if (this.attachedTransform != null)
                    {
                        base.transform.position = this.attachedTransform.position;
                    }

                    if (this.attachedTransform == null)
                    {
                        SetState(CuffMissileEnemy.CuffMissileState.RETURNING);
                        base.transform.GetChild(0).gameObject.SetActive(false);
                    }
                    break;
            }
        }
        /// <summary>
        /// Chain points are spread from the origin by distance travelled. A point is added each
        /// time the missile covers more than linePointInterval (0.4), and points are thinned when
        /// the straight origin-to-missile length no longer needs them. Every inner point then eases
        /// toward its slot on the straight line, so the chain slowly pulls taut.
        /// </summary>
        private void UpdateChain()
        {
            if (transform == null)
            {
                return;
            }
            float movedDistance = (transform.position - this.prePos).magnitude;
            this.linePointDist += movedDistance;
            if (this.linePointDist > this.linePointInterval)
            {
                this.linePointDist = 0f;
                // When the array is full, with currentLastIndex at 199, a middle point is merged
                // away first so the new end point fits.
                if (this.currentLastIndex == this.chainPointArray.Length - 1)
                {
                    this.RemovePosition(true);
                }
                this.AddPositionAtEnd(transform.position);
            }
            Vector3 originToMissile = transform.position - this.chainOriginTf.position;
            float chainLength = originToMissile.magnitude;
            Vector3 chainDir = originToMissile.normalized;
            // Example: a chain 2 units long with currentLastIndex 9 gives a spacing of 0.2. That
            // is below 0.4, so one point is removed and the spacing becomes 2/9, about 0.22; only
            // one point goes per frame.
            float evenSpacing = chainLength / (float)(this.currentLastIndex + 1);
            if (evenSpacing < this.linePointInterval && this.currentLastIndex > 0)
            {
                this.RemovePosition(false);
                evenSpacing = chainLength / (float)(this.currentLastIndex + 1);
            }
            // The easing rate toward the straight line is 1% per frame in flight, 10% while
            // attached, and 30% while returning or when the array is full, so the chain snaps
            // straight fastest as it is reeled in.
            float blend = 0.01f;
            if (this.state == CuffMissileEnemy.CuffMissileState.ATTACHED)
            {
                blend = 0.1f;
            }
            if (this.state == CuffMissileEnemy.CuffMissileState.RETURNING || this.currentLastIndex >= this.chainPointArray.Length - 1)
            {
                blend = 0.3f;
            }
            // totalDist adds up the segments between points 1 and currentLastIndex-1 after easing;
            // UpdateUVs turns it into a texture scroll.
            this.totalDist = 0f;
            for (int i = 0; i < this.currentLastIndex; i++)
            {
                Vector3 straightPoint = this.chainOriginTf.position + evenSpacing * (float)i * chainDir;
                this.chainPointArray[i] = Vector3.Lerp(this.chainPointArray[i], straightPoint, blend);
                if (i > 0)
                {
					this.totalDist += Vector3.Distance(this.chainPointArray[i], this.chainPointArray[i - 1]);
                }
            }
            // The ends are pinned after easing, so the drawn chain always starts exactly at the
            // origin and ends at the missile.
            this.chainPointArray[this.currentLastIndex] = transform.position;
            this.line.positionCount = this.currentLastIndex + 1;
            this.chainPointArray[0] = this.chainOriginTf.position;
            for (int j = 0; j < this.currentLastIndex + 1; j++)
            {
				this.line.SetPosition(j, this.chainPointArray[j]);
            }
            this.UpdateUVs();
        }
        /// <summary>
        /// Callers must leave room in the array; UpdateChain removes a point first when the last
        /// slot is in use.
        /// </summary>
        private void AddPositionAtEnd(Vector3 position)
        {
            this.chainPointArray[this.currentLastIndex + 1] = position;
            this.currentLastIndex++;
        }
        private void RemovePosition(bool straighten)
        {
            // Picks the middle index, clamped to at least 1; for example, currentLastIndex 199
            // gives 100. Callers only call this when currentLastIndex is above 0, so middleIndex - 1 is
            // never negative.
            int middleIndex = Mathf.Clamp((this.currentLastIndex + 1) / 2, 1, this.currentLastIndex);
            // When straighten is set, the neighbours on each side of middleIndex are moved halfway
            // toward it, to soften the bend left by the removal. The missile-end point is never
            // one of them.
            if (straighten)
            {
                if (middleIndex > 0)
                {
                    this.chainPointArray[middleIndex - 1] = Vector3.Lerp(this.chainPointArray[middleIndex - 1], this.chainPointArray[middleIndex], 0.5f);
                }
                if (middleIndex < this.currentLastIndex - 1)
                {
                    this.chainPointArray[middleIndex + 1] = Vector3.Lerp(this.chainPointArray[middleIndex + 1], this.chainPointArray[middleIndex], 0.5f);
                }
            }
            // Shifts later points down one slot, dropping the point at middleIndex - 1. The stale last
            // slot is overwritten with the missile position by UpdateChain in the same frame.
            for (int i = middleIndex; i < this.currentLastIndex; i++)
            {
				this.chainPointArray[i - 1] = this.chainPointArray[i];
            }
            this.currentLastIndex--;
        }
        /// <summary>
        /// Scrolls the main texture by minus totalDist times its x scale. For example, a scale of 2
        /// and a totalDist of 3 give an offset of -6, so the pattern shifts as the chain lengthens
        /// or shortens.
        /// </summary>
        private void UpdateUVs()
        {
            this.line.material.SetTextureOffset("_MainTex", new Vector2(-(this.totalDist * this.line.material.GetTextureScale("_MainTex").x), 0f));
        }
        /// <summary>
        /// Picks a random point within 2.7 units and flips it into the upper half, so y is never
        /// negative. It then flattens y by a quarter and chooses when the next pick happens,
        /// between 1.2 and 3 s from now.
        /// </summary>
        private void SetNewTargetOffset()
        {
            this.targetOffsetFactor = 1f;
            this.targetOffset = UnityEngine.Random.insideUnitSphere * 2.7f;
            if (this.targetOffset.y < 0f)
            {
                this.targetOffset *= -1f;
            }
            this.targetOffset.y *= 0.75f;
            this.newTargetOffsetTimer = 0f;
            this.targetOffsetInterval = UnityEngine.Random.Range(1.2f, 3f);
        }
        /// <summary>
        /// Above a speed of 1, the velocity loses 3 units per second each second along its
        /// direction. gravitySpeed builds by 6 per second up to 10 and is added downward each
        /// frame, so the fall speeds up more over time; after 1 s the downward pull is 6 per
        /// second. The missile turns toward its travel direction at rotSpeed.
        /// </summary>
        public void Drop()
        {
            if ((double)this.dropVelocity.sqrMagnitude > 1.0)
            {
                this.dropVelocity -= this.dropVelocity.normalized * 3f * Core.dt;
            }
            this.gravitySpeed = Mathf.Min(this.gravitySpeed + 6f * Core.dt, 10f);
            this.dropVelocity += Vector3.down * this.gravitySpeed * Core.dt;
            Transform missileTf = base.transform;
            missileTf.position += this.dropVelocity * Core.dt;
            this.targetRotation = Quaternion.LookRotation(this.dropVelocity.normalized);
            missileTf.rotation = Quaternion.RotateTowards(missileTf.rotation, this.targetRotation, this.rotSpeed * Core.dt);
        }
        /// <summary>
        /// Moves along the current heading first, then turns. The aim point is the target plus
        /// targetOffset scaled by how fast the player moves relative to maxMoveSpeed, squared. For
        /// example, at half the maximum speed t is 0.25, so a full offset of 2.7 shifts the aim by
        /// only 0.675. A player standing still gets no offset.
        /// </summary>
        public void MoveToTarget()
        {
            base.transform.position += base.transform.forward * this.speed * Core.dt;
            float t = Mathf.Clamp01(this.player.GetPracticalVelocity().sqrMagnitude / (this.player.maxMoveSpeed * this.player.maxMoveSpeed));
            Vector3 aimDir = (this.targetPos + this.targetOffset * t * this.targetOffsetFactor - base.transform.position).normalized;
            this.targetRotation = Quaternion.LookRotation(aimDir);
            base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, this.targetRotation, this.rotSpeed * Core.dt);
        }
        /// <summary>
        /// Every change zeroes stateTimer, deployTimer, newTargetOffsetTimer and targetOffset. The
        /// second switch then sets speed, turning, hitbox, effects and looping sound for the new
        /// state.
        /// </summary>
        public void SetState(CuffMissileEnemy.CuffMissileState setState)
        {
            this.stateTimer = 0f;
            this.deployTimer = 0f;
            this.targetOffset = Vector3.zero;
            this.state = setState;
            this.newTargetOffsetTimer = 0f;
            switch (setState)
            {
                case CuffMissileEnemy.CuffMissileState.ACTIVE:
                case CuffMissileEnemy.CuffMissileState.DEPLOYED:
                    break;
                default:
                    // Only RETURNING and ATTACHED take the missile off owner.activeMissiles;
                    // ACTIVE, DEPLOYED and UNGUIDED leave it listed. This reads owner, so owner
                    // must not be null here.
                    if (setState != CuffMissileEnemy.CuffMissileState.UNGUIDED && this.owner.activeMissiles.Contains(base.transform))
                    {
                        this.owner.activeMissiles.Remove(base.transform);
                    }
                    break;
            }
            switch (this.state)
            {
                case CuffMissileEnemy.CuffMissileState.ACTIVE:
                    // Shows child 0 again, since ATTACHED or a lost attachment hides it, and a
                    // reused pooled missile must appear again.
                    base.transform.GetChild(0).gameObject.SetActive(true);
                    base.transform.parent = null;
                    this.speed = this.maxActiveSpeed;
                    this.rotSpeed = 0f;
                    this.boostEffect.SetActive(true);
                    this.hitbox.enabled = true;
                    if (audioSource)
                    {
                        Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.cuffMissile, audioSource);
                    }
                    break;
                case CuffMissileEnemy.CuffMissileState.UNGUIDED:
                    base.transform.parent = null;
                    this.speed = this.maxActiveSpeed;
                    this.rotSpeed = 0f;
                    this.boostEffect.SetActive(true);
                    this.hitbox.enabled = true;
                    if (audioSource)
                    {
                        Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.cuffMissile, audioSource);
                    }
                    break;
                case CuffMissileEnemy.CuffMissileState.RETURNING:
                    base.transform.parent = null;
                    // Snaps the missile to face the chain origin so the return starts head-on; the
                    // 0.05 s hold in UpdateMissileEnemy keeps that rotation briefly.
                    base.transform.rotation = Quaternion.LookRotation((this.chainOriginTf.position - base.transform.position).normalized);
                    this.rotSpeed = 0f;
                    if (this.boostEffect)
                    {
                        this.boostEffect.SetActive(false);
                    }
                    this.stateTimer = 0f;
                    this.hitbox.enabled = true;
                    this.DeployCanister();
                    if (this.audioSource)
                    {
                        Core.Instance.AudioManager.StopLoopingSfx(this.audioSource);
                    }
                    break;
                // While attached the hitbox is off, so OnTriggerStay does not attach or return the
                // missile again.
                case CuffMissileEnemy.CuffMissileState.ATTACHED:
                    base.transform.GetChild(0).gameObject.SetActive(false);
                    if (this.audioSource)
                    {
                        Core.Instance.AudioManager.StopLoopingSfx(this.audioSource);
                        Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.cuffClose, audioSource);
                    }
                    this.boostEffect.SetActive(false);
                    this.hitbox.enabled = false;
                    break;
                case CuffMissileEnemy.CuffMissileState.DEPLOYED:
                    this.speed = 0f;
                    this.gravitySpeed = 0f;
                    // Speed is 0 here; Drop moves the missile by dropVelocity instead, and
                    // rotSpeed only turns it to match its fall.
                    this.rotSpeed = this.deployedRotateSpeed;
                    this.stateTimer = 0f;
                    base.transform.parent = null;
                    this.boostEffect.SetActive(false);
                    this.hitbox.enabled = true;
                    this.DeployCanister();
                    if (this.audioSource)
                    {
                        Core.Instance.AudioManager.StopLoopingSfx(this.audioSource);
                        Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.deployCanister, audioSource);
                    }
                    break;
            }
        }

        /// <summary>
        /// Spawns the smoke 0.2 units behind the missile, facing its heading. This runs on entering
        /// both DEPLOYED and RETURNING.
        /// </summary>
        private void DeployCanister()
        {
            IPoolable smoke = this.GetPoolableFromPoolOrInstantiate(this.canisterDeploySmoke);
            smoke.InitPoolable(transform.position - transform.forward * 0.2f, Quaternion.LookRotation(transform.forward));
        }
        public CuffMissileEnemy.CuffMissileState MissileState
        {
            get
            {
                return this.state;
            }
        }
        /// <summary>
        /// Handles a destroy that skipped Delete: it lowers the count only if Delete has not
        /// already done so, and removes both frame callbacks.
        /// </summary>
        public void OnDestroy()
        {
            if (this.partOfTotalCuffs)
            {
                CuffMissileEnemy.totalCuffs--;
                this.partOfTotalCuffs = false;
            }

            Core.OnLateUpdate -= this.UpdateChain;
            Core.OnUpdate -= this.UpdateMissileEnemy;
        }
        /// <summary>
        /// Fires on every frame of contact. Layer 9 with a non-AI Player attaches unless the
        /// missile is returning. Contact with the owner's own hierarchy deletes a returning missile
        /// and is otherwise ignored. Layer 18 is ignored, and layer 17 or the listed world layers
        /// turn the missile back.
        /// </summary>
        public void OnTriggerStay(Collider other)
        {
            if (owner == null)
            {
                return;
            }
            if (other.gameObject.layer == 9)
            {
                Player hitPlayer = other.gameObject.GetComponentInParent<Player>();
                // Also runs while DEPLOYED or ATTACHED, so a missile that is already attached can
                // call Attach again.
                if (hitPlayer != null && !hitPlayer.isAI && this.state != CuffMissileEnemy.CuffMissileState.RETURNING)
                {
                    this.Attach(hitPlayer);
                }
            }
            else
            {
                if (other.transform.IsChildOf(owner.transform))
                {
                    if (this.state == CuffMissileEnemy.CuffMissileState.RETURNING)
                    {
                        Delete();
                    }
					return;
                }
				int layer = other.gameObject.layer;
                if (layer != 18)
                {
                    if (layer == 17)
                    {
                        if (this.state != CuffMissileEnemy.CuffMissileState.RETURNING)
                        {
                            this.SetState(CuffMissileEnemy.CuffMissileState.RETURNING);
                        }
                        return;
                    }
                    if ((layer == 0 || 
                        layer == 21 ||
                        layer == 13 ||
                        GroundDetection.LayerIsNonStable(layer)) && state != CuffMissileEnemy.CuffMissileState.RETURNING)
                    {
                        if (this.state != CuffMissileEnemy.CuffMissileState.RETURNING)
                        {
                            this.SetState(CuffMissileEnemy.CuffMissileState.RETURNING);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Leaves the UpdateMissileEnemy subscription in place, so the pooled instance can be
        /// reused by InitPoolable and Init. Detaching from the owner list and the counter is
        /// guarded, so they are undone at most once per Init.
        /// </summary>
        public void Delete()
        {
            this.line.positionCount = 0;
            if (this.owner && this.owner.activeMissiles.Contains(base.transform))
            {
                this.owner.activeMissiles.Remove(base.transform);
            }
            if (this.partOfTotalCuffs)
            {
                CuffMissileEnemy.totalCuffs--;
                this.partOfTotalCuffs = false;
            }
            Core.OnLateUpdate -= this.UpdateChain;
            this.ReturnToPool();
        }
        /// <summary>
        /// Enters DEPLOYED first, which drops the canister smoke and plays its sound, unless the
        /// missile is already deployed. If the player gives no attach point, the missile is deleted
        /// instead of attaching.
        /// </summary>
        public void Attach(Player setAttachedToPlayer)
        {
            if (this.state != CuffMissileEnemy.CuffMissileState.DEPLOYED)
            {
                this.SetState(CuffMissileEnemy.CuffMissileState.DEPLOYED);
            }
            this.attachedTransform = setAttachedToPlayer.AttachCuff(this);
            if (this.attachedTransform != null)
            {
                this.SetState(CuffMissileEnemy.CuffMissileState.ATTACHED);
                return;
            }
            this.Delete();
        }
        /// <summary>
        /// The pool belongs to this missile, not a shared one. A pooled entry with the matching
        /// name is reused; otherwise a new copy is instantiated, named and added, and the list
        /// grows with each missile's concurrent smoke.
        /// </summary>
        private IPoolable GetPoolableFromPoolOrInstantiate(PoolableObjectToName poolableObject)
        {
            IPoolable poolable = null;
            for (int i = 0; i < this.poolables.Count; i++)
            {
                if (this.poolables[i].PoolableName == poolableObject.name && this.poolables[i].State == PoolableState.Pooled)
                {
                    poolable = this.poolables[i];
                    return poolable;
                }
            }
            if (poolable == null)
            {
                poolable = UnityEngine.Object.Instantiate<GameObject>(poolableObject.obj).GetComponent<IPoolable>();
                poolable.PoolableName = poolableObject.name;
                this.poolables.Add(poolable);
            }
            return poolable;
        }
		bool completedInternalOneTimeInit;
        float totalDist;
        float deployTimer;
        float gravitySpeed;
        float newTargetOffsetTimer;
        int currentLastIndex;
        private Transform attachedTransform;
        public static int totalCuffs;
        private bool partOfTotalCuffs;
        [SerializeField]
        private GameObject boostEffect;
        internal CuffMissileLauncher owner;
        private Transform chainOriginTf;
        private Player player;
        private Rigidbody rBody;
        private float targetOffsetFactor;
        private Vector3 targetOffset;
        private Vector3 prePos;
        private bool hadSelectedReflectTarget;
        private Transform reflectTarget;
        private Vector3 targetPos;
        private Quaternion targetRotation;
        private Vector3 outOfControlDeviate;
        private float rotSpeed;
        private float speed;
        private Vector3 dropVelocity;
        public GameObject linePrefab;
        private LineRenderer line;
        private CuffMissileEnemy.CuffMissileState state;
        private float stateTimer;
        private float targetOffsetInterval;
        private float linePointDist;
        private Collider hitbox;
        /// <summary>
        /// Starts as Pooled, so UpdateMissileEnemy does nothing until InitPoolable marks the
        /// missile Active.
        /// </summary>
        protected PoolableState poolableState = PoolableState.Pooled;
        private PoolableObjectToName canisterDeploySmoke;
        public GameObject canisterDeploySmokePrefab;
        public AudioSource audioSource;
        private string poolableName;
        private List<IPoolable> poolables = new List<IPoolable>();
        public PoolableState State
        {
            get
            {
                return this.poolableState;
            }
            set
            {
                this.poolableState = value;
            }
        }
        public string PoolableName
        {
            get
            {
                return this.poolableName;
            }
            set
            {
                this.poolableName = value;
            }
        }
        /// <summary>
        /// Order of declaration sets the underlying values, so reordering members changes any
        /// stored or compared integers.
        /// </summary>
        public enum CuffMissileState
        {
            ACTIVE,
            RETURNING,
            ATTACHED,
            DEPLOYED,
            UNGUIDED
        }
    }
}
