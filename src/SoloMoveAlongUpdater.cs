/*
 * Drives a single object along a list of path points on every fixed update. The whole movement
 * state lives in the moverHot record, and the authored settings are read from the MoveAlongPoints
 * component held in moverCold. Setup waits for the stage-initialized event, which fills moverHot,
 * and only then hooks the per-step update into Core.OnFixedUpdate. Each step advances a timer
 * scaled by an eased speed factor, turns it into a fraction of the current segment, and switches
 * segments with the overshoot carried over. It then places either the rigidbody or the transform.
 * Trigger callbacks halt the mover for a second, and hitbox callbacks knock back the player.
 */
using System;
using UnityEngine;

namespace Reptile
{
    [RequireComponent(typeof(MoveAlongPoints))]
    public class SoloMoveAlongUpdater : BaseMoveHandler
    {
        private void Awake()
        {
            // Only subscribes here; the hot data is built later in OnStageInitialized, after the
            // stage has finished initializing.
            StageManager.OnStageInitialized += OnStageInitialized;
        }

        private void OnStageInitialized()
        {
            this.InitMoveHandler();
            // The update is hooked only after InitMoveHandler has filled moverHot, so
            // UpdateSoloMover never runs before a path is set.
            Core.OnFixedUpdate += UpdateSoloMover;
        }

        public void OnDestroy()
        {
            // Both static events are unhooked here; otherwise they would keep calling into a
            // destroyed component.
            Core.OnFixedUpdate -= UpdateSoloMover;
            StageManager.OnStageInitialized -= OnStageInitialized;
        }

        public override void HitboxHitPlayer(Player player, MoveAlongPoints hitMover)
        {
            // Only a mover that is currently driving hurts the player; once a trigger has halted
            // it, contact does nothing.
            if (moverHot.activelyMoving)
            {
                // Deals one point of damage with a knockback direction pointing from the player
                // toward the mover.
                player.GetHit(1, (moverHot.tf.position - player.tf.position).normalized, KnockbackAbility.KnockbackType.FAR);
            }
        }

        public override void InitMoveHandler()
        {
            // Order matters: the path must be set on moverHot before InitHotData runs and before
            // pathPositions.Length is read for the random start below.
            moverCold = GetComponentInChildren<MoveAlongPoints>();
            moverHot = SetPath(moverHot, moverCold.path, null);
            moverHot = moverCold.InitHotData(this, moverHot);
            // Random.Range with int arguments excludes the upper bound. With 5 path points the
            // random start index is 0 to 3, so it is never the last point and a following point
            // always exists.
            moverHot = StartFromPoint(moverHot, moverCold.delay, moverCold.delayMultiplier, 0,
                moverCold.startOnRandomPoint ? UnityEngine.Random.Range(0, moverHot.pathPositions.Length - 1) : 0);
        }

        public void UpdateSoloMover()
        {
            // Gathers the live player position, step time and sequence busy flag, so that
            // UpdateMovingObject itself can be driven with any values.
            Vector3 playerPosition = WorldHandler.instance.GetCurrentPlayer().tf.position;
            float dt = Core.dt;
            bool isBusy = SequenceHandler.instance.isBusy;
            UpdateMovingObject(dt, playerPosition, isBusy);
        }

