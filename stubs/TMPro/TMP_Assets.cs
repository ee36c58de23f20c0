// Stand-in for TextMeshPro: font and sprite assets (data holders) and the input field.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Asset : ScriptableObject
	{
		/// <summary>The material the asset is drawn with; text using the asset starts with it.</summary>
		public Material material;
	}

	public class TMP_FontAsset : TMP_Asset
	{
	}

	[Serializable]
	public class TMP_SpriteCharacter
	{
		public string name;
		public uint unicode;
	}

	public class TMP_SpriteAsset : TMP_Asset
	{
		[SerializeField] private List<TMP_SpriteCharacter> m_SpriteCharacterTable = new List<TMP_SpriteCharacter>();

		public List<TMP_SpriteCharacter> spriteCharacterTable => m_SpriteCharacterTable;
	}

	public class TMP_InputField : Selectable
	{
		[SerializeField] protected string m_Text = string.Empty;

		public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
	}
}
