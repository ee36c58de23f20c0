using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A point where grind lines end or meet. A node is used like the position it stands at.
	/// </summary>
	public class GrindNode : MonoBehaviour
	{
		public Vector3 position
		{
			get
			{
				return transform.position;
			}
		}

		/// <summary>The rail ends here: no other line goes on from this node.</summary>
		public bool IsEndpoint
		{
			get
			{
				return grindLines.Count < 2;
			}
		}

		public static implicit operator Vector3(GrindNode node)
		{
			return node.position;
		}

		public static Vector3 operator -(GrindNode a, GrindNode b)
		{
			return a.position - b.position;
		}

		/// <summary>At this end the grinder turns around instead of leaving the rail.</summary>
		public bool retour;

		/// <summary>The lines that start or end at this node.</summary>
		public List<GrindLine> grindLines = new List<GrindLine>();
	}
}