        public void UpdateMovingObject(float deltaTime, Vector3 playerPosition, bool sequenceHandlerIsBusy)
        {
            Vector3 moverPosition = moverHot.tf.position;
            // Turned-off or hidden movers are frozen, and movers with a body also freeze while a
            // sequence is playing.
            if (moverHot.turnedOff || (sequenceHandlerIsBusy && moverHot.hasBody) || !moverHot.gameObject.activeInHierarchy)
            {
                return;
            }
            // The start pause counts only on the first segment and only once the timer has gone
            // positive; returning early leaves timer, speed and position untouched for this step.
            if (moverHot.timer > 0f && moverHot.posCount == 0)
            {
                moverHot.waitAtStartTimer += deltaTime;
                if (moverHot.waitAtStartTimer <= moverHot.waitAtStart)
                {
                    return;
                }
            }
            // TriggerDetectLayer sets stopTimer to 1. stoppedForPlayer is cleared on the first
            // step below 1, and the mover resumes once the full second has run down. Repeated
            // triggers keep resetting it to 1, so the mover stays halted while contact lasts.
            if (moverHot.stopTimer > 0f)
            {
                if (moverHot.stopTimer < 1f && moverHot.stoppedForPlayer)
                {
                    moverHot.stoppedForPlayer = false;
                }
                moverHot.stopTimer -= deltaTime;
                if (moverHot.stopTimer <= 0f)
                {
                    moverHot.activelyMoving = true;
                }
            }
            if (!moverHot.activelyMoving)
            {
                // timeSpeed eases between 0 and 1: with acc 2 and a 0.02 step it rises 0.04 per
                // step and reaches full speed after 25 steps, and decc eases it back down the same
                // way.
                moverHot.timeSpeed = Mathf.Max(moverHot.timeSpeed - moverHot.decc * deltaTime, 0f);
            }
            else
            {
                moverHot.timeSpeed = Mathf.Min(moverHot.timeSpeed + moverHot.acc * deltaTime, 1f);
            }
            moverHot.timer += deltaTime * moverHot.timeSpeed;
            // Worked example: timer 2, speed 3, journeyLength 10 and leftOver 0.1 give fracJourney
            // 0.6 + 0.1 = 0.7. A zero-length segment counts as finished at once.
            float distanceCovered = moverHot.timer * moverHot.speed;
            moverHot.fracJourney = moverHot.journeyLength > 0f ? distanceCovered / moverHot.journeyLength + moverHot.leftOver : 1f;
            if (moverHot.fracJourney >= 1f || moverHot.journeyLength <= 0f)
            {
                // Overshoot in world units: fracJourney 1.2 on a segment of length 10 leaves 2
                // units to carry into the next segment.
                float overshoot = (moverHot.fracJourney - 1f) * moverHot.journeyLength;
                // True when the segment just finished reaches the last path point, for example
                // posCount 2 with 4 points. The mover holds at the end until waitAtEnd has passed.
                if (moverHot.posCount + 1 >= moverHot.pathPositions.Length - 1)
                {
                    moverHot.fracJourney = 1f;
                    moverHot.waitAtEndTimer += deltaTime;
                    if (moverHot.waitAtEndTimer > moverHot.waitAtEnd)
                    {
                        moverHot = NewTarget(moverHot, 0);
                        // Restarting from the beginning drops any carried overshoot.
                        moverHot.fracJourney = (moverHot.leftOver = 0f);
                    }
                }
                else
                {
                    moverHot = NewTarget(moverHot, 0);
                    // The carried overshoot becomes a fraction of the new segment: 2 units on a
                    // segment of length 8 start it at 0.25.
                    moverHot.leftOver = moverHot.journeyLength > 0f ? overshoot / moverHot.journeyLength : 0f;
                    moverHot.fracJourney = moverHot.leftOver;
                }
            }
            if (moverHot.hasBody)
            {
                moverHot = UpdateMoverLODWithBody(moverHot, playerPosition, moverPosition);
                Vector3 bodyPosition = moverHot.body.position;
                Quaternion rotation = moverHot.body.rotation;
                Vector3 toNextPoint = moverHot.nextPointPos - bodyPosition;
                // LookRotation needs a non-zero direction, so a mover sitting exactly on the next
                // point keeps looking along its current forward.
                if (toNextPoint == Vector3.zero)
                {
                    toNextPoint = rotation * Vector3.forward;
                }
                // While the timer is still negative, the position is taken as lastPointPos minus
                // vectorUpTenThousand, and the mover is only faced along its first segment.
                if (moverHot.timer < 0f)
                {
                    bodyPosition = moverHot.lastPointPos - SoloMoveAlongUpdater.vectorUpTenThousand;
                    if (!moverHot.doNotRotate)
                    {
                        moverHot.body.rotation = Quaternion.LookRotation(moverHot.nextPointPos - moverHot.lastPointPos);
                    }
                }
                else
                {
                    bodyPosition = Vector3.Lerp(moverHot.lastPointPos, moverHot.nextPointPos, moverHot.fracJourney);
                    // MovePosition and MoveRotation move the rigidbody through the physics step,
                    // which matches running from the fixed update.
                    moverHot.body.MovePosition(bodyPosition);
                    if (!moverHot.doNotRotate)
                    {
                        // The turn rate scales with timeSpeed, so a slowing mover also turns more
                        // slowly and a halted one keeps its facing.
                        moverHot.body.MoveRotation(Quaternion.Lerp(rotation, Quaternion.LookRotation(toNextPoint),
                            deltaTime * moverHot.turnSpeed * moverHot.timeSpeed));
                    }
                }
                moverHot.lastPos = bodyPosition;
            }
            else
            {
                Vector3 toNextPoint = moverHot.nextPointPos - moverPosition;
                if (toNextPoint == Vector3.zero)
                {
                    toNextPoint = moverHot.tf.forward;
                }
                if (moverHot.timer < 0f)
                {
                    moverHot.tf.position = moverHot.lastPointPos - SoloMoveAlongUpdater.vectorUpTenThousand;
                    if (!moverHot.doNotRotate)
                    {
                        moverHot.tf.rotation = Quaternion.LookRotation(moverHot.nextPointPos - moverHot.lastPointPos);
                    }
                }
                else
                {
                    moverHot.tf.position = Vector3.Lerp(moverHot.lastPointPos, moverHot.nextPointPos,
                        moverHot.fracJourney);
                    if (!moverHot.doNotRotate)
                    {
                        moverHot.tf.rotation = Quaternion.Lerp(moverHot.tf.rotation, Quaternion.LookRotation(toNextPoint),
                            deltaTime * moverHot.turnSpeed * moverHot.timeSpeed);
                    }
                }
                // lastPos records the transform position read before this step's move.
                moverHot.lastPos = moverPosition;
            }
        }

