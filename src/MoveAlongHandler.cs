using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Reptile;

/// <summary>
/// Hot entries are copied out of the list, so each change only sticks once written back by index.
/// moversHot[i] always pairs with moversCold[i], and moversToSpareHot[i] with moversToSpareCold[i].
/// </summary>
public class MoveAlongHandler : BaseMoveHandler
{
    /// <summary>
    /// Movers sent to spare that are still waiting to re-enter at the start of the path.
    /// </summary>
    private int queuedUp;
    public Transform path;
    private Vector3[] pathPositions;
    public float placementSpacingBuffer = 2f;
    public bool loopingPath;
    private Player currentPlayer;
    protected List<int> indexToMoveToSpare;
    protected List<MoveAlongPoints_Hot> moversHot;
    protected List<MoveAlongPoints_Hot> moversToSpareHot;
    protected List<MoveAlongPoints> moversCold;
    protected List<MoveAlongPoints> moversToSpareCold;

    public virtual void Awake()
    {
        // Setup waits for the stage, because the path and the player must exist before movers can
        // be placed.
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

    public virtual void OnStageInitialized()
    {
        // The lists must exist before InitMoveHandler fills them and before the fixed update is
        // hooked, which happens last.
        indexToMoveToSpare = new List<int>(10);
        moversHot = new List<MoveAlongPoints_Hot>(10);
        moversCold = new List<MoveAlongPoints>(10);
        InitMoveHandler();
        Core.OnFixedUpdate += new Core.OnFixedUpdateHandler(UpdateMoveAlongHandler);
    }

    public override void InitMoveHandler()
    {
        int childCount = path.childCount;
        pathPositions = new Vector3[childCount];
        for (int i = 0; i < childCount; i++)
        {
            pathPositions[i] = path.GetChild(i).position;
        }
        // Every child mover starts as a spare. Movers are then taken from the spares as they are
        // placed along the path.
        MoveAlongPoints[] componentsInChildren = GetComponentsInChildren<MoveAlongPoints>();
        moversToSpareHot = new List<MoveAlongPoints_Hot>(componentsInChildren.Length);
        moversToSpareCold = componentsInChildren.ToList();
        int count = moversToSpareCold.Count;
        for (int j = 0; j < count; j++)
        {
            MoveAlongPoints_Hot mover = default(MoveAlongPoints_Hot);
            mover = SetPath(mover, path, pathPositions);
            moversToSpareHot.Add(componentsInChildren[j].InitHotData(this, mover));
        }
        int index = UnityEngine.Random.Range(0, count);
        float num = 0f;
        float num2 = CalculateLengthOfPath();
        int num3 = count;
        // This is the even spacing target. For example, a path length of 100 with 5 movers gives
        // 25.
        float num4 = num2 / (float)(count - 1);
        Vector3 vector = pathPositions[childCount - 1];
        float num5 = 0f;
        int num6 = 0;
        // The path is walked backwards from its last point, so the first mover placed sits nearest
        // the end.
        for (int num7 = childCount - 2; num7 >= 0; num7--)
        {
            Vector3 vector2 = pathPositions[num7];
            float magnitude = (vector2 - vector).magnitude;
            num5 += magnitude;
            num += magnitude;
            // This is the share of the path covered minus the share of movers already placed, so a
            // positive value means placement is behind schedule.
            float num8 = num5 / num2 - (float)num6 / (float)num3;
            float num9 = 0f;
            if (moversHot.Count > 0)
            {
                int index2 = moversHot.Count - 1;
                float num10 = num8 * (float)num3;
                // Lerp clamps t to 0..1. When placement is ahead, the gap is at least the even
                // spacing; when it is a full mover behind, the gap shrinks to extents plus buffer.
                num9 = Mathf.Lerp(Mathf.Max(moversHot[index2].collisionExtents + placementSpacingBuffer, num4), moversHot[index2].collisionExtents + placementSpacingBuffer, num10);
            }
            else
            {
                num9 = Mathf.Max(moversToSpareHot[index].collisionExtents, num4);
            }
            // Point 0 always receives a mover, even if the spacing has not been reached.
            if (num > num9 || num7 == 0)
            {
                num = 0f;
                SetMoverToMove(moversToSpareHot[index], index, num7);
                num6++;
                int count2 = moversToSpareHot.Count;
                if (count2 == 0)
                {
                    break;
                }
                index = UnityEngine.Random.Range(0, count2);
            }
            vector = vector2;
        }
        if (loopingPath)
        {
            // On a looping path, the mover nearest the end follows the last mover placed, which
            // closes the ring.
            MoveAlongPoints_Hot value = moversHot[0];
            value.moverInFront = moversHot.Count - 1;
            moversHot[0] = value;
        }
        count = moversToSpareCold.Count;
        for (int num11 = 0; num11 < count; num11++)
        {
            moversToSpareCold[num11].gameObject.SetActive(value: false);
        }
    }

    protected void UpdateMoveAlongHandler()
    {
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        // At most one spare re-enters per fixed step, and only when the start is clear.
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
        Vector3 position = GetCurrentPlayer().tf.position;
        float num = Core.dt;
        bool isBusy = SequenceHandler.instance.isBusy;
        UpdateMovingObject(num, position, isBusy);
    }

    public void UpdateMovingObject(float deltaTime, Vector3 playerPosition, bool sequenceHandlerIsBusy)
    {
        // The loop runs backwards, so indices stay valid when movers are queued for spare.
        for (int num = moversHot.Count - 1; num >= 0; num--)
        {
            MoveAlongPoints_Hot mover = moversHot[num];
            Vector3 position = mover.tf.position;
            if (mover.turnedOff)
            {
                continue;
            }
            // Physics movers freeze while a sequence is playing.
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
                if (mover.checkNotToHitOthersOnThePath && !IsRoomOnPathInFront(position, mover, moversHot))
                {
                    mover.activelyMoving = false;
                    // A mover blocked by one ahead stops for one second and is checked again each
                    // step.
                    mover.stopTimer = 1f;
                }
                if (mover.posCount == 0)
                {
                    mover.waitAtStartTimer += deltaTime;
                    if (mover.waitAtStartTimer <= mover.waitAtStart)
                    {
                        // The wait at the start must be written back before skipping, or the timer
                        // never grows.
                        moversHot[num] = mover;
                        continue;
                    }
                }
            }
            if (mover.stopTimer > 0f)
            {
                // stoppedForPlayer clears from the second step of a stop onward.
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
                // timeSpeed eases between 0 and 1, so movers slow down and speed up instead of
                // snapping.
                mover.timeSpeed = Mathf.Max(mover.timeSpeed - mover.decc * deltaTime, 0f);
            }
            else
            {
                mover.timeSpeed = Mathf.Min(mover.timeSpeed + mover.acc * deltaTime, 1f);
            }
            mover.timer += deltaTime * mover.timeSpeed;
            float num2 = mover.timer * mover.speed;
            mover.fracJourney = mover.journeyLength > 0f ? num2 / mover.journeyLength + mover.leftOver : 1f;
            if (mover.fracJourney >= 1f || mover.journeyLength <= 0f)
            {
                // This is the overshoot in distance. For example, a length of 10 with fracJourney
                // 1.2 gives 2; on a next segment of length 4, leftOver becomes 0.5.
                float num3 = (mover.fracJourney - 1f) * mover.journeyLength;
                if (mover.posCount + 1 >= mover.pathPositions.Length - 1)
                {
                    mover.fracJourney = 1f;
                    mover.waitAtEndTimer += deltaTime;
                    // On the last segment, the mover holds at the end for waitAtEnd before taking
                    // a new target.
                    if (mover.waitAtEndTimer > mover.waitAtEnd)
                    {
                        mover = NewTarget(mover, num);
                        mover.fracJourney = 0f;
                        mover.leftOver = 0f;
                    }
                }
                else
                {
                    mover = NewTarget(mover, num);
                    mover.leftOver = mover.journeyLength > 0f ? num3 / mover.journeyLength : 0f;
                    mover.fracJourney = mover.leftOver;
                }
            }
            mover = UpdateMoverLODWithBody(mover, playerPosition, position);
            Vector3 position2 = mover.body.position;
            Quaternion rotation = mover.body.rotation;
            Vector3 vector = mover.nextPointPos - position2;
            // LookRotation needs a non-zero vector, so the body keeps its current facing.
            if (vector == Vector3.zero)
            {
                vector = rotation * Vector3.forward;
            }
            Vector3 vector3;
            // While the timer is negative, the body is not moved along the path; only its facing
            // toward the next point is set.
            if (mover.timer < 0f)
            {
                Vector3 vector2 = mover.lastPointPos - vectorUpTenThousand;
                position2 = vector2;
                if (!mover.doNotRotate)
                {
                    mover.body.rotation = Quaternion.LookRotation(mover.nextPointPos - mover.lastPointPos);
                }
            }
            else
            {
                vector3 = (position2 = Vector3.Lerp(mover.lastPointPos, mover.nextPointPos, mover.fracJourney));
                // MovePosition and MoveRotation keep the motion inside the physics step.
                mover.body.MovePosition(vector3);
                if (!mover.doNotRotate)
                {
                    mover.body.MoveRotation(Quaternion.Lerp(rotation, Quaternion.LookRotation(vector), deltaTime * mover.turnSpeed * mover.timeSpeed));
                }
            }
            mover.lastPos = position2;
            moversHot[num] = mover;
        }
        int count = moversHot.Count;
        for (int num4 = indexToMoveToSpare.Count - 1; num4 >= 0; num4--)
        {
            int num5 = indexToMoveToSpare[num4];
            SetMoverToSpare(moversHot[num5], num5);
            indexToMoveToSpare.RemoveAt(num4);
            count = num5;
        }
        // Movers at or after the removed slot shift their moverInFront index down to match the
        // removal.
        for (int num6 = moversHot.Count - 1; num6 >= count; num6--)
        {
            MoveAlongPoints_Hot value = moversHot[num6];
            value.moverInFront--;
            moversHot[num6] = value;
        }
    }

