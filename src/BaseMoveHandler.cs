/*
 * Base for components that move bodies along paths of points, where each mover's state lives in a
 * MoveAlongPoints_Hot value that every method here updates and returns. SetPath fills a mover's
 * path positions, StartFromPoint places it at a starting segment, and NewTarget advances it one
 * segment at a time. When the last point is reached, the subclass decides the next target.
 * Subclasses also supply hit handling and positioning, and nearby movers get interpolated bodies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;

namespace Reptile
{
	public abstract class BaseMoveHandler : MonoBehaviour
	{
		protected BaseMoveHandler()
		{
		}

		public abstract void InitMoveHandler();

		public abstract void HitboxHitPlayer(Player player, MoveAlongPoints hitMover);

		public abstract void TriggerDetectLayer(int layer, MoveAlongPoints hitMover);

		protected abstract void SetPosToPoint(MoveAlongPoints_Hot mover);

		public MoveAlongPoints_Hot SetPath(MoveAlongPoints_Hot moverHot, Transform pathToSet, Vector3[] pathPositionToSet)
		{
			moverHot.path = pathToSet;
			// When no positions are given, they are read as world positions from the path's
			// children, in the order GetAllChildren returns them.
			if (pathPositionToSet == null)
			{
				Transform[] allChildren = pathToSet.GetAllChildren();
				pathPositionToSet = new Vector3[allChildren.Length];
				for (int i = 0; i < allChildren.Length; i++)
				{
					pathPositionToSet[i] = allChildren[i].position;
				}
			}
			moverHot.pathPositions = pathPositionToSet;
			return moverHot;
		}

		public MoveAlongPoints_Hot StartFromPoint(MoveAlongPoints_Hot moverHot, float delay, float delayMultiplier, int indexOfData, int point = 0)
		{
			// The next point is read at point + 1, so point must be below the last index, and a
			// path needs at least two positions.
			int startPoint = point;
			moverHot.lastPoint = startPoint;
			moverHot.lastPointPos = moverHot.pathPositions[startPoint];
			moverHot.nextPointPos = moverHot.pathPositions[startPoint + 1];
			this.SetPosToPoint(moverHot);
			moverHot.journeyLength = Vector3.Distance(moverHot.lastPointPos, moverHot.nextPointPos);
			// The timer starts below zero by delay times multiplier; for example, a delay of 0.5
			// with a multiplier of 2 starts it at -1.
			moverHot.timer = -(delay * delayMultiplier);
			moverHot.timeSpeed = 1f;
			moverHot.waitAtEndTimer = 0f;
			moverHot.posCount = moverHot.lastPoint;
			moverHot.leftOver = 0f;
			// Treats the mover at the previous index as the one ahead, so the mover at index 0
			// gets -1, meaning nothing is in front.
			moverHot.moverInFront = indexOfData - 1;
			return moverHot;
		}

		protected bool IsRoomOnPathInFront(Vector3 myPosition, MoveAlongPoints_Hot moverHot, List<MoveAlongPoints_Hot> moversHot)
		{
			if (moverHot.moverInFront == -1)
			{
				return true;
			}
			MoveAlongPoints_Hot moveAlongPoints_Hot = moversHot[moverHot.moverInFront];
			// There is room if the mover ahead is actively moving, or if the squared distance to
			// it minus this mover's extents is not below the other mover's extents.
			return moveAlongPoints_Hot.activelyMoving || !((moveAlongPoints_Hot.tf.position - myPosition).sqrMagnitude - moverHot.collisionExtents < moveAlongPoints_Hot.collisionExtents);
		}

		protected MoveAlongPoints_Hot NewTarget(MoveAlongPoints_Hot moverHot, int indexOfData)
		{
			moverHot.posCount++;
			moverHot.timer = 0f;
			moverHot.lastPoint = moverHot.posCount;
			moverHot.lastPointPos = moverHot.pathPositions[moverHot.posCount];
			// While points remain, the next point becomes the target; at the final point, the
			// subclass picks the new target and both wait timers reset.
			if (moverHot.posCount < moverHot.pathPositions.Length - 1)
			{
				moverHot.nextPointPos = moverHot.pathPositions[moverHot.posCount + 1];
			}
			else
			{
				moverHot = this.NewTargetOnEndReached(moverHot, indexOfData);
				moverHot.waitAtEndTimer = 0f;
				moverHot.waitAtStartTimer = 0f;
			}
			moverHot.journeyLength = Vector3.Distance(moverHot.lastPointPos, moverHot.nextPointPos);
			return moverHot;
		}

		protected abstract MoveAlongPoints_Hot NewTargetOnEndReached(MoveAlongPoints_Hot mover, int indexOfData);

		public virtual MoveAlongPoints_Hot UpdateMoverLODWithBody(MoveAlongPoints_Hot moverHot, Vector3 playerPos, Vector3 myPosition)
		{
			// Near means a squared distance below 1000, about 31.6 units; the body's interpolation
			// changes only when the level switches, on when near and off when far.
			MoverLOD moverLOD = ((myPosition - playerPos).sqrMagnitude < 1000f) ? MoverLOD.Near : MoverLOD.Far;
			if (moverLOD != moverHot.moverLOD)
			{
				moverHot.moverLOD = moverLOD;
				moverHot.body.interpolation = ((moverHot.moverLOD == MoverLOD.Near) ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None);
			}
			return moverHot;
		}

		protected static readonly Vector3 vectorUpTenThousand = Vector3.up * 10000f;
	}
}
