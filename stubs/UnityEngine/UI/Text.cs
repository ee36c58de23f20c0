// Stand-in for the Unity engine: the legacy UI Text and the TextGenerator that measures it (one line per line break, no font metrics).
namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public Vector2 generationExtents;
	}

	public sealed class TextGenerator
	{
		/// <summary>The height of the text's lines: each line is fontSize times lineSpacing high.</summary>
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			int lines = string.IsNullOrEmpty(str) ? 0 : str.Split('\n').Length;
			return lines * settings.fontSize * settings.lineSpacing;
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private int m_FontSize = 14;
		[SerializeField] private float m_LineSpacing = 1f;
		[SerializeField] private bool m_RichText = true;

		private TextGenerator m_TextCacheForLayout;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

		public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }

		public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }

		public TextGenerator cachedTextGeneratorForLayout => m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator());

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			Canvas owner = canvas;
			return new TextGenerationSettings
			{
				fontSize = m_FontSize,
				lineSpacing = m_LineSpacing,
				richText = m_RichText,
				scaleFactor = owner != null ? owner.scaleFactor : 1f,
				generationExtents = extents
			};
		}
	}
}
