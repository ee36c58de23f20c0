// Stand-in for TextMeshPro: the text info a text component builds from its text (characters, lines, one mesh).
using UnityEngine;

namespace TMPro
{
	public struct TMP_CharacterInfo
	{
		public char character;
		/// <summary>Where the character stands in the source text.</summary>
		public int index;
		public bool isVisible;
		public int lineNumber;
		public int materialReferenceIndex;
		/// <summary>The first of the character's four vertices in its mesh (bottom left, top left, top right, bottom right).</summary>
		public int vertexIndex;
		public Vector3 bottomLeft;
		public Vector3 topLeft;
		public Vector3 topRight;
		public Vector3 bottomRight;
	}

	public struct TMP_LineInfo
	{
		public int characterCount;
		public int visibleCharacterCount;
		public int firstCharacterIndex;
		public int lastCharacterIndex;
	}

	public struct TMP_MeshInfo
	{
		public Mesh mesh;
		public int vertexCount;
		public Vector3[] vertices;
		public Color32[] colors32;
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public int spriteCount;
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
	}
}
