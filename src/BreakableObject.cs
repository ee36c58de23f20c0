using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// An object a projectile breaks: the whole piece is hidden and, when given, the broken
	/// version takes its place.
	/// </summary>
	public class BreakableObject : MonoBehaviour
	{
		public GameObject wholeVersion;
		public GameObject brokenVersion;
		public GameObject breakEffect;

		public void Break(bool withEffects)
		{
			if (wholeVersion != null)
			{
				wholeVersion.SetActive(false);
			}
			if (brokenVersion != null)
			{
				brokenVersion.SetActive(true);
			}
			if (withEffects && breakEffect != null)
			{
				Instantiate(breakEffect, transform.position, transform.rotation);
			}
		}
	}
}
