using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Pooled projectile that snaps to the nearest rail of a GrindPath and slides along connected
	/// rails until it reaches an endpoint or flips over.
	/// </summary>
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
			// Only a pooled instance starts, so a second call cannot subscribe UpdateRailRider to
			// Core.OnUpdate twice.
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

		/// <summary>
		/// Call after InitPoolable, which sets tf. The path needs at least one GrindLine, or the
		/// chosen index stays -1.
		/// </summary>
		public void Init(GrindPath path)
		{
			this.hitbox.SetActive(true);
			this.path = path;
			GrindLine[] componentsInChildren = path.GetComponentsInChildren<GrindLine>();
			float num = float.MaxValue;
			int num2 = -1;
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Vector3 vector = componentsInChildren[i].SnapPosToLine(this.tf.position) - this.tf.position;
				// Doubling the vertical gap favours rails near the projectile's own height over
				// ones above or below it.
				vector.y *= 2f;
				float magnitude = vector.magnitude;
				if (magnitude < num)
				{
					num = magnitude;
					num2 = i;
				}
			}
			this.grindLine = componentsInChildren[num2];
			this.tf.position = this.grindLine.SnapPosToLine(this.tf.position);
			this.tf.forward = this.grindLine.GetLineDir(this.tf.forward);
			this.sign = this.tf.localRotation.eulerAngles.x;
			Core.Instance.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.CombatSfx, AudioClipID.cuffMissile, this.audioSource, 0f, 0f);
		}

		private void UpdateRailRider()
		{
			Vector3 vector = this.tf.position;
			Vector3 vector2 = this.tf.forward;
			this.lastSign = this.sign;
			this.sign = this.tf.localRotation.eulerAngles.x;
			this.lifeTime += Core.dt;
			// Pitch crossing 180 degrees means the projectile has flipped over. The 2-second
			// lifetime check keeps it from being removed for this early in flight.
			if (((this.lastSign < 0f && this.sign > 0f) || (this.lastSign > 0f && this.sign < 0f) || (this.lastSign < 180f && this.sign > 180f) || (this.lastSign > 180f && this.sign < 180f)) && this.lifeTime > 2f)
			{
				this.ReturnToPool();
				return;
			}
			this.nextNode = this.grindLine.GetNextNode(vector2);
			vector = this.grindLine.SnapPosToLine(vector);
			vector += (this.nextNode - vector).normalized * this.speed * Core.dt;
			this.posOnLine = this.grindLine.GetRelativePosOnLine(vector, vector2);
			this.grindLine.GetAbsoluteLinePos(vector, vector2);
			if (this.posOnLine >= 1f)
			{
				// Distance past the end of the line, carried onto the next line. Example:
				// posOnLine 1.1 on a 10-unit line gives 1 unit.
				float num = this.posOnLine * this.grindLine.Length() - this.grindLine.Length();
				if (this.nextNode.IsEndpoint)
				{
					this.ReturnToPool();
					return;
				}
				GrindLine nextLine = this.grindLine.GetNextLine(vector2, null);
				Vector3 normalized = (nextLine.GetOtherNode(this.nextNode) - this.nextNode).normalized;
				vector2 = normalized;
				vector = this.nextNode.position + num * normalized;
				this.grindLine = nextLine;
				this.nextNode = this.grindLine.GetNextNode(normalized);
				this.posOnLine = this.grindLine.GetRelativePosOnLine(vector, normalized);
				this.grindLine.GetAbsoluteLinePos(vector, vector2);
				this.normal = this.grindLine.GetNormalAtPos(vector);
				this.tf.rotation = Quaternion.LookRotation(normalized, this.normal);
			}
			this.tf.position = vector;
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
