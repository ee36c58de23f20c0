/*
 * Moves rigidbodies along one point path each frame. UpdateMovingObject reads each moversHot
 * entry, advances its timer, blends the body between lastPointPos and nextPointPos by fracJourney,
 * and writes the entry back at its index. moversCold holds the matching MoveAlongPoints at the
 * same index, so collision callbacks can find a mover's state. Movers wait at the path start and
 * end, ramp timeSpeed between 0 and 1, and stop for one second when blocked or when a watched
 * layer touches them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile{
    public abstract class SinglePathMoveAlongHandler : BaseMoveHandler
    {
        protected List<MoveAlongPoints_Hot> moversHot;
        /// <summary>
        /// Must stay index-aligned with moversHot, because the collision callbacks look up the
        /// index here and read moversHot with it.
        /// </summary>
        protected List<MoveAlongPoints> moversCold;
        /// <summary>
        /// Iterates from the end. Entries that are turned off, inactive, or have a body while a
        /// sequence is busy are left unchanged this frame.
        /// </summary>
        public void UpdateMovingObject(float deltaTime, Vector3 playerPosition, bool sequenceHandlerIsBusy){
            for (int i = moversHot.Count - 1; i >= 0; i--){
                MoveAlongPoints_Hot triggerHot = moversHot[i];
                Vector3 pos = triggerHot.tf.position;
                if(triggerHot.turnedOff) continue;
                if(sequenceHandlerIsBusy && triggerHot.hasBody) continue;
                if(!triggerHot.gameObject.activeInHierarchy) continue;

                // Room ahead and the start wait are checked only once the timer is running.
                if (triggerHot.timer > 0.0f) {
                    if (triggerHot.checkNotToHitOthersOnThePath && !IsRoomOnPathInFront(pos, triggerHot, moversHot)) {
                        triggerHot.activelyMoving = false;
                        triggerHot.stopTimer = 1f;
                    }

                    // On the first segment nothing moves until waitAtStartTimer passes
                    // waitAtStart, but the entry is written back so that timer keeps growing.
                    if (triggerHot.posCount == 0) {
                        triggerHot.waitAtStartTimer += deltaTime;
                        if (triggerHot.waitAtStartTimer <= triggerHot.waitAtStart) {
                            moversHot[i] = triggerHot;
                            continue;
                        }
                    }
                }

                if (triggerHot.stopTimer > 0.0f){

                    // stoppedForPlayer lasts only until the stop timer, set to 1 by
                    // TriggerDetectLayer, has started to fall.
                    if (triggerHot.stopTimer < 1f && triggerHot.stoppedForPlayer)
                    {
                        triggerHot.stoppedForPlayer = false;
                    }

                    triggerHot.stopTimer -= deltaTime;
                    if (triggerHot.stopTimer <= 0f)
                    {
                        triggerHot.activelyMoving = true;
                    }
                }
                
                // With decc 4, a mover at full speed comes to rest in 0.25 s.
                if (!triggerHot.activelyMoving) {
                    triggerHot.timeSpeed = Mathf.Max(triggerHot.timeSpeed - triggerHot.decc * deltaTime, 0f);
                }
                else {
                    triggerHot.timeSpeed = Mathf.Min(triggerHot.timeSpeed + triggerHot.acc * deltaTime, 1f);
                }

                triggerHot.timer += deltaTime * triggerHot.timeSpeed;

                float distCovered = triggerHot.timer * triggerHot.speed;
                // The carried leftOver fraction is added to this segment's progress.
                triggerHot.fracJourney = distCovered / triggerHot.journeyLength + triggerHot.leftOver;

                if (triggerHot.fracJourney >= 1f || triggerHot.journeyLength <= float.Epsilon) { //New Target Stuff
                    // Zero-length segments carry no overshoot. Otherwise the overshoot becomes a
                    // distance: fracJourney 1.5 on a 6-unit segment leaves 3 units.
                    float leftOver = triggerHot.journeyLength <= float.Epsilon ? 0f : (triggerHot.fracJourney - 1f) * triggerHot.journeyLength;
                    // On the last segment the mover holds at the end until waitAtEnd passes, then
                    // NewTarget chooses what follows and the carry-over is reset.
                    if (triggerHot.posCount + 1 >= triggerHot.pathPositions.Length - 1) {
                        triggerHot.fracJourney = 1f;
                        triggerHot.waitAtEndTimer += deltaTime;



                        if (triggerHot.waitAtEndTimer > triggerHot.waitAtEnd) {
                            triggerHot = NewTarget(triggerHot, i);
                            triggerHot.fracJourney = 0f;
                            triggerHot.leftOver = 0f;
                        }
                    }
                    else {
                        triggerHot = NewTarget(triggerHot, i);

                        // The distance is converted to a fraction of the new segment: 3 units on a
                        // 12-unit segment gives 0.25.
                        triggerHot.leftOver = triggerHot.journeyLength <= float.Epsilon ? 0f : leftOver / triggerHot.journeyLength;
                        triggerHot.fracJourney = triggerHot.leftOver;
                    }
                }
                
                triggerHot = UpdateMoverLODWithBody(triggerHot, playerPosition, pos);

                // Get the rigidbody position and rotation
                Vector3 bodyPos = triggerHot.body.position;
                Quaternion bodyRot = triggerHot.body.rotation;

                Vector3 direction = triggerHot.nextPointPos - bodyPos;
                // Falls back to the body's facing so LookRotation never receives a zero vector.
                if (direction == Vector3.zero) {
                    direction = bodyRot * Vector3.forward;
                }

                // A negative timer keeps the mover held. Only lastPos records the offset point,
                // and the body only turns to face the first segment.
                if (triggerHot.timer < 0.0f) {//Holds object when negative value
                    bodyPos = triggerHot.lastPointPos - vectorUpTenThousand;
                    if (!triggerHot.doNotRotate) {
                        triggerHot.body.rotation = Quaternion.LookRotation(triggerHot.nextPointPos - triggerHot.lastPointPos);
                    }
                }
                else {
                    bodyPos = Vector3.Lerp(triggerHot.lastPointPos, triggerHot.nextPointPos, triggerHot.fracJourney);
                    triggerHot.body.MovePosition(bodyPos);

                    if (!triggerHot.doNotRotate) {
                        // The turn blend is scaled by timeSpeed, so a stopping mover turns more
                        // slowly.
                        triggerHot.body.MoveRotation(Quaternion.Lerp(bodyRot, Quaternion.LookRotation(direction), deltaTime * triggerHot.turnSpeed * triggerHot.timeSpeed));
                    }
                }

                triggerHot.lastPos = bodyPos;

                moversHot[i] = triggerHot;
            }
        }

        /// <summary>
        /// Jumps the body directly to lastPointPos, facing nextPointPos unless rotation is
        /// disabled.
        /// </summary>
        protected override void SetPosToPoint(MoveAlongPoints_Hot mover) {
            Quaternion lookRot = Quaternion.LookRotation(mover.nextPointPos - mover.lastPointPos);
            if (!mover.doNotRotate) {
                mover.body.rotation = lookRot;
            }
            mover.body.position = mover.lastPointPos;
        }

        /// <summary>
        /// Hurts the player only while the mover is actively moving. The knockback points from the
        /// player toward the mover.
        /// </summary>
        public override void HitboxHitPlayer(Player player, MoveAlongPoints hitMover){
            int index = moversCold.FindIndexOf(hitMover);
            if (index == -1) return;
            MoveAlongPoints_Hot hitMoverHot = moversHot[index];
            if (hitMoverHot.activelyMoving) {
                player.GetHit(1, (hitMoverHot.tf.position - player.tf.position).normalized, KnockbackAbility.KnockbackType.FAR);
            }
        }
        
        /// <summary>
        /// A layer stops the mover for one second only when its matching stop flag on the
        /// MoveAlongPoints is set.
        /// </summary>
        public override void TriggerDetectLayer(int layer, MoveAlongPoints hitMover){
            int index = moversCold.FindIndexOf(hitMover);
            if (index == -1) return;
            MoveAlongPoints_Hot hitMoverHot = moversHot[index];
            if (hitMoverHot.turnedOff) return;
            if ((layer == 9 && hitMover.stopForPlayer) || (layer == 25 && hitMover.stopForStreetLife) || (layer == 17 && hitMover.stopForEnemies)) {
                hitMoverHot.activelyMoving = false;
                hitMoverHot.stopTimer = 1f;
                hitMoverHot.stoppedForPlayer = true;
                moversHot[index] = hitMoverHot;
            }
        }
    }
}
