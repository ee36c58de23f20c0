/*
 * Tints this object's renderer material each frame with a color sampled from the particle system's
 * Custom1 gradient, applied to both its base and emission colors.
 */
using UnityEngine;

namespace Reptile
{
    public class ExplosionMaterialData : MonoBehaviour
    {
        private ParticleSystem ps;

        void Awake()
        {
            this.ps = GetComponent<ParticleSystem>();
        }

		void Start()
        {
        }

        void Update()
        {
            ParticleSystem.MinMaxGradient minMaxGradient = this.ps.customData.GetColor(ParticleSystemCustomData.Custom1);

            // The sample point is playback time over start lifetime; for example, time 1.5 with a
            // lifetime multiplier of 3 samples the gradient at 0.5.
            gameObject.GetComponent<Renderer>().material.SetColor("_Color", minMaxGradient.Evaluate(this.ps.time / this.ps.main.startLifetimeMultiplier));
            gameObject.GetComponent<Renderer>().material.SetColor("_EmissionColor", minMaxGradient.Evaluate(this.ps.time / this.ps.main.startLifetimeMultiplier));
        }
    }
}
