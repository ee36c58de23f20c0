/*
 * Tracks whether the shield is broken and shows its visual only while intact; Init only shows the
 * visual, while ResetShield also clears broken.
 */
using UnityEngine;

namespace Reptile
{
	public class EnemyShield : MonoBehaviour
	{
		[SerializeField] private GameObject visualRoot;

		private bool broken;
		public bool Broken { get { return broken; } }

		public void Init()
		{
			visualRoot.SetActive(true);
		}

		public void ResetShield()
		{
			visualRoot.SetActive(true);
			broken = false;
		}

		public void Break()
		{
			broken = true;
			visualRoot.SetActive(false);
		}
	}
}
