// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI and TextMeshPro, text components holding their text and settings.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// Holds the text and its settings. The text info is built from the text the way the text is parsed
	/// (rich text tags take no characters, a sprite tag takes one, &lt;br&gt; is a line break); with no font
	/// metrics each character is laid out half the font size wide and lines are broken only at line breaks.
	/// </summary>
	public abstract class TMP_Text : MaskableGraphic
	{
		private static readonly HashSet<string> RichTextTags = new HashSet<string>
		{
			"align", "allcaps", "alpha", "b", "br", "color", "cspace", "font", "font-weight", "gradient", "i", "indent",
			"line-height", "line-indent", "link", "lowercase", "margin", "mark", "material", "mspace", "nobr", "noparse",
			"page", "pos", "rotate", "s", "size", "smallcaps", "space", "sprite", "strikethrough", "style", "sub", "sup",
			"u", "underline", "uppercase", "voffset", "width"
		};

		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected Material m_sharedMaterial;
		[SerializeField] protected TMP_SpriteAsset m_spriteAsset;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] protected float m_fontSize = 36;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] protected Vector4 m_margin;
		[SerializeField] protected int m_maxVisibleCharacters = 99999;
		[SerializeField] protected bool m_isRichText = true;

		private TMP_TextInfo m_textInfo;
		private bool m_textInfoDirty = true;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (m_text == value)
				{
					return;
				}
				m_text = value;
				m_textInfoDirty = true;
			}
		}

		public void SetText(string sourceText)
		{
			text = sourceText;
		}

		/// <summary>Setting a font also sets the material to the font's own.</summary>
		public TMP_FontAsset font
		{
			get { return m_fontAsset; }
			set
			{
				if (m_fontAsset == value)
				{
					return;
				}
				m_fontAsset = value;
				if (value != null)
				{
					m_sharedMaterial = value.material;
				}
			}
		}

		public virtual Material fontSharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; } }

		/// <summary>The stand-in keeps one material: this is the shared material.</summary>
		public virtual Material fontMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; } }

		public TMP_SpriteAsset spriteAsset { get { return m_spriteAsset; } set { m_spriteAsset = value; } }

		public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }

		public float fontSize
		{
			get { return m_fontSize; }
			set
			{
				m_fontSize = value;
				m_textInfoDirty = true;
			}
		}

		public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }

		public HorizontalAlignmentOptions horizontalAlignment
		{
			get { return (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); }
			set { m_textAlignment = (TextAlignmentOptions)((int)value | ((int)m_textAlignment & 0xFF00)); }
		}

		public VerticalAlignmentOptions verticalAlignment
		{
			get { return (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); }
			set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); }
		}

		/// <summary>Left, top, right, bottom.</summary>
		public virtual Vector4 margin
		{
			get { return m_margin; }
			set
			{
				m_margin = value;
				m_textInfoDirty = true;
			}
		}

		public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

		public bool richText
		{
			get { return m_isRichText; }
			set
			{
				m_isRichText = value;
				m_textInfoDirty = true;
			}
		}

		/// <summary>The colour's alpha.</summary>
		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				c.a = value;
				color = c;
			}
		}

		/// <summary>The text info for the current text, rebuilt when the text or its layout settings changed.</summary>
		public TMP_TextInfo textInfo
		{
			get
			{
				if (m_textInfo == null || m_textInfoDirty)
				{
					GenerateTextInfo();
				}
				return m_textInfo;
			}
		}

		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
		{
			GenerateTextInfo();
		}

		/// <summary>Uploads mesh data for drawing; the stand-in draws nothing.</summary>
		public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
		{
		}

		/// <summary>Uploads a mesh for drawing; the stand-in draws nothing.</summary>
		public virtual void UpdateGeometry(Mesh mesh, int index)
		{
		}

		/// <summary>The characters the text shows: tags removed, a sprite tag as one character, &lt;br&gt; as a line break.</summary>
		private List<KeyValuePair<char, int>> ParseCharacters()
		{
			List<KeyValuePair<char, int>> characters = new List<KeyValuePair<char, int>>();
			string source = m_text ?? string.Empty;
			for (int i = 0; i < source.Length; i++)
			{
				if (m_isRichText && source[i] == '<')
				{
					int end = source.IndexOf('>', i + 1);
					string tag = TagName(source, i, end);
					if (tag != null)
					{
						if (tag == "br")
						{
							characters.Add(new KeyValuePair<char, int>('\n', i));
						}
						else if (tag == "sprite")
						{
							characters.Add(new KeyValuePair<char, int>('\uE000', i));
						}
						i = end;
						continue;
					}
				}
				characters.Add(new KeyValuePair<char, int>(source[i], i));
			}
			return characters;
		}

		/// <summary>The name of a known rich text tag running from start to end, or null when it is not one.</summary>
		private static string TagName(string source, int start, int end)
		{
			if (end < 0 || source.IndexOf('<', start + 1, end - start - 1) >= 0)
			{
				return null;
			}
			string content = source.Substring(start + 1, end - start - 1);
			if (content.StartsWith("/"))
			{
				content = content.Substring(1);
			}
			if (content.StartsWith("#"))
			{
				return "color";
			}
			int nameEnd = content.IndexOfAny(new[] { '=', ' ' });
			string name = (nameEnd < 0 ? content : content.Substring(0, nameEnd)).ToLowerInvariant();
			return RichTextTags.Contains(name) ? name : null;
		}

		private void GenerateTextInfo()
		{
			List<KeyValuePair<char, int>> characters = ParseCharacters();
			TMP_TextInfo info = new TMP_TextInfo();
			info.characterCount = characters.Count;
			info.characterInfo = new TMP_CharacterInfo[characters.Count];
			List<TMP_LineInfo> lines = new List<TMP_LineInfo>();
			float advance = m_fontSize * 0.5f;
			RectTransform rt = rectTransform;
			Rect rect = rt != null ? rt.rect : new Rect();
			float left = rect.xMin + m_margin.x;
			float top = rect.yMax - m_margin.y;
			int visibleCount = 0;
			int line = 0;
			int column = 0;
			TMP_LineInfo current = new TMP_LineInfo { firstCharacterIndex = 0, lastCharacterIndex = -1 };
			for (int i = 0; i < characters.Count; i++)
			{
				char c = characters[i].Key;
				bool isSprite = c == '\uE000';
				bool visible = isSprite || !char.IsWhiteSpace(c);
				Vector3 bottomLeft = new Vector3(left + column * advance, top - (line + 1) * m_fontSize, 0f);
				info.characterInfo[i] = new TMP_CharacterInfo
				{
					character = c,
					index = characters[i].Value,
					isVisible = visible,
					lineNumber = line,
					materialReferenceIndex = 0,
					vertexIndex = visible ? visibleCount * 4 : 0,
					bottomLeft = bottomLeft,
					topLeft = bottomLeft + new Vector3(0f, m_fontSize, 0f),
					topRight = bottomLeft + new Vector3(advance, m_fontSize, 0f),
					bottomRight = bottomLeft + new Vector3(advance, 0f, 0f)
				};
				if (isSprite)
				{
					info.spriteCount++;
				}
				current.characterCount++;
				current.lastCharacterIndex = i;
				column++;
				if (visible)
				{
					visibleCount++;
					current.visibleCharacterCount++;
				}
				if (c == '\n')
				{
					lines.Add(current);
					line++;
					column = 0;
					current = new TMP_LineInfo { firstCharacterIndex = i + 1, lastCharacterIndex = i };
				}
			}
			if (current.characterCount > 0 || lines.Count == 0)
			{
				lines.Add(current);
			}
			info.lineCount = characters.Count == 0 ? 0 : lines.Count;
			info.lineInfo = lines.ToArray();
			info.meshInfo = new[] { BuildMeshInfo(info, visibleCount) };
			m_textInfo = info;
			m_textInfoDirty = false;
		}

		/// <summary>Four vertices per visible character, tinted with the text colour.</summary>
		private TMP_MeshInfo BuildMeshInfo(TMP_TextInfo info, int visibleCount)
		{
			TMP_MeshInfo meshInfo = new TMP_MeshInfo
			{
				mesh = new Mesh(),
				vertexCount = visibleCount * 4,
				vertices = new Vector3[visibleCount * 4],
				colors32 = new Color32[visibleCount * 4]
			};
			Color32 tint = color;
			foreach (TMP_CharacterInfo character in info.characterInfo)
			{
				if (!character.isVisible)
				{
					continue;
				}
				int v = character.vertexIndex;
				meshInfo.vertices[v] = character.bottomLeft;
				meshInfo.vertices[v + 1] = character.topLeft;
				meshInfo.vertices[v + 2] = character.topRight;
				meshInfo.vertices[v + 3] = character.bottomRight;
				for (int k = 0; k < 4; k++)
				{
					meshInfo.colors32[v + k] = tint;
				}
			}
			meshInfo.mesh.vertices = meshInfo.vertices;
			return meshInfo;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
