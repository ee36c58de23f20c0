using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A wall that can be run along, between node0 and node1; its forward is the wall's face
	/// normal. Lines attached at either end take the run over.
	/// </summary>
	public class WallrunLine : MonoBehaviour
	{
		/// <summary>The end of the line nearer to the position.</summary>
		public Transform NearestNode(Vector3 position)
		{
			if ((node0.position - position).sqrMagnitude <= (node1.position - position).sqrMagnitude)
			{
				return node0;
			}
			return node1;
		}

		public Transform node0;

		public Transform node1;

		/// <summary>The line the run continues on past node0, or null.</summary>
		public WallrunLine attachedWallrunLine0;

		/// <summary>The line the run continues on past node1, or null.</summary>
		public WallrunLine attachedWallrunLine1;
	}
}
