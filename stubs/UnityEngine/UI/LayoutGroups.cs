// Stand-in for the Unity engine: GridLayoutGroup, its RectOffset padding and AspectRatioFitter (their settings as state; nothing is laid out).
using UnityEngine.EventSystems;

namespace UnityEngine
{
	[System.Serializable]
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}
}

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();

		/// <summary>
		/// Unity's setter marks the layout dirty for a rebuild when the value changes; this stub's
		/// setters only store it.
		/// </summary>
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }

		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}

	public class AspectRatioFitter : UIBehaviour
	{
		[SerializeField] private float m_AspectRatio = 1;

		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
	}
}
