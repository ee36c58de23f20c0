/*
 * Moves a pool of child MoveAlongPoints objects along a path made of the children of a path
 * transform, one segment at a time. After stage initialization, InitMoveHandler spreads movers
 * back from the path's end and deactivates the leftovers. UpdateMoveAlongHandler then runs every
 * fixed update: it launches queued spares at the start and advances every active mover. Each
 * mover's per-frame data sits in a hot list paired by index with a cold list of components, and
 * spares are held in a second pair kept in the same order. On a non-looping path, movers that
 * reach the end are queued during the update, returned to the spare pool after it, and queued for
 * relaunch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Reptile;

public class MoveAlongHandler : BaseMoveHandler
{
    /// <summary>
    /// Count of movers returned to the spare pool that still wait to be relaunched from the path
    /// start.
    /// </summary>
    private int queuedUp;
    public Transform path;
    private Vector3[] pathPositions;
    public float placementSpacingBuffer = 2f;
    public bool loopingPath;
    private Player currentPlayer;
    /// <summary>
    /// Indices into moversHot queued by NewTargetOnEndReached during an update; they are moved to
    /// the spare pool only after the mover loop, so indices stay valid while it runs.
    /// </summary>
    protected List<int> indexToMoveToSpare;
    /// <summary>
    /// Active movers: moversHot[i] and moversCold[i] describe the same mover, and every add or
    /// remove in this class touches both lists.
    /// </summary>
    protected List<MoveAlongPoints_Hot> moversHot;
    /// <summary>
    /// Spare pool, paired by index with moversToSpareCold in the same way.
    /// </summary>
    protected List<MoveAlongPoints_Hot> moversToSpareHot;
    protected List<MoveAlongPoints> moversCold;
    protected List<MoveAlongPoints> moversToSpareCold;

    public virtual void Awake()
    {
        StageManager.OnStageInitialized += OnStageInitialized;
    }

    public virtual void OnDestroy()
    {
        Core.OnFixedUpdate -= new Core.OnFixedUpdateHandler(UpdateMoveAlongHandler);
        StageManager.OnStageInitialized -= OnStageInitialized;
        indexToMoveToSpare = null;
        moversHot = null;
        moversCold = null;
        moversToSpareHot = null;
        moversToSpareCold = null;
        currentPlayer = null;
        pathPositions = null;
        path = null;
    }

    /// <summary>
    /// Creates the active lists before InitMoveHandler fills them; the spare lists are created
    /// inside InitMoveHandler. The fixed-update hook is added last, so no update runs against
    /// half-built lists.
    /// </summary>
    public virtual void OnStageInitialized()
    {
        indexToMoveToSpare = new List<int>(10);
        moversHot = new List<MoveAlongPoints_Hot>(10);
        moversCold = new List<MoveAlongPoints>(10);
        InitMoveHandler();
        Core.OnFixedUpdate += new Core.OnFixedUpdateHandler(UpdateMoveAlongHandler);
    }

    public override void InitMoveHandler()
    {
        // Path points are the world positions of the path's children, in sibling order.
        int childCount = path.childCount;
        pathPositions = new Vector3[childCount];
        for (int i = 0; i < childCount; i++)
        {
            pathPositions[i] = path.GetChild(i).position;
        }
        // Every child mover starts as a spare; its hot data gets the full path through SetPath
        // before InitHotData builds it.
        MoveAlongPoints[] childMovers = GetComponentsInChildren<MoveAlongPoints>();
        moversToSpareHot = new List<MoveAlongPoints_Hot>(childMovers.Length);
        moversToSpareCold = childMovers.ToList();
        int count = moversToSpareCold.Count;
        for (int j = 0; j < count; j++)
        {
            MoveAlongPoints_Hot mover = default(MoveAlongPoints_Hot);
            mover = SetPath(mover, path, pathPositions);
            moversToSpareHot.Add(childMovers[j].InitHotData(this, mover));
        }
        // Movers are placed by walking the path backwards from its last point, so the first one
        // placed ends furthest along. evenSpacing divides the path between movers: a 100-unit path
        // with 5 movers gives 25.
        int index = UnityEngine.Random.Range(0, count);
        float distanceSinceLastPlaced = 0f;
        float pathLength = CalculateLengthOfPath();
        int moverCount = count;
        float evenSpacing = pathLength / (float)(count - 1);
        Vector3 previousPoint = pathPositions[childCount - 1];
        float distanceWalked = 0f;
        int placedCount = 0;
        for (int pointIndex = childCount - 2; pointIndex >= 0; pointIndex--)
        {
            Vector3 currentPoint = pathPositions[pointIndex];
            float segmentLength = (currentPoint - previousPoint).magnitude;
            distanceWalked += segmentLength;
            distanceSinceLastPlaced += segmentLength;
            // behindSchedule is the share of path walked minus the share of movers placed; times
            // the mover count, it says how many movers placement lags. Mathf.Lerp clamps that to
            // 0..1, so the gap runs from the larger of evenSpacing and collisionExtents plus
            // buffer (on schedule or ahead) down to just collisionExtents plus buffer (a full
            // mover behind). Example: 60 of 100 units walked with 2 of 5 placed gives 0.2 * 5 = 1,
            // the minimum gap.
            float behindSchedule = distanceWalked / pathLength - (float)placedCount / (float)moverCount;
            float requiredGap = 0f;
            if (moversHot.Count > 0)
            {
                int lastPlacedIndex = moversHot.Count - 1;
                float moversBehind = behindSchedule * (float)moverCount;
                requiredGap = Mathf.Lerp(Mathf.Max(moversHot[lastPlacedIndex].collisionExtents + placementSpacingBuffer, evenSpacing), moversHot[lastPlacedIndex].collisionExtents + placementSpacingBuffer, moversBehind);
            }
            else
            {
                // The first mover has no predecessor, so only its own extents and the even spacing
                // set the gap.
                requiredGap = Mathf.Max(moversToSpareHot[index].collisionExtents, evenSpacing);
            }
            // Movers are only placed at path points, and reaching point 0 places one there if any
            // spare is left.
            if (distanceSinceLastPlaced > requiredGap || pointIndex == 0)
            {
                distanceSinceLastPlaced = 0f;
                // SetMoverToMove removes this spare, so a fresh random index is drawn from what
                // remains, and the loop stops once the pool is empty.
                SetMoverToMove(moversToSpareHot[index], index, pointIndex);
                placedCount++;
                int spareCount = moversToSpareHot.Count;
                if (spareCount == 0)
                {
                    break;
                }
                index = UnityEngine.Random.Range(0, spareCount);
            }
            previousPoint = currentPoint;
        }
        if (loopingPath)
        {
            // On a looping path the furthest-along mover treats the last one placed, nearest the
            // start, as the mover in front of it.
            MoveAlongPoints_Hot firstPlaced = moversHot[0];
            firstPlaced.moverInFront = moversHot.Count - 1;
            moversHot[0] = firstPlaced;
        }
        // Movers that found no place stay in the pool, inactive, for later relaunch.
        count = moversToSpareCold.Count;
        for (int spareIndex = 0; spareIndex < count; spareIndex++)
        {
            moversToSpareCold[spareIndex].gameObject.SetActive(value: false);
        }
    }

    protected void UpdateMoveAlongHandler()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        // At most one queued spare is launched per fixed update, and only when IsRoomAtStart finds
        // clearance; otherwise the next update tries again with another random pick.
        if (queuedUp > 0)
        {
            int index = UnityEngine.Random.Range(0, moversToSpareHot.Count);
            MoveAlongPoints_Hot moverSpareHot = moversToSpareHot[index];
            if (IsRoomAtStart(moverSpareHot.collisionExtents))
            {
                SetMoverToMove(moverSpareHot, index, 0);
                queuedUp--;
            }
        }
        Vector3 playerPosition = GetCurrentPlayer().tf.position;
        float deltaTime = Core.dt;
        bool isBusy = SequenceHandler.instance.isBusy;
        UpdateMovingObject(deltaTime, playerPosition, isBusy);
    }

    public void UpdateMovingObject(float deltaTime, Vector3 playerPosition, bool sequenceHandlerIsBusy)
    {
        // Every change to a mover is stored back into moversHot at its index before moving on.
        for (int moverIndex = moversHot.Count - 1; moverIndex >= 0; moverIndex--)
        {
            MoveAlongPoints_Hot mover = moversHot[moverIndex];
            Vector3 position = mover.tf.position;
            // Skipped movers keep their state unchanged this update: turned off, bodied while a
            // sequence is busy, or with a destroyed object.
            if (mover.turnedOff)
            {
                continue;
            }
            if (mover.hasBody && sequenceHandlerIsBusy)
            {
                continue;
            }
            if (!mover.gameObject)
            {
                continue;
            }
            if (mover.timer > 0f)
            {
                // A mover that finds no room ahead stops for one second, the same stop a trigger
                // hit causes.
                if (mover.checkNotToHitOthersOnThePath && !IsRoomOnPathInFront(position, mover, moversHot))
                {
                    mover.activelyMoving = false;
                    mover.stopTimer = 1f;
                }
                // On the first segment the mover holds still until waitAtStartTimer passes
                // waitAtStart.
                if (mover.posCount == 0)
                {
                    mover.waitAtStartTimer += deltaTime;
                    if (mover.waitAtStartTimer <= mover.waitAtStart)
                    {
                        moversHot[moverIndex] = mover;
                        continue;
                    }
                }
            }
            if (mover.stopTimer > 0f)
            {
                // stoppedForPlayer is cleared once stopTimer has started counting down from 1,
                // while the mover stays halted until stopTimer reaches zero.
                if (mover.stopTimer < 1f && mover.stoppedForPlayer)
                {
                    mover.stoppedForPlayer = false;
                }
                mover.stopTimer -= deltaTime;
                if (mover.stopTimer <= 0f)
                {
                    mover.activelyMoving = true;
                }
            }
            if (!mover.activelyMoving)
            {
                // timeSpeed eases between 0 and 1 at decc or acc per second, so stops and restarts
                // are gradual.
                mover.timeSpeed = Mathf.Max(mover.timeSpeed - mover.decc * deltaTime, 0f);
            }
            else
            {
                mover.timeSpeed = Mathf.Min(mover.timeSpeed + mover.acc * deltaTime, 1f);
            }
            mover.timer += deltaTime * mover.timeSpeed;
            // fracJourney is progress along the current segment plus any leftOver fraction carried
            // from the previous one; a zero-length segment counts as finished at once.
            float distanceCovered = mover.timer * mover.speed;
            mover.fracJourney = mover.journeyLength > 0f ? distanceCovered / mover.journeyLength + mover.leftOver : 1f;
            if (mover.fracJourney >= 1f || mover.journeyLength <= 0f)
            {
                // overshoot is the distance travelled past the segment end: fracJourney 1.2 on a
                // 10-unit segment gives 2.
                float overshoot = (mover.fracJourney - 1f) * mover.journeyLength;
                // On the last segment the mover pins at the end and waits waitAtEnd before
                // NewTarget, after which it starts with no carried progress.
                if (mover.posCount + 1 >= mover.pathPositions.Length - 1)
                {
                    mover.fracJourney = 1f;
                    mover.waitAtEndTimer += deltaTime;
                    if (mover.waitAtEndTimer > mover.waitAtEnd)
                    {
                        mover = NewTarget(mover, moverIndex);
                        mover.fracJourney = 0f;
                        mover.leftOver = 0f;
                    }
                }
                else
                {
                    mover = NewTarget(mover, moverIndex);
                    // The overshoot carries into the next segment as a fraction of its length: 2
                    // units on an 8-unit segment gives leftOver 0.25.
                    mover.leftOver = mover.journeyLength > 0f ? overshoot / mover.journeyLength : 0f;
                    mover.fracJourney = mover.leftOver;
                }
            }
            mover = UpdateMoverLODWithBody(mover, playerPosition, position);
            Vector3 bodyPosition = mover.body.position;
            Quaternion rotation = mover.body.rotation;
            Vector3 toNextPoint = mover.nextPointPos - bodyPosition;
            // A zero vector gives LookRotation nothing to face, so the body's current forward is
            // used instead.
            if (toNextPoint == Vector3.zero)
            {
                toNextPoint = rotation * Vector3.forward;
            }
            Vector3 lerpedPosition;
            // While timer is negative the mover is not placed on the path: lastPos records a point
            // vectorUpTenThousand below the last point, and the body is only turned toward the
            // next point.
            if (mover.timer < 0f)
            {
                Vector3 hiddenPosition = mover.lastPointPos - vectorUpTenThousand;
                bodyPosition = hiddenPosition;
                if (!mover.doNotRotate)
                {
                    mover.body.rotation = Quaternion.LookRotation(mover.nextPointPos - mover.lastPointPos);
                }
            }
            else
            {
                lerpedPosition = (bodyPosition = Vector3.Lerp(mover.lastPointPos, mover.nextPointPos, mover.fracJourney));
                mover.body.MovePosition(lerpedPosition);
                if (!mover.doNotRotate)
                {
                    // Turning is scaled by timeSpeed, so a stopped mover stops turning too.
                    mover.body.MoveRotation(Quaternion.Lerp(rotation, Quaternion.LookRotation(toNextPoint), deltaTime * mover.turnSpeed * mover.timeSpeed));
                }
            }
            mover.lastPos = bodyPosition;
            moversHot[moverIndex] = mover;
        }
        // Queued indices go to SetMoverToSpare from the back of the queue; shiftFrom ends as the
        // first queued index, and every mover at or after it then has moverInFront lowered by one.
        int shiftFrom = moversHot.Count;
        for (int queueIndex = indexToMoveToSpare.Count - 1; queueIndex >= 0; queueIndex--)
        {
            int removedIndex = indexToMoveToSpare[queueIndex];
            SetMoverToSpare(moversHot[removedIndex], removedIndex);
            indexToMoveToSpare.RemoveAt(queueIndex);
            shiftFrom = removedIndex;
        }
        for (int laterIndex = moversHot.Count - 1; laterIndex >= shiftFrom; laterIndex--)
        {
            MoveAlongPoints_Hot shiftedMover = moversHot[laterIndex];
            shiftedMover.moverInFront--;
            moversHot[laterIndex] = shiftedMover;
        }
    }

    private float CalculateLengthOfPath()
    {
        // Sums the straight segment lengths between consecutive points; fewer than two points
        // gives 0.
        float totalLength = 0f;
        int pointCount = pathPositions.Length;
        for (int i = 0; i < pointCount - 1; i++)
        {
            int nextIndex = i + 1;
            totalLength += (pathPositions[nextIndex] - pathPositions[i]).magnitude;
        }
        return totalLength;
    }

    public bool IsRoomAtStart(float moverLookingForRoomCollisionExtents)
    {
        // The active mover with the lowest posCount, the first found on ties, counts as nearest
        // the start. There is room when its distance from the first path point, minus its
        // collisionExtents and placementSpacingBuffer, is at least its collisionExtents: at
        // distance 10, extents 3 and buffer 2, 10 - 3 - 2 = 5 is not below 3, so there is room.
        int index = -1;
        int lowestPosCount = int.MaxValue;
        int count = moversHot.Count;
        if (count == 0)
        {
            return true;
        }
        for (int i = 0; i < count; i++)
        {
            int posCount = moversHot[i].posCount;
            if (posCount < lowestPosCount)
            {
                lowestPosCount = posCount;
                index = i;
            }
        }
        MoveAlongPoints_Hot nearestStartMover = moversHot[index];
        float distanceFromStart = (nearestStartMover.tf.position - pathPositions[0]).magnitude;
        float nearestExtents = ((index != -1) ? nearestStartMover.collisionExtents : 0f);
        return !(distanceFromStart - nearestExtents - placementSpacingBuffer < nearestExtents);
    }

    protected virtual void SetMoverToMove(MoveAlongPoints_Hot moverSpareHot, int indexOfData, int fromPoint)
    {
        // Moves a spare from index indexOfData in both spare lists to the end of both active
        // lists. indexOfData is reused as the mover's new active index, which StartFromPoint
        // receives along with the cold component's delay settings.
        MoveAlongPoints cold = moversToSpareCold[indexOfData];
        moversToSpareHot.RemoveAt(indexOfData);
        moversToSpareCold.RemoveAt(indexOfData);
        cold.gameObject.SetActive(value: true);
        indexOfData = moversHot.Count;
        moverSpareHot = StartFromPoint(moverSpareHot, cold.delay, cold.delayMultiplier, indexOfData, fromPoint);
        moversHot.Add(moverSpareHot);
        moversCold.Add(cold);
    }

    protected virtual void SetMoverToSpare(MoveAlongPoints_Hot moverHot, int indexOfData)
    {
        // Reverse of SetMoverToMove: the mover is deactivated and appended to the spare lists, and
        // queuedUp makes a later fixed update relaunch one spare from the path start.
        MoveAlongPoints cold = moversCold[indexOfData];
        cold.gameObject.SetActive(value: false);
        moversHot.RemoveAt(indexOfData);
        moversCold.RemoveAt(indexOfData);
        moversToSpareHot.Add(moverHot);
        moversToSpareCold.Add(cold);
        queuedUp++;
    }

    public override void HitboxHitPlayer(Player player, MoveAlongPoints hitMover)
    {
        // The cold list gives the hit mover's index, which also indexes its hot data; a mover that
        // is not actively moving does no damage.
        int hitIndex = moversCold.FindIndexOf(hitMover);
        if (hitIndex != -1)
        {
            MoveAlongPoints_Hot hitHot = moversHot[hitIndex];
            if (hitHot.activelyMoving)
            {
                // The knockback direction points from the player toward the mover.
                player.GetHit(1, (hitHot.tf.position - player.tf.position).normalized, KnockbackAbility.KnockbackType.FAR);
            }
        }
    }

    public override void TriggerDetectLayer(int layer, MoveAlongPoints hitMover)
    {
        int hitIndex = moversCold.FindIndexOf(hitMover);
        if (hitIndex == -1)
        {
            return;
        }
        MoveAlongPoints_Hot hitHot = moversHot[hitIndex];
        // Each of layers 9, 25 and 17 is paired with its own stop flag on the mover. A match halts
        // the mover for one second, as the room check does, and all three branches set
        // stoppedForPlayer.
        if (!hitHot.turnedOff)
        {
            if (layer == 9 && hitMover.stopForPlayer)
            {
                hitHot.activelyMoving = false;
                hitHot.stopTimer = 1f;
                hitHot.stoppedForPlayer = true;
                moversHot[hitIndex] = hitHot;
            }
            else if (layer == 25 && hitMover.stopForStreetLife)
            {
                hitHot.activelyMoving = false;
                hitHot.stopTimer = 1f;
                hitHot.stoppedForPlayer = true;
                moversHot[hitIndex] = hitHot;
            }
            else if (layer == 17 && hitMover.stopForEnemies)
            {
                hitHot.activelyMoving = false;
                hitHot.stopTimer = 1f;
                hitHot.stoppedForPlayer = true;
                moversHot[hitIndex] = hitHot;
            }
        }
    }

    private Player GetCurrentPlayer()
    {
        // Looked up once from WorldHandler and cached for later updates.
        if (currentPlayer == null)
        {
            currentPlayer = WorldHandler.instance.GetCurrentPlayer();
        }
        return currentPlayer;
    }

    protected override void SetPosToPoint(MoveAlongPoints_Hot mover)
    {
        // Snaps the body to the segment's start point and, unless doNotRotate is set, faces it
        // toward the next point.
        Quaternion rotation = Quaternion.LookRotation(mover.nextPointPos - mover.lastPointPos);
        if (!mover.doNotRotate)
        {
            mover.body.rotation = rotation;
        }
        mover.body.position = mover.lastPointPos;
    }

    protected override MoveAlongPoints_Hot NewTargetOnEndReached(MoveAlongPoints_Hot moverHot, int indexOfData)
    {
        // On a non-looping path the mover is only queued, and UpdateMovingObject moves it to the
        // spare pool after its loop. On a looping path, posCount becomes -1 and the next target is
        // the first point, which sends the mover back to the start.
        if (!loopingPath)
        {
            indexToMoveToSpare.Add(indexOfData);
        }
        else
        {
            moverHot.posCount = -1;
            moverHot.nextPointPos = moverHot.pathPositions[0];
        }
        return moverHot;
    }
}
