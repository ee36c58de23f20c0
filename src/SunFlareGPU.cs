using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// The sun's lens flare; its child camera follows the gameplay camera to draw it.
	/// </summary>
	public class SunFlareGPU : MonoBehaviour
	{
	}
}