    private float CalculateLengthOfPath()
    {
        float num = 0f;
        int num2 = pathPositions.Length;
        for (int i = 0; i < num2 - 1; i++)
        {
            int num3 = i + 1;
            num += (pathPositions[num3] - pathPositions[i]).magnitude;
        }
        return num;
    }

    public bool IsRoomAtStart(float moverLookingForRoomCollisionExtents)
    {
        int index = -1;
        int num = int.MaxValue;
        int count = moversHot.Count;
        // An empty path always has room.
        if (count == 0)
        {
            return true;
        }
        for (int i = 0; i < count; i++)
        {
            int posCount = moversHot[i].posCount;
            if (posCount < num)
            {
                num = posCount;
                index = i;
            }
        }
        MoveAlongPoints_Hot moveAlongPoints_Hot = moversHot[index];
        float magnitude = (moveAlongPoints_Hot.tf.position - pathPositions[0]).magnitude;
        float num2 = ((index != -1) ? moveAlongPoints_Hot.collisionExtents : 0f);
        // Room exists when the mover nearest the start has cleared point 0 by twice its extents
        // plus the buffer. With extents 1.5 and buffer 2, it needs a distance of at least 5.
        return !(magnitude - num2 - placementSpacingBuffer < num2);
    }

    protected virtual void SetMoverToMove(MoveAlongPoints_Hot moverSpareHot, int indexOfData, int fromPoint)
    {
        // The cold entry is read before removal, because RemoveAt shifts later indices.
        MoveAlongPoints cold = moversToSpareCold[indexOfData];
        moversToSpareHot.RemoveAt(indexOfData);
        moversToSpareCold.RemoveAt(indexOfData);
        cold.gameObject.SetActive(value: true);
        // The new hot index is the count before Add, which keeps the hot and cold lists aligned.
        indexOfData = moversHot.Count;
        moverSpareHot = StartFromPoint(moverSpareHot, cold.delay, cold.delayMultiplier, indexOfData, fromPoint);
        moversHot.Add(moverSpareHot);
        moversCold.Add(cold);
    }

