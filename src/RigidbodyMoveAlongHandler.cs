/*
 * Moves rigidbodies along point paths every frame. moversHot holds each mover's runtime state, and
 * UpdateMovingObject reads each entry, advances it and writes it back at the same index.
 * moversCold holds the matching MoveAlongPoints at the same index, which is how collision
 * callbacks find a mover's state. Each mover blends between lastPointPos and nextPointPos by
 * fracJourney, ramps its time speed between 0 and 1, waits at the path start and end, and stops
 * for a second when blocked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile{
    public abstract class RigidbodyMoveAlongHandler : BaseMoveHandler {
        protected List<MoveAlongPoints_Hot> moversHot;
        /// <summary>
        /// Must stay index-aligned with moversHot, because HitboxHitPlayer and TriggerDetectLayer
        /// look up the index here and then read moversHot.
        /// </summary>
        protected List<MoveAlongPoints> moversCold;

        public override void InitMoveHandler(){
        }

        /// <summary>
        /// Clears and drops both lists when the handler is destroyed.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (moversHot != null) moversHot.Clear();
            if (moversCold != null) moversCold.Clear();
            moversHot = null;
            moversCold = null;
        }

        public void UpdateMovingObject(float deltaTime, Vector3 playerPosition, bool sequenceHandlerIsBusy){
            // Skips movers that are turned off, inactive in the hierarchy, or have a body while a
            // sequence is busy. Skipped entries keep their state unchanged.
            for (int i = moversHot.Count - 1; i >= 0; i--){
                MoveAlongPoints_Hot triggerHot = moversHot[i];
                Vector3 pos = triggerHot.tf.position;
                if(triggerHot.turnedOff) continue;
                if(sequenceHandlerIsBusy && triggerHot.hasBody) continue;
                if(!triggerHot.gameObject.activeInHierarchy) continue;

                // Only movers whose timer is already running check for room ahead. A blocked mover
                // is stopped for one second.
                if (triggerHot.timer > 0.0f) {
                    if (triggerHot.checkNotToHitOthersOnThePath && !IsRoomOnPathInFront(pos, triggerHot, moversHot)) {
                        triggerHot.activelyMoving = false;
                        triggerHot.stopTimer = 1f;
                    }

                    // On the first segment the mover stays put until waitAtStartTimer passes
                    // waitAtStart. The entry is still written back so the wait timer builds up.
                    if (triggerHot.posCount == 0) {
                        triggerHot.waitAtStartTimer += deltaTime;
                        if (triggerHot.waitAtStartTimer <= triggerHot.waitAtStart) {
                            moversHot[i] = triggerHot;
                            continue;
                        }
                    }
                }

                if (triggerHot.stopTimer > 0.0f){

                    // stopForPlayer is cleared once the stop timer has fallen below 1, so it stays
                    // set only until the first update after TriggerDetectLayer sets the timer to
                    // 1.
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
                
                // timeSpeed ramps toward 0 or 1. With acc 2, a stopped mover reaches full speed in
                // 0.5 s.
                if (!triggerHot.activelyMoving) {
                    triggerHot.timeSpeed = Mathf.Max(triggerHot.timeSpeed - triggerHot.decc * deltaTime, 0f);
                }
                else {
                    triggerHot.timeSpeed = Mathf.Min(triggerHot.timeSpeed + triggerHot.acc * deltaTime, 1f);
                }

                triggerHot.timer += deltaTime * triggerHot.timeSpeed;

                float distCovered = triggerHot.timer * triggerHot.speed;
                // Adds the fraction carried from the previous segment. A segment of near-zero
                // length counts as complete straight away.
                triggerHot.fracJourney = triggerHot.journeyLength > Mathf.Epsilon ? distCovered / triggerHot.journeyLength + triggerHot.leftOver : 1f;

                if (triggerHot.fracJourney >= 1f || triggerHot.journeyLength <= Mathf.Epsilon) { //New Target Stuff
                    // Overshoot is kept as a distance. For example, a segment of length 10 with
                    // fracJourney 1.2 leaves 2 units; if the next segment is 4 long, leftOver
                    // becomes 0.5.
                    float leftOver = (triggerHot.fracJourney - 1f) * triggerHot.journeyLength;
                    // True on the path's last segment. With 5 points that is posCount 3, so the
                    // mover holds at the end until waitAtEnd passes, then NewTarget runs and the
                    // carry-over is dropped.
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

                        triggerHot.leftOver = triggerHot.journeyLength > Mathf.Epsilon ? leftOver / triggerHot.journeyLength : 0f;
                        triggerHot.fracJourney = triggerHot.leftOver;
                    }
                }
                
                // The LOD update uses the transform position read before this frame's changes.
                triggerHot = UpdateMoverLODWithBody(triggerHot, playerPosition, pos);

                // Get the rigidbody position and rotation
                Vector3 bodyPos = triggerHot.body.position;
                Quaternion bodyRot = triggerHot.body.rotation;

                Vector3 direction = triggerHot.nextPointPos - bodyPos;
                // Falls back to the body's current facing so LookRotation never gets a zero
                // vector.
                if (direction == Vector3.zero) {
                    direction = bodyRot * Vector3.forward;
                }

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
                        // The turn factor includes timeSpeed, so a stopped mover stops turning.
                        triggerHot.body.MoveRotation(Quaternion.Lerp(bodyRot, Quaternion.LookRotation(direction), deltaTime * triggerHot.turnSpeed * triggerHot.timeSpeed));
                    }
                }

                triggerHot.lastPos = bodyPos;

                moversHot[i] = triggerHot;
            }
        }

        /// <summary>
        /// With popBack set, the mover snaps back to point 0 and faces point 1. Otherwise it heads
        /// to point 0 from where it is, and posCount -1 marks that extra leg.
        /// </summary>
        protected override MoveAlongPoints_Hot NewTargetOnEndReached(MoveAlongPoints_Hot moverHot, int indexOfData){
            if (moverHot.popBack){
                moverHot.lastPoint = 0; 
                moverHot.lastPointPos = moverHot.pathPositions[0];
                moverHot.nextPointPos = moverHot.pathPositions[1];
                moverHot.posCount = 0;
                SetPosToPoint(moverHot);
            }
            else{
                moverHot.nextPointPos = moverHot.pathPositions[0];
                moverHot.posCount = -1;
            }
            return moverHot;
        }
        
        /// <summary>
        /// Sets the body's position and rotation directly, so the body jumps there instead of being
        /// interpolated.
        /// </summary>
        protected override void SetPosToPoint(MoveAlongPoints_Hot mover) {
            Quaternion lookRot = Quaternion.LookRotation(mover.nextPointPos - mover.lastPointPos);
            if (!mover.doNotRotate) {
                mover.body.rotation = lookRot;
            }
            mover.body.position = mover.lastPointPos;
        }

        /// <summary>
        /// Does nothing for unknown movers or movers that are not moving. Otherwise the player
        /// takes 1 hit with far knockback along the unit vector from the player toward the mover.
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
        /// Each layer number stops the mover only when its matching flag is set. The stop lasts one
        /// second and is marked as stopped for player.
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
