/*
 * Runs a reusable particle effect. InitPoolable puts a pooled instance at the given position and
 * rotation, activates it and plays its particle system. Update then marks it Pooled again and
 * deactivates it once the system is no longer alive.
 */
using UnityEngine;

namespace Reptile
{
	public class PoolableParticleEffects : MonoBehaviour, IPoolable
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
				return this.m_name;
			}
			set
			{
				this.m_name = value;
			}
		}

		public void InitPoolable(Vector3 position, Quaternion rotation)
		{
			// Calls on an instance that is already Active are ignored, so a live effect is never
			// moved or restarted.
			if (this.state != PoolableState.Pooled)
			{
				return;
			}
			if (this.tf == null)
			{
				// The transform is cached on first use rather than in Awake.
				this.tf = base.transform;
			}
			this.tf.position = position;
			this.tf.rotation = rotation;
			base.gameObject.SetActive(true);
			this.state = PoolableState.Active;
			this.system.Play();
		}

		private void Update()
		{
			if (!this.system.IsAlive())
			{
				this.state = PoolableState.Pooled;
				base.gameObject.SetActive(false);
			}
		}

		private PoolableState state = PoolableState.Pooled;

		[SerializeField]
		private ParticleSystem system;

		private Transform tf;

		private string m_name;
	}
}
