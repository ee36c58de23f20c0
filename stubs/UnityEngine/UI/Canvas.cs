// Stand-in for the Unity engine: Canvas and CanvasGroup (state only; a CanvasGroup's interactable also gates Selectables).
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public bool pixelPerfect { get; set; }
		public float scaleFactor { get; set; } = 1f;
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1f;

		/// <summary>Kept between 0 and 1.</summary>
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public static class RectTransformUtility
	{
		/// <summary>The rect in local space; a pixel-perfect canvas rounds its corners to whole screen pixels.</summary>
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
		{
			Rect rect = rectTransform.rect;
			if (canvas == null || !canvas.pixelPerfect || canvas.scaleFactor == 0f)
			{
				return rect;
			}
			float scale = canvas.scaleFactor;
			float xMin = Mathf.Round(rect.xMin * scale) / scale;
			float yMin = Mathf.Round(rect.yMin * scale) / scale;
			float xMax = Mathf.Round(rect.xMax * scale) / scale;
			float yMax = Mathf.Round(rect.yMax * scale) / scale;
			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}
	}
}
