/*
 * Formats a score with the culture's group separators and no decimals, e.g. 1234567 becomes
 * "1,234,567" in en-US and 0 stays "0".
 */
using System.Globalization;
using UnityEngine;

namespace Reptile
{
	public static class FormattingUtility
	{
		public static string FormatPlayerScore(CultureInfo cultureInfo, float score)
		{
			return string.Format(cultureInfo, "{0:#,#,#,0}", score);
		}
	}
}
