/*
 * Normalises language names to an initial capital and maps them to Unity's SystemLanguage enum.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public static class SystemLanguageUtility
	{
		public static void FormatLanguageTextValues(string[] languageTextValuesToFormat)
		{
			// Changes the array in place. Empty entries are skipped because FirstCharToUpper
			// throws on empty input, and "ENGLISH" becomes "English".
			for (int i = 0; i < languageTextValuesToFormat.Length; i++)
			{
				if (!languageTextValuesToFormat[i].Equals(string.Empty))
				{
					languageTextValuesToFormat[i] = languageTextValuesToFormat[i].ToLower();
					languageTextValuesToFormat[i] = StringExtensions.FirstCharToUpper(languageTextValuesToFormat[i]);
				}
			}
		}

		public static SystemLanguage GetLanguageFromTextValue(string languageTextValue)
		{
			SystemLanguage result = SystemLanguage.Unknown;
			// This TryParse overload is case-sensitive, so names formatted as above match enum
			// members; anything unparsable gives Unknown.
			if (!Enum.TryParse<SystemLanguage>(languageTextValue, out result))
			{
				result = SystemLanguage.Unknown;
			}
			return result;
		}
	}
}
