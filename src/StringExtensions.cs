/*
 * String helpers for parsing hex colours, stripping accents and capitalising the first character.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Reptile
{
	public static class StringExtensions
	{
		public static Color32 ToRGB32Color(this string hex)
		{
			// Reads the first six characters as RRGGBB with no leading '#', e.g. "FF8000" gives
			// (255, 128, 0, 255); alpha is always 255 and extra characters are ignored.
			byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
			return new Color32(r, g, b, 255);
		}

		public static string RemoveDiacritics(this string text)
		{
			// FormD splits accented letters into a base letter plus combining marks. Those marks
			// are dropped and FormC recomposes the rest, so "café" becomes "cafe".
			string decomposed = text.Normalize(NormalizationForm.FormD);
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char character in decomposed)
			{
				if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
				{
					stringBuilder.Append(character);
				}
			}
			return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
		}

		public static string FirstCharToUpper(this string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			if (input == "")
			{
				throw new ArgumentException(string.Format("{0} cannot be empty", "input"), "input");
			}
			// ToUpper uses the current culture and the rest of the string is untouched, so "hELLO"
			// becomes "HELLO".
			return input[0].ToString().ToUpper() + input.Substring(1);
		}
	}
}
