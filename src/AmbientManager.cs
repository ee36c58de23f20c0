using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Keeps the stage's ambient colour: the one of the ambient trigger the camera is in,
	/// else the default, blended over the time asked for.
	/// </summary>
	public class AmbientManager : MonoBehaviour
	{
		public Color defaultAmbientColor = Color.white;

		internal Color ambientColor;
		internal AmbientTrigger currentTrigger;

		private Color fromColor;
		private Color toColor;
		private float blendTimer;
		private float blendDuration;

		public void Awake()
		{
			ambientColor = fromColor = toColor = defaultAmbientColor;
		}

		public void InAmbientTriggerInstant(AmbientTrigger trigger)
		{
			currentTrigger = trigger;
			BlendTo(trigger.ambientColor, 0f);
		}

		public void RevertAmbient(float duration)
		{
			currentTrigger = null;
			BlendTo(defaultAmbientColor, duration);
		}

		private void BlendTo(Color color, float duration)
		{
			fromColor = ambientColor;
			toColor = color;
			blendTimer = 0f;
			blendDuration = duration;
			if (duration <= 0f)
			{
				ambientColor = color;
			}
		}

		public void Update()
		{
			if (ambientColor != toColor)
			{
				blendTimer += Core.dt;
				ambientColor = Color.Lerp(fromColor, toColor, blendTimer / blendDuration);
			}
		}
	}
}