    protected virtual void SetMoverToSpare(MoveAlongPoints_Hot moverHot, int indexOfData)
    {
        MoveAlongPoints moveAlongPoints = moversCold[indexOfData];
        moveAlongPoints.gameObject.SetActive(value: false);
        moversHot.RemoveAt(indexOfData);
        moversCold.RemoveAt(indexOfData);
        moversToSpareHot.Add(moverHot);
        moversToSpareCold.Add(moveAlongPoints);
        // Every mover sent to spare is queued to come back at the start of the path.
        queuedUp++;
    }

    public override void HitboxHitPlayer(Player player, MoveAlongPoints hitMover)
    {
        int num = moversCold.FindIndexOf(hitMover);
        if (num != -1)
        {
            MoveAlongPoints_Hot moveAlongPoints_Hot = moversHot[num];
            // Stopped or slowing movers deal no hit.
            if (moveAlongPoints_Hot.activelyMoving)
            {
                player.GetHit(1, (moveAlongPoints_Hot.tf.position - player.tf.position).normalized, KnockbackAbility.KnockbackType.FAR);
            }
        }
    }

    public override void TriggerDetectLayer(int layer, MoveAlongPoints hitMover)
    {
        int num = moversCold.FindIndexOf(hitMover);
        if (num == -1)
        {
            return;
        }
        MoveAlongPoints_Hot moveAlongPoints_Hot = moversHot[num];
        if (!moveAlongPoints_Hot.turnedOff)
        {
            // Each layer is paired with its own stop flag, and all three stop the mover the same
            // way. Each contact resets stopTimer to 1, so the mover stays stopped while contact
            // repeats.
            if (layer == 9 && hitMover.stopForPlayer)
            {
                moveAlongPoints_Hot.activelyMoving = false;
                moveAlongPoints_Hot.stopTimer = 1f;
                moveAlongPoints_Hot.stoppedForPlayer = true;
                moversHot[num] = moveAlongPoints_Hot;
            }
            else if (layer == 25 && hitMover.stopForStreetLife)
            {
                moveAlongPoints_Hot.activelyMoving = false;
                moveAlongPoints_Hot.stopTimer = 1f;
                moveAlongPoints_Hot.stoppedForPlayer = true;
                moversHot[num] = moveAlongPoints_Hot;
            }
            else if (layer == 17 && hitMover.stopForEnemies)
            {
                moveAlongPoints_Hot.activelyMoving = false;
                moveAlongPoints_Hot.stopTimer = 1f;
                moveAlongPoints_Hot.stoppedForPlayer = true;
                moversHot[num] = moveAlongPoints_Hot;
            }
        }
    }

    private Player GetCurrentPlayer()
    {
        // Unity's null check also treats a destroyed player as null, so the player is fetched
        // again.
        if (currentPlayer == null)
        {
            currentPlayer = WorldHandler.instance.GetCurrentPlayer();
        }
        return currentPlayer;
    }

    protected override void SetPosToPoint(MoveAlongPoints_Hot mover)
    {
        Quaternion rotation = Quaternion.LookRotation(mover.nextPointPos - mover.lastPointPos);
        if (!mover.doNotRotate)
        {
            mover.body.rotation = rotation;
        }
        mover.body.position = mover.lastPointPos;
    }

    protected override MoveAlongPoints_Hot NewTargetOnEndReached(MoveAlongPoints_Hot moverHot, int indexOfData)
    {
        if (!loopingPath)
        {
            // Removal is deferred until after the update loop, which is still walking moversHot.
            indexToMoveToSpare.Add(indexOfData);
        }
        else
        {
            // Setting posCount to -1 and the next point to point 0 sends the mover back to the
            // start of the path on its next target.
            moverHot.posCount = -1;
            moverHot.nextPointPos = moverHot.pathPositions[0];
        }
        return moverHot;
    }
}
