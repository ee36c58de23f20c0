/*
 * Moves a pooled projectile along the grind lines of a GrindPath and retires it back to the pool.
 * InitPoolable places and activates it and subscribes UpdateRailRider to Core.OnUpdate; Init must
 * come next, because it reads the transform cached by InitPoolable. Each frame the rider advances
 * toward the next node and carries any overshoot onto the following line. ReturnToPool undoes the
 * activation, unsubscribes the update and stops the looping sound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class RailRider: MonoBehaviour, IPoolable
	{
		public PoolableState State
		{
			get
			{
				return this.state;
			}
			set
			{
				this.state = value;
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

		public void InitPoolable(Vector3 position, Quaternion rotation)
		{
			// Only a pooled instance is set up again, so a repeat call while active neither moves
			// it nor adds a second OnUpdate subscription.
			if (this.state != PoolableState.Pooled)
			{
				return;
			}
			base.gameObject.SetActive(true);
			this.tf = base.transform;
			this.tf.position = position;
			this.tf.rotation = rotation;
			this.state = PoolableState.Active;
			this.lifeTime = 0f;
			Core.OnUpdate += this.UpdateRailRider;
		}

		public void Init(GrindPath path)
		{
			this.hitbox.SetActive(true);
			this.path = path;
			// The rider snaps to the child line nearest its spawn point. If the path has no
			// GrindLine children, closestIndex stays -1 and the indexing below throws.
			GrindLine[] grindLines = path.GetComponentsInChildren<GrindLine>();
			float closestDistance = float.MaxValue;
			int closestIndex = -1;
			for (int i = 0; i < grindLines.Length; i++)
			{
				Vector3 toLine = grindLines[i].SnapPosToLine(this.tf.position) - this.tf.position;
				// Vertical offset counts double, so lines at a different height look farther away.
				// An offset of (3,1,0) scores about 3.61 instead of 3.16.
				toLine.y *= 2f;
				float weightedDistance = toLine.magnitude;
				if (weightedDistance < closestDistance)
				{
					closestDistance = weightedDistance;
					closestIndex = i;
				}
			}
			this.grindLine = grindLines[closestIndex];
			this.tf.position = this.grindLine.SnapPosToLine(this.tf.position);
			this.tf.forward = this.grindLine.GetLineDir(this.tf.forward);
			// The starting pitch angle, so the first update has a previous value to compare
			// against.
			this.sign = this.tf.localRotation.eulerAngles.x;
			Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.cuffMissile, this.audioSource, 0f, 0f);
		}

		private void UpdateRailRider()
		{
			Vector3 railPosition = this.tf.position;
			Vector3 travelDir = this.tf.forward;
			this.lastSign = this.sign;
			this.sign = this.tf.localRotation.eulerAngles.x;
			this.lifeTime += Core.dt;
			// After more than two seconds alive, the rider retires when its stored pitch angle
			// crosses zero or 180 degrees between frames.
			if (((this.lastSign < 0f && this.sign > 0f) || (this.lastSign > 0f && this.sign < 0f) || (this.lastSign < 180f && this.sign > 180f) || (this.lastSign > 180f && this.sign < 180f)) && this.lifeTime > 2f)
			{
				this.ReturnToPool();
				return;
			}
			this.nextNode = this.grindLine.GetNextNode(travelDir);
			railPosition = this.grindLine.SnapPosToLine(railPosition);
			railPosition += (this.nextNode - railPosition).normalized * this.speed * Core.dt;
			this.posOnLine = this.grindLine.GetRelativePosOnLine(railPosition, travelDir);
			this.grindLine.GetAbsoluteLinePos(railPosition, travelDir);
			if (this.posOnLine >= 1f)
			{
				// Distance travelled past the end of the line. For example, posOnLine 1.05 on a
				// line of length 10 gives 0.5, which is carried onto the next line.
				float overshoot = this.posOnLine * this.grindLine.Length() - this.grindLine.Length();
				if (this.nextNode.IsEndpoint)
				{
					this.ReturnToPool();
					return;
				}
				GrindLine nextLine = this.grindLine.GetNextLine(travelDir, null);
				// Travel continues away from the shared node, toward the next line's far node.
				Vector3 nextLineDir = (nextLine.GetOtherNode(this.nextNode) - this.nextNode).normalized;
				travelDir = nextLineDir;
				railPosition = this.nextNode.position + overshoot * nextLineDir;
				this.grindLine = nextLine;
				this.nextNode = this.grindLine.GetNextNode(nextLineDir);
				this.posOnLine = this.grindLine.GetRelativePosOnLine(railPosition, nextLineDir);
				this.grindLine.GetAbsoluteLinePos(railPosition, travelDir);
				this.normal = this.grindLine.GetNormalAtPos(railPosition);
				// Rotation is only reoriented on line changes, which is what makes the pitch check
				// above change.
				this.tf.rotation = Quaternion.LookRotation(nextLineDir, this.normal);
			}
			this.tf.position = railPosition;
		}

		public virtual void ReturnToPool()
		{
			base.gameObject.SetActive(false);
			this.state = PoolableState.Pooled;
			Core.OnUpdate -= this.UpdateRailRider;
			Core.Instance.AudioManager.StopLoopingSfx(this.audioSource);
		}

		public void HitPlayer()
		{
			Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.CombatSfx, AudioClipID.TankwalkerPound, this.audioSource, 0f);
		}

		[SerializeField]
		private GameObject hitbox;

		[SerializeField]
		private float speed = 20f;

		[SerializeField]
		private AudioSource audioSource;

		private string poolableName;

		private Transform tf;

		private GrindPath path;

		private GrindLine grindLine;

		private PoolableState state = PoolableState.Pooled;

		public Vector3 preGrindDir;

		public GrindNode nextNode;

		public GrindPath lastPath;

		public float posOnLine;

		public Vector3 normal;

		private List<IPoolable> poolables = new List<IPoolable>();

		private float lastSign;

		private float sign;

		private float lifeTime;
	}
}
