// Stand-in for the Unity engine: Image and RawImage, UI elements showing a sprite or a texture (state only).
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type = Type.Simple;
		[SerializeField] private float m_FillAmount = 1.0f;
		[SerializeField] private int m_FillOrigin;
		[SerializeField] private float m_PixelsPerUnitMultiplier = 1.0f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

		public Type type { get { return m_Type; } set { m_Type = value; } }

		/// <summary>Kept between 0 and 1.</summary>
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }

		/// <summary>Kept at 0.01 or more.</summary>
		public float pixelsPerUnitMultiplier { get { return m_PixelsPerUnitMultiplier; } set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }

		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
	}
}
