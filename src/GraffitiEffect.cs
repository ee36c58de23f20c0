/*
 * Drives a graffiti visual effect. On Start it fires one particle from the shockwave and ball
 * systems and turns off their emission over time. Callers can later scale the playback rate of the
 * splash, splat and stroke systems with SetSpeed, read it back with GetSpeed, and set the slash
 * animation's speed with SetStun.
 */
using UnityEngine;

namespace Reptile
{
	public class GraffitiEffect : MonoBehaviour
	{
		private void Start()
		{
			if (this.shockwave)
			{
				this.shockwave.Emit(1);
				ParticleSystem.EmissionModule emission = this.shockwave.emission;
				// Zeroing rateOverTime after Emit(1) stops further time-based emission, so Start
				// leaves only the single emitted particle.
				emission.rateOverTime = 0f;
			}
			if (this.ball)
			{
				this.ball.Emit(1);
				ParticleSystem.EmissionModule emission2 = this.ball.emission;
				emission2.rateOverTime = 0f;
			}
		}

		public void SetSpeed(float setSpeed)
		{
			this.speed = setSpeed;
			if (this.splashes)
			{
				ParticleSystem.MainModule main = this.splashes.main;
				main.simulationSpeed = this.speed;
			}
			if (this.splat)
			{
				ParticleSystem.MainModule main2 = this.splat.main;
				main2.simulationSpeed = this.speed;
			}
			if (this.strokes)
			{
				ParticleSystem.MainModule main3 = this.strokes.main;
				main3.simulationSpeed = this.speed;
			}
			if (this.scaleUp)
			{
				// This growth does not depend on the speed value: each SetSpeed call adds 0.01 per
				// axis, so ten calls add 0.1.
				base.gameObject.transform.localScale = new Vector3(base.gameObject.transform.localScale.x + 0.01f, base.gameObject.transform.localScale.y + 0.01f, base.gameObject.transform.localScale.z + 0.01f);
			}
		}

		public float GetSpeed()
		{
			return this.speed;
		}

		public void SetStun(float stun)
		{
			if (this.animSlash)
			{
				// The state is looked up by the name grafSlashEffect, so that clip must exist on
				// animSlash.
				this.animSlash["grafSlashEffect"].speed = stun;
			}
		}

		private float speed;

		public ParticleSystem splashes;

		public ParticleSystem splat;

		public ParticleSystem strokes;

		public ParticleSystem shockwave;

		public ParticleSystem ball;

		public bool scaleUp;

		public Animation animSlash;
	}
}
