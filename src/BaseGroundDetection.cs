using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Base of the old ground probes (box, raycast, sphere), kept only so they still compile.
	/// GroundDetection replaced them.
	/// </summary>
	public abstract class BaseGroundDetection : MonoBehaviour
	{
	}
}