        public void ResetToPoint(int index)
        {
            StartFromPoint(moverHot, moverCold.delay, moverCold.delayMultiplier, index, 0);
            // Progress and segment count go back to zero, so the next update treats the mover as
            // on its first segment, including the waitAtStart check.
            moverHot.fracJourney = 0f;
            moverHot.posCount = 0;
        }

        public override void TriggerDetectLayer(int layer, MoveAlongPoints hitMover)
        {
            if (moverHot.turnedOff)
            {
                return;
            }
            // Each layer stops the mover only when the matching opt-in flag is set on the
            // MoveAlongPoints that reported the contact.
            if (((layer == (int)Layers.PLAYERCOL && hitMover.stopForPlayer) ||
                 (layer == (int)Layers.TERRAIN_TRICKABLE && hitMover.stopForStreetLife)) ||
                (layer == (int)Layers.IK_TARGET && hitMover.stopForEnemies))
            {
                moverHot.activelyMoving = false;
                moverHot.stopTimer = 1f;
                moverHot.stoppedForPlayer = true;
            }
        }

        protected override MoveAlongPoints_Hot NewTargetOnEndReached(MoveAlongPoints_Hot mover, int indexOfData)
        {
            // popBack snaps the mover straight back to point 0 facing point 1. Otherwise it
            // travels from where it is back to point 0, and posCount -1 keeps the waitAtStart
            // check, which needs posCount 0, from firing on that return leg.
            if (mover.popBack)
            {
                mover.lastPoint = 0;
                mover.lastPointPos = mover.pathPositions[0];
                mover.nextPointPos = mover.pathPositions[1];
                mover.posCount = 0;
                SetPosToPoint(mover);
            }
            else
            {
                mover.nextPointPos = mover.pathPositions[0];
                mover.posCount = -1;
            }
            return mover;
        }

        protected override void SetPosToPoint(MoveAlongPoints_Hot mover)
        {
            // Faces along the current segment and places the mover at lastPointPos, on the
            // rigidbody when there is one, otherwise on the transform.
            Quaternion facing = Quaternion.LookRotation(mover.nextPointPos - mover.lastPointPos);
            if (mover.hasBody)
            {
                if (!mover.doNotRotate)
                {
                    mover.body.rotation = facing;
                }
                mover.body.position = mover.lastPointPos;
                return;
            }
            if (!mover.doNotRotate)
            {
                mover.tf.rotation = facing;
            }
            mover.tf.position = mover.lastPointPos;
        }

        private MoveAlongPoints_Hot moverHot;

        private MoveAlongPoints moverCold;
    }
}
