/*
 * Moves objects along arrays of path points each frame by lerping between the last and next point
 * with a time-based fraction. Speed eases up and down as movers are stopped and restarted.
 * Per-mover state is copied out of a list and written back by index, paired with a parallel list
 * of MoveAlongPoints components looked up by the same index. Collision callbacks stop a mover for
 * a second or hurt the player. End-of-path handling either snaps the mover back to the first point
 * or sends it toward that point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile{
    public abstract class TransformMoveAlongHandler : BaseMoveHandler {
        /// <summary>
        /// Parallel to moversCold: entry i of both lists describes the same mover, which the hit
        /// callbacks rely on.
        /// </summary>
        protected List<MoveAlongPoints_Hot> moversHot = null;
        protected List<MoveAlongPoints> moversCold = null;

        //-----------------------------------------------------------------------------------------------------------------------
        public override void InitMoveHandler() {
        }

        /// <summary>
        /// Both lists end up null, so UpdateMovingObjects must not run after this.
        /// </summary>
        public virtual void OnDestroy(){
            if(moversHot != null) moversHot.Clear();
            if(moversCold != null) moversCold.Clear();

            this.moversHot = null;
            this.moversCold = null;
        }

        // Roam along transform's path points

        public void UpdateMovingObjects(float deltaTime, Vector3 playerPosition, bool sequenceHandlerIsBusy){
            // Each mover is copied into a local, changed, then stored back at index i; the early
            // continues skip the store.
            for(int i = this.moversHot.Count-1; i >= 0; i --){
                MoveAlongPoints_Hot mover = this.moversHot[i];
                
                // Position before this frame's move, used for the path check, the facing fallback
                // and lastPos.
                Vector3 pos = mover.tf.position;

                if(mover.turnedOff) continue;
                if(sequenceHandlerIsBusy && mover.hasBody) continue;
                
                if(!mover.gameObject.activeInHierarchy) continue;

                // Only once the mover has started (timer positive) does it check the path ahead
                // and, on the first segment, wait out waitAtStart.
                if((mover.timer > 0.0f)){
                    if(mover.checkNotToHitOthersOnThePath){
                        if(!IsRoomOnPathInFront(pos, mover, this.moversHot)){
                            mover.activelyMoving = false;
                            // One second of stopping, counted down below.
                            mover.stopTimer = 1.0f;
                        }
                    }
                    if(mover.posCount == 0){
                        mover.waitAtStartTimer += deltaTime;
                        if(mover.waitAtStartTimer <= mover.waitAtStart){
                            this.moversHot[i] = mover;
                            continue;
                        }
                    }
                }

                if(mover.stopTimer > 0.0f){
                    // stoppedForPlayer clears once the stop has begun counting down below one
                    // second.
                    if((mover.stopTimer < 1.0f) && mover.stoppedForPlayer) mover.stoppedForPlayer = false;
                    mover.stopTimer -= deltaTime;

                    if(mover.stopTimer <= 0.0f) {
                        mover.activelyMoving = true;
                    }
                }

                if(!mover.activelyMoving){
                    // timeSpeed ramps within 0 to 1 at decc or acc per second, scaling both
                    // progress and turning.
                    mover.timeSpeed = Mathf.Max(mover.timeSpeed - mover.decc * deltaTime, 0.0f);
                }else{
                    mover.timeSpeed = Mathf.Min(mover.timeSpeed + mover.acc * deltaTime, 1.0f);
                }
                
                mover.timer += deltaTime * mover.timeSpeed;

                float distCovered = mover.timer * mover.speed;
                // Fraction of the current segment is distance over length plus carry-over; timer
                // 2, speed 3, length 10 and leftOver 0.1 give 0.7. A zero-length segment counts as
                // finished.
                mover.fracJourney = (mover.journeyLength > 0.0f) ? distCovered / mover.journeyLength + mover.leftOver : 1.0f;

                if(mover.fracJourney >= 1.0f || (mover.journeyLength <= 0.0f)){
                    // Overshoot turned back into distance, so a fraction of 1.2 on a length-10
                    // segment leaves 2 units.
                    float lOver = (mover.fracJourney - 1f) * mover.journeyLength;

                    // On the final segment the mover holds at the end point until waitAtEnd has
                    // passed, then takes a new target from the start.
                    if((mover.posCount + 1) >= (mover.pathPositions.Length - 1)){
                        mover.fracJourney = 1.0f;
                        mover.waitAtEndTimer += deltaTime;

                        if(mover.waitAtEndTimer > mover.waitAtEnd){
                            mover = NewTarget(mover, i);
                            mover.fracJourney = 0.0f;
                            mover.leftOver = 0.0f;
                        }
                    }else{
                        mover = NewTarget(mover, i);
                        // Carries the overshoot into the new segment as a fraction of its length,
                        // so 2 units onto a length-5 segment start it at 0.4.
                        mover.leftOver = (mover.journeyLength > 0.0f) ? lOver / mover.journeyLength : 0.0f;
                        mover.fracJourney = mover.leftOver;
                    }
                }

                Vector3 movedDir = (mover.nextPointPos-pos);
                // Falls back to the current facing when already at the next point, since
                // LookRotation needs a non-zero direction.
                if(movedDir == Vector3.zero)
                    movedDir = mover.tf.forward;

                // A negative timer parks the mover vectorUpTenThousand below its last point,
                // facing along the segment.
                if(mover.timer < 0.0f){
                    mover.tf.position = mover.lastPointPos - vectorUpTenThousand;
                    if(!mover.doNotRotate){ 
                        mover.tf.rotation = Quaternion.LookRotation((mover.nextPointPos-mover.lastPointPos));
                    }
                }else{
                    mover.tf.position = Vector3.Lerp(mover.lastPointPos, mover.nextPointPos, mover.fracJourney);
                    if(!mover.doNotRotate){
                        // Turning eases toward the travel direction at turnSpeed, scaled by
                        // timeSpeed so a halted mover stops turning.
                        mover.tf.rotation = Quaternion.Lerp(mover.tf.rotation, Quaternion.LookRotation(movedDir), deltaTime * mover.turnSpeed * mover.timeSpeed);
                    }
                }

                mover.lastPos = pos;
                this.moversHot[i] = mover;
            }
        }

        protected override MoveAlongPoints_Hot NewTargetOnEndReached(MoveAlongPoints_Hot moverHot, int indexOfData){
            // popBack snaps to the first point and restarts the first segment. Otherwise the mover
            // travels from where it stands toward point 0, with posCount -1.
            if(moverHot.popBack){
                moverHot.lastPoint = 0;
                moverHot.lastPointPos = moverHot.pathPositions[0];
                moverHot.nextPointPos = moverHot.pathPositions[1];
                moverHot.posCount = 0;
                SetPosToPoint(moverHot);
            }else{
                moverHot.nextPointPos = moverHot.pathPositions[0];
                moverHot.posCount = -1;
            }
            
            return moverHot;
        }

        protected override void SetPosToPoint(MoveAlongPoints_Hot mover){
            Quaternion newRot = Quaternion.LookRotation(mover.nextPointPos-mover.lastPointPos);
            if(!mover.doNotRotate){
                mover.tf.rotation = newRot;
            }
            mover.tf.position = mover.lastPointPos;
        }

        public override void HitboxHitPlayer(Player player, MoveAlongPoints hitMover){
            // Matching through moversCold gives the index into moversHot; unknown movers are
            // ignored.
            int index = this.moversCold.FindIndexOf(hitMover, null);
            if (index == -1) 
                return;
            
            var moverHot = this.moversHot[index];
            
            // Only a moving mover hurts: one damage with far knockback, using the direction from
            // the player toward the mover.
            if(moverHot.activelyMoving)
                player.GetHit(1, (moverHot.tf.position - player.tf.position).normalized, KnockbackAbility.KnockbackType.FAR);
        }

        public override void TriggerDetectLayer(int layer, MoveAlongPoints hitMover){
            int index = this.moversCold.FindIndexOf(hitMover, null);
            if (index == -1) 
                return;

            var moverHot = this.moversHot[index];
            if(moverHot.turnedOff)
                return;

            // Each layer stops the mover only when the matching flag on the component is set.
            if(((layer == 9) && hitMover.stopForPlayer) ||
                ((layer == 25) && hitMover.stopForStreetLife) ||
                ((layer == 17) && hitMover.stopForEnemies)
            ){
                // Same one-second stop as the path check, written back by index like the update
                // loop.
                moverHot.activelyMoving = false;
                moverHot.stopTimer = 1.0f;
                moverHot.stoppedForPlayer = true;

                this.moversHot[index] = moverHot;
            }
        }
    }
}
