using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// One straight piece of rail between two nodes. Positions along it are measured from the
	/// node behind the grinder (0) to the node ahead (1); a grinder is headed by a direction or by
	/// the node it travels toward.
	/// </summary>
	public class GrindLine : MonoBehaviour
	{
		public GrindPath Path
		{
			get
			{
				if (path == null)
				{
					path = GetComponentInParent<GrindPath>();
				}
				return path;
			}
		}

		public float Length()
		{
			return (n1.position - n0.position).magnitude;
		}

		/// <summary>The point of the line nearest to pos.</summary>
		public Vector3 SnapPosToLine(Vector3 pos)
		{
			Vector3 start = n0.position;
			Vector3 line = n1.position - start;
			float t = Mathf.Clamp01(Vector3.Dot(pos - start, line) / line.sqrMagnitude);
			return start + line * t;
		}

		/// <summary>The node a grinder heading in dir travels toward.</summary>
		public GrindNode GetNextNode(Vector3 dir)
		{
			return (Vector3.Dot(n1.position - n0.position, dir) >= 0f) ? n1 : n0;
		}

		public GrindNode GetOtherNode(GrindNode node)
		{
			return (node == n0) ? n1 : n0;
		}

		/// <summary>The line's direction, pointing the way dir heads along it.</summary>
		public Vector3 GetLineDir(Vector3 dir)
		{
			return GetLineDir(GetNextNode(dir));
		}

		/// <summary>The line's direction, pointing toward the node.</summary>
		public Vector3 GetLineDir(GrindNode toNode)
		{
			return (toNode - GetOtherNode(toNode)).normalized;
		}

		/// <summary>
		/// How far pos is along the line heading in dir: 0 at the node behind, 1 at the node
		/// ahead, over 1 past it.
		/// </summary>
		public float GetRelativePosOnLine(Vector3 pos, Vector3 dir)
		{
			return GetRelativePosOnLine(pos, GetNextNode(dir));
		}

		public float GetRelativePosOnLine(Vector3 pos, GrindNode toNode)
		{
			Vector3 from = GetOtherNode(toNode).position;
			Vector3 line = toNode.position - from;
			return Vector3.Dot(pos - from, line) / line.sqrMagnitude;
		}

		/// <summary>The same as GetRelativePosOnLine, in units from the node behind.</summary>
		public float GetAbsoluteLinePos(Vector3 pos, Vector3 dir)
		{
			return GetRelativePosOnLine(pos, dir) * Length();
		}

		public float GetAbsoluteLinePos(Vector3 pos, GrindNode toNode)
		{
			return GetRelativePosOnLine(pos, toNode) * Length();
		}

		/// <summary>
		/// The line that goes on from the node ahead (atNode, or the one dir heads to) in the
		/// direction nearest to dir; null when the node ends the rail.
		/// </summary>
		public GrindLine GetNextLine(Vector3 dir, GrindNode atNode = null)
		{
			if (atNode == null)
			{
				atNode = GetNextNode(dir);
			}
			GrindLine best = null;
			float bestDot = float.MinValue;
			for (int i = 0; i < atNode.grindLines.Count; i++)
			{
				GrindLine line = atNode.grindLines[i];
				if (line == this)
				{
					continue;
				}
				float dot = Vector3.Dot(line.GetLineDir(line.GetOtherNode(atNode)), dir);
				if (dot > bestDot)
				{
					bestDot = dot;
					best = line;
				}
			}
			return best;
		}

		/// <summary>The rail's up at pos: the nodes' up vectors blended along the line.</summary>
		public Vector3 GetNormalAtPos(Vector3 pos)
		{
			float t = Mathf.Clamp01(GetRelativePosOnLine(pos, n1));
			return Vector3.Slerp(n0.transform.up, n1.transform.up, t).normalized;
		}

		public GrindNode n0;

		public GrindNode n1;

		/// <summary>A vertical pole: grinding goes up it into a handplant.</summary>
		public bool isPole;

		public bool cornerBoost = true;

		public bool upwardsGrindJump = true;

		/// <summary>Leaving at an end always flips the grinder out.</summary>
		public bool alwaysFlipBack;

		public SfxCollectionID sfxCollection = SfxCollectionID.GrindMetalSfx;

		/// <summary>The enemy this line is part of, or null.</summary>
		public EnemyGrindLines attachedToEnemyGrindLine;

		private GrindPath path;
	}
}
