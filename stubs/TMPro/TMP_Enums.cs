// Stand-in for TextMeshPro: its style and alignment enums.
using System;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0x0,
		Bold = 0x1,
		Italic = 0x2,
		Underline = 0x4,
		LowerCase = 0x8,
		UpperCase = 0x10,
		SmallCaps = 0x20,
		Strikethrough = 0x40,
		Superscript = 0x80,
		Subscript = 0x100,
		Highlight = 0x200
	}

	public enum HorizontalAlignmentOptions
	{
		Left = 0x1,
		Center = 0x2,
		Right = 0x4,
		Justified = 0x8,
		Flush = 0x10,
		Geometry = 0x20
	}

	public enum VerticalAlignmentOptions
	{
		Top = 0x100,
		Middle = 0x200,
		Bottom = 0x400,
		Baseline = 0x800,
		Geometry = 0x1000,
		Capline = 0x2000
	}

	/// <summary>A horizontal option combined with a vertical one.</summary>
	public enum TextAlignmentOptions
	{
		/// <summary>
		/// Only some of TextMeshPro's members are defined here. Each shown value matches
		/// TextMeshPro's, for example TopLeft is 0x101.
		/// </summary>
		TopLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Top,
		TopRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Top,
		Left = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Middle,
		Center = HorizontalAlignmentOptions.Center | VerticalAlignmentOptions.Middle,
		Right = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Middle,
		BottomLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Bottom,
		BottomRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Bottom,
		BaselineLeft = HorizontalAlignmentOptions.Left | VerticalAlignmentOptions.Baseline,
		BaselineRight = HorizontalAlignmentOptions.Right | VerticalAlignmentOptions.Baseline
	}

	[Flags]
	public enum TMP_VertexDataUpdateFlags
	{
		None = 0x0,
		Vertices = 0x1,
		Uv0 = 0x2,
		Uv2 = 0x4,
		Uv4 = 0x8,
		Colors32 = 0x10,
		All = 0xFF
	}
}
