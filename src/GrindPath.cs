using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A whole rail: the GrindLines below it and what grinding on it allows.
	/// </summary>
	public class GrindPath : MonoBehaviour
	{
		public bool hardCornerBoostsAllowed = true;

		public bool softCornerBoostsAllowed = true;

		public bool upwardsGrindJumpAllowed = true;
	}
}
