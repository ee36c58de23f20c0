using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// An area with its own ambient light; the camera inside it hands it to its manager.
	/// </summary>
	public class AmbientTrigger : MonoBehaviour
	{
		public AmbientManager ambientManager;
		public Color ambientColor = Color.white;
	}
}
